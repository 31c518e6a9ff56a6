/*
 * Declares the controller that draws citation underlines for a Word window and shows, hides or
 * refreshes the overlay they are drawn on.
 */
using Microsoft.Office.Interop.Word;
using Window = Microsoft.Office.Interop.Word.Window;
using Color = System.Drawing.Color;
using Jalsalix.ParalegalProcessor.LayeredWindow;
using WdLineSpacing = Microsoft.Office.Interop.Word.WdLineSpacing;
using Jalsalix.ParalegalProcessor.LayeredWindowManager.Struct;
using System.Threading;
using WinRECT = System.Windows.Rect;
using System.Windows.Controls;
using System.Windows.Media;
using Jalsalix.DocumentShim;

namespace Jalsalix.ParalegalProcessor.LayeredWindowManager
{
    public interface IWindowManager
    {
        void RefreshVisual();
        /// <summary>
        /// A default CancellationToken can never be cancelled, so a call that passes no token runs
        /// to completion.
        /// </summary>
        void UnderlineCitations(int windowHandle = 0, CancellationToken cancellationToken = new CancellationToken());
        void HideLayeredwindow();
        void ShowLayeredwindow(Window win);
    }
}
