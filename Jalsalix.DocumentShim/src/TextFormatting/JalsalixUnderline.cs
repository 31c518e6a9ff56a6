/*
 * Underline choices; None is first and so the default value.
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public enum JalsalixUnderline
    { 
        None,
        Single,
    }
}
