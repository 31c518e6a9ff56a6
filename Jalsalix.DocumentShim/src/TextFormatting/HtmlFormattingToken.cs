/*
 * Supplies HTML tag formats, so a subclass only names the tag; TokenText "b" would give "<b>" and
 * "</b>".
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public abstract class HtmlFormattingToken : FormattingToken
    {
        public override string OpenTokenFormat
        {
            get { return "<{0}>"; }
        }
        public override string CloseTokenFormat
        {
            get { return "</{0}>"; }
        }
        public abstract override string TokenText { get; }
    }
}
