/*
 * A Windows Forms base class that rescales itself when its window's DPI changes and sizes itself
 * in 96-DPI units. WndProc turns on non-client scaling while the window is being created. On a DPI
 * change it moves the form to the suggested rectangle, scales its controls by the size ratio and
 * hands a browser scale to subclasses through DpiScaleWebBrowserControl. SetSize records the
 * unscaled size that OriginalWidth and OriginalHeight report, then applies that size multiplied by
 * the window's DPI over 96. WndProc looks up the DPI service from JalsalixLocator on every message
 * it receives.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Minerex.Utility;
using Jalsalix.Utility.SideBar;

namespace Jalsalix.Utility.Dpi
{
    [ComVisible(true)]
    public class DpiAwareForm : Form
    {
        private const int WM_NCCREATE = 0x0081;
        private const int WM_DPICHANGED = 0x02E0;

        /// <summary>
        /// Guards against re-entry: moving and scaling the form can raise a further WM_DPICHANGED,
        /// which then goes to the default handling instead of being scaled a second time.
        /// </summary>
        private bool isResizing = false;
        /// <summary>
        /// Unscaled size passed to the last SetSize call; it stays zero by zero until that call.
        /// </summary>
        private System.Drawing.Size originalSize;

        public int OriginalHeight => this.originalSize.Height;

        public int OriginalWidth => this.originalSize.Width;

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            IDpiService dpiService = JalsalixLocator.Get<IDpiService>();

            switch (m.Msg)
            {
                case WM_NCCREATE:
                    // The base handler runs first so the window exists before its handle is given
                    // to the non-client scaling call.
                    base.WndProc(ref m);
                    dpiService.EnableNonClientDpiScaling(Handle);
                    break;
                case WM_DPICHANGED:
                    if (!isResizing)
                    {
                        this.isResizing = true;

                        // For WM_DPICHANGED, lParam points to the suggested new window rectangle
                        // in screen coordinates.
                        var rect = (RECT)Marshal.PtrToStructure(m.LParam, typeof(RECT));
                        var width = rect.Right - rect.Left;
                        var height = rect.Bottom - rect.Top;
                        this.Left = rect.Left;
                        this.Top = rect.Top;

                        // Ratios of suggested to current size: a suggested width of 1250 against a
                        // current 1000 gives 1.25. Setting Left and Top only moves the form, so
                        // Size still holds the old size here.
                        var xRatio = (float)width / (float)Size.Width;
                        var yRatio = (float)height / (float)Size.Height;

                        dpiService.DpiScaleControl(this, xRatio, yRatio);

                        // Adjust scale of WebBrowser when window position has changed.
                        this.DpiScaleWebBrowserControl(this.CalculateScale());

                        // Zero tells Windows the message was handled, and the base handler is
                        // skipped.
                        m.Result = IntPtr.Zero;

                        isResizing = false;
                    }
                    else
                    {
                        base.WndProc(ref m);
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// No-op hook; subclasses that host a browser override it to apply the percentage from
        /// CalculateScale.
        /// </summary>
        protected virtual void DpiScaleWebBrowserControl(int scale) { }

        /// <summary>
        /// Combines the system scale with this window's scale factor, with zoom fixed at 1, into a
        /// browser scale percentage.
        /// </summary>
        protected int CalculateScale()
        {
            IDpiService dpiService = JalsalixLocator.Get<IDpiService>();
            var systemScale = dpiService.GetSystemScaleFactor();
            var scaleFactor = dpiService.GetScaleFactor(this.Handle);

            var attributes = JalsalixLocator.Get<ISideBarAttributes>();
            return attributes.CalculateWebBrowserScale(systemScale, scaleFactor, 1);
        }

        public void SetSize(int width, int height, bool clientSize = true)
        {
            this.originalSize = new System.Drawing.Size(width, height);
            var dpiService = JalsalixLocator.Get<IDpiService>();

            var scale = dpiService.GetDpiForWindow(Handle) / 96f; // ex. 120 / 96 = 1.25

            width = (int)Math.Round(width * scale);
            height = (int)Math.Round(height * scale);

            // clientSize chooses whether the scaled values set the client area or the whole window
            // including borders; for example, 400 by 300 at 144 DPI becomes 600 by 450.
            if (clientSize)
                this.ClientSize = new System.Drawing.Size(width, height);
            else
                this.Size = new System.Drawing.Size(width, height);
        }
    }
}
