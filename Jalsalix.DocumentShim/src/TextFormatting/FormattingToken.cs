/*
 * Base for markup tokens. OpenToken and CloseToken insert TokenText into the subclass's format
 * strings, so format "<{0}>" with "em" gives "<em>".
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public abstract class FormattingToken
    {
        public string OpenToken
        {
            get { return string.Format(this.OpenTokenFormat, this.TokenText); }
        }
        public string CloseToken
        {
            get { return string.Format(this.CloseTokenFormat, this.TokenText); }
        }
        public abstract string TokenText { get; }
        public abstract string OpenTokenFormat { get; }
        public abstract string CloseTokenFormat { get; }
    }
}
