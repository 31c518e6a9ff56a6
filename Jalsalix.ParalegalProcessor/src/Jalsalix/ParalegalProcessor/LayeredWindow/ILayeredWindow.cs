/*
 * Declares the operations of a layered overlay window: redrawing, drawing lines, hiding, closing,
 * positioning by a RECT, and shutting down.
 */
using Jalsalix.ParalegalProcessor.LayeredWindowManager.Struct;

namespace Jalsalix.ParalegalProcessor.LayeredWindow
{
    public interface ILayeredWindow
    {
        void RefreshVisual();  
        void DrawLineVisual(double thickness, int x1, int y1, int x2,int y2);
        void HideLayeredWindow();
        void CloseLayeredWindow();
        void setLayeredwindowPosition(RECT rwindow);  
        void ShutDown();     
    }
}
