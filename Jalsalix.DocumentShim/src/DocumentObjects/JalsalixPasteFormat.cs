/*
 * Paste formats; PlainText is first and so the default value.
 */
namespace Jalsalix.DocumentShim.DocumentObjects
{
    public enum JalsalixPasteFormat
    {
        PlainText,
        Other
    }
}
