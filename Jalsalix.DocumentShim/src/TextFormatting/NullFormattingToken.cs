/*
 * Token whose tag text and open and close formats are all null, so it carries no HTML markup.
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public class NullFormattingToken : FormattingToken
    {
        public override string TokenText
        {
            get { return null; }
        }
        public override string OpenTokenFormat
        {
            get { return null; }
        }
        public override string CloseTokenFormat
        {
            get { return null; }
        }
    }
}
