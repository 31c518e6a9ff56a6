/*
 * Bold HTML token: TokenText "strong" yields <strong> and </strong> tags.
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public class BoldHtmlFormattingToken : HtmlFormattingToken
    {        
        public override string TokenText
        {
            get { return "strong"; }
        }
    }
}
