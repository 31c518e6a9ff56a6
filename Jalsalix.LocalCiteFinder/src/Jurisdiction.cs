namespace Jalsalix.LocalCiteFinder
{
    /// <summary>
    /// Values are fixed explicitly, with Federal as 0 and State as 1.
    /// </summary>
    public enum Jurisdiction
    {
        /// <summary>
        /// US National Jurisdiction
        /// </summary>
        Federal = 0,
        /// <summary>
        /// State Jurisdiction
        /// </summary>
        State = 1,
    }
}
