/*
 * Declares one contract for DPI work: reading and setting thread and window DPI awareness and
 * hosting behaviour, getting system or per-window scale and DPI values, and resizing WinForms
 * controls and a WebBrowser to match. Callers get scale values here, then pass them to the scaling
 * methods.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace Jalsalix.Utility.Dpi
{
    public interface IDpiService
    {
        DPI_AWARENESS_CONTEXT SetThreadAwarenessContext(DPI_AWARENESS_CONTEXT newContext);

        DPI_AWARENESS GetThreadAwarenessContext();

        float GetScaleFactor(IntPtr handle);

        DPI_HOSTING_BEHAVIOR GetDpiHostingBehavior();

        DPI_HOSTING_BEHAVIOR SetDpiHostingBehavior(DPI_HOSTING_BEHAVIOR contextSwitchTo);

        DPI_AWARENESS_CONTEXT GetWindowDpiAwareness(IntPtr handle);

        DPI_AWARENESS GetAwarenessFromDpiAwarenessContext(DPI_AWARENESS_CONTEXT context);

        Int32 GetDpiForSystem();

        IntPtr GetActiveWindow(IntPtr hwnd);

        IntPtr GetParent(IntPtr handle);

        Boolean GetWindowRect(IntPtr handle, out RECT rect);

        float GetSystemScaleFactor();

        int GetDpiForWindow(IntPtr handle);

        /// <summary>
        /// Width and height take separate ratios, so a control can be scaled unevenly on each axis.
        /// </summary>
        void DpiScaleControl(Control ctrl, float wRatio, float hRatio);

        void EnableNonClientDpiScaling(IntPtr handle);

        /// <summary>
        /// Scale is an int, unlike the float factors returned elsewhere here.
        /// </summary>
        void DpiScaleWebBrowserControl(int scale, WebBrowser webBrowser);
    }
}
