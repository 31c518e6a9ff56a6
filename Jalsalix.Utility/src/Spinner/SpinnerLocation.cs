/*
 * Named spinner placements; None comes first, so it is the enum's default value.
 */
namespace Jalsalix.Utility.Spinner
{
    public enum SpinnerLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        Center
    }
}
