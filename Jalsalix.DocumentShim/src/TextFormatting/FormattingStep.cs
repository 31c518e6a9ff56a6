/*
 * Pairs a formatting token with the start and end positions it covers.
 */
namespace Jalsalix.DocumentShim.TextFormatting
{
    public class FormattingStep
    {
        public int PositionStart { get; set; }

        public int PositionEnd { get; set; }

        public FormattingToken FormattingToken { get; set; }
    }
}
