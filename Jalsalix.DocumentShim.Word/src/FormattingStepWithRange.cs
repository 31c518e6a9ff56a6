/*
 * Pairs a FormattingStep with the Word Range it acts on.
 */
using Microsoft.Office.Interop.Word;
using Jalsalix.DocumentShim.TextFormatting;

namespace Jalsalix.DocumentShim.Word
{
    public class FormattingStepWithRange : FormattingStep
    {
        public Range WordRange { get; set; }
    }
}
