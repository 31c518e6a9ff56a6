using Microsoft.Office.Interop.Word;

namespace Jalsalix.DocumentShim.Word
{
    /// <summary>
    /// Text format class in Jalsalix for MS-Office Word
    /// </summary>
    public class JalsalixWordTextFormat
    {
        // Text formatting styles for MS-Office Word.
        public WdUnderline Underline { get; set; }

        // Font color
        public WdColor FontColor { get; set; }

        // Bold
        public int Bold { get; set; } //used for Text bold

        // Italic
        public int Italic { get; set; } // for Text Italics
    }
}
