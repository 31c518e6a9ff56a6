/*
 * Holds bold, italic, small-caps and underline settings; the first three are nullable, so each can
 * be left unset.
 */
using Microsoft.Office.Interop.Word;

namespace Jalsalix.DocumentShim.Word
{
    public class WordFindFont
    {
        public int? Bold { get; set; }
        public int? Italic { get; set; }
        public WdUnderline Underline { get; set; }
        public int? SmallCaps { get; set; }
    }
}
