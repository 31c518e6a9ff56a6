/*
 * Italic HTML token: TokenText "em" yields <em> and </em> tags.
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public class ItalicHtmlFormattingToken : HtmlFormattingToken
    {
        public override string TokenText
        {
            get { return "em"; }
        }
    }
}
