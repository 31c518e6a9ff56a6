/*
 * Replaces both formats with fixed span strings that have no {0} placeholder. The empty TokenText
 * is therefore ignored, and OpenToken is the small-caps span itself.
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public class SmallCapsHtmlFormattingToken : HtmlFormattingToken
    {
        public override string TokenText
        {
            get { return ""; }
        }
        public override string OpenTokenFormat
        {
            get { return "<span style='font-variant: small-caps;'>"; }
        }
        public override string CloseTokenFormat
        {
            get { return "</span>"; }
        }
    }
}
