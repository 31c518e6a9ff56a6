/*
 * Declares the Word window geometry services: getting a window's rectangle in window or client
 * form, rescaling a rectangle for DPI, reading a scale pair, and finding the document range under
 * a point. Its Range return comes from the Word interop declarations, and implementations are not
 * shown.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Point = System.Drawing.Point;
using Word = Microsoft.Office.Interop.Word;
using WinRECT = System.Windows.Rect;
using Jalsalix.ParalegalProcessor.LayeredWindowManager.Struct;
using Jalsalix.ParalegalProcessor.LayeredWindow;

namespace Jalsalix.ParalegalProcessor.LayeredWindowManager
{
    public interface IWindowActionProvider
    {
        /// <summary>
        /// When isClientRect is true the client area is returned instead of the full window
        /// rectangle.
        /// </summary>
        RECT GetWordDocumentRect(Microsoft.Office.Interop.Word.Window window,bool isClientRect=false);
        RECT GetDpiRECT(RECT rect,Microsoft.Office.Interop.Word.Window window);
        Tuple< bool,double> GetScale(Microsoft.Office.Interop.Word.Window window);
        Microsoft.Office.Interop.Word.Range GetRangeFromPoint(Microsoft.Office.Interop.Word.Window window, int x, int y);
    }
}
