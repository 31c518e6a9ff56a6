namespace Jalsalix.LocalCiteFinder
{
    /// <summary>
    /// Member order fixes the numeric values. Main is 0, so it is also the default an unset form
    /// falls back to.
    /// </summary>
    public enum Form
    {
        /// <summary>
        /// Main form
        /// </summary>
        Main,
        /// <summary>
        /// Short form
        /// </summary>
        Short,
        /// <summary>
        /// Id.
        /// </summary>
        Id,
        /// <summary>
        /// Supra form
        /// </summary>
        Supra,
        /// <summary>
        /// Infra form
        /// </summary>
        Infra,
        /// <summary>
        /// Duplicate form
        /// </summary>
        Duplicate,
        /// <summary>
        /// Explanitory form
        /// </summary>
        Explanitory,
        Underline
    }
}
