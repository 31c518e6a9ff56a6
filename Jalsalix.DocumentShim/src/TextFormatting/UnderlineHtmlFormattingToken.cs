/*
 * Underline HTML token: TokenText "u" yields <u> and </u> tags.
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public class UnderlineHtmlFormattingToken : HtmlFormattingToken
    {
        public override string TokenText
        {
            get { return "u"; }
        }
    }
}
