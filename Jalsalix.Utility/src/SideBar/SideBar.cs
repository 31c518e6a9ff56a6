/*
 * Controls the zoom of an embedded WebBrowser side bar. On navigation, the browser's Internet
 * Explorer_Server window is subclassed once, so that Ctrl with the mouse wheel zooms in 0.05
 * steps, and the scale is reapplied. The scale percentage combines the system scale, the owner
 * window's scale factor and, outside the sign-on pages, the user zoom in wbZoom. It reaches the
 * control as an optical zoom command.
 */
using System;
using System.Windows.Forms;
using Minerex.Utility;
using Jalsalix.Utility.Dpi;

namespace Jalsalix.Utility.SideBar
{
    public enum ZoomDirection
    {
        In,
        Out,
        Default,
        // The add-in's key handler names zooming in and out Up and Down.
        Up = In,
        Down = Out,
    }


    public class SideBar
    {
        private readonly ILogger logger = LoggerFactory.GetLogger(typeof(SideBar));
        private readonly SideBarContext context;
        /// <summary>
        /// User zoom as a multiplier, where 1.0 means 100%. It stays 0 until Zoom is set or Default
        /// is chosen, and a 0 zoom gives a scale of 0, which SetBrowserScale(int) ignores.
        /// </summary>
        private float wbZoom;
        /// <summary>
        /// Owner scale factor at the last applied scale, used to skip reapplying when it has not
        /// changed.
        /// </summary>
        private float originalScaleFactor = 1.0f;
        /// <summary>
        /// Created on first access by TrySubclassIe, so the IE window is searched for only then;
        /// creation throws if it is not found.
        /// </summary>
        private Lazy<SubclassingHelper> subclassingHelper;

        public SideBar(SideBarContext context)
        {
            this.context = context;

            this.subclassingHelper = new Lazy<SubclassingHelper>(() =>
            {
                var ieHwnd = ChildWindowFinder.Find(context.Owner.Handle, "Internet Explorer_Server");
                if (ieHwnd == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Failed to find IE window.");
                }

                return new SubclassingHelper(ieHwnd, MyWndProc);
            });

            if (this.context.WebBrowser != null)
            {
                this.context.WebBrowser.Navigated += ieWebBrowser_Navigated;

            }
        }


        public void AdjustWebBrowserControl(bool init = false)
        {
            if (this.context.WebBrowser != null && this.context.WebBrowser.Document != null && this.context.WebBrowser.Document.Window != null)
            {
                var result = CalculateWebBrowserScale(this.IsSignonSequence());
                // init forces the scale; otherwise it is applied only when the owner's scale
                // factor differs from the last applied one.
                if (init || originalScaleFactor != result.Item2)
                {
                    SetBrowserScale(result.Item1);
                    originalScaleFactor = result.Item2;
                }
            }
        }

        public int Zoom
        {
            // Percentage view of wbZoom; the getter truncates, so 1.255 reads as 125.
            get => (int)(wbZoom * 100);
            set => wbZoom = value / 100f;
        }

        public void SetBrowserScale(ZoomDirection zoom, float step = 0.0f)
        {
            // Limits are checked before stepping, so zoom can pass them by one step: 4.98 plus
            // 0.05 gives 5.03, after which In no longer increases it.
            if (zoom == ZoomDirection.In && wbZoom < 5.0f) { wbZoom += step; }
            if (zoom == ZoomDirection.Out && wbZoom > 0.25f) { wbZoom -= step; }
            if (zoom == ZoomDirection.Default) { wbZoom = 1.0f; }

            // The scale is applied even when nothing changed, such as In or Out with the default
            // step of 0.
            var result = CalculateWebBrowserScale(this.IsSignonSequence());
            SetBrowserScale(result.Item1);
            this.logger.LogInfo("SideBar.SetBrowserScale", "zoom: " + this.wbZoom, this, null);
        }


        private void SetBrowserScale(int scale)
        {
            try
            {
                // Only percentages from 1 to 999 are sent; failures of the COM call are logged,
                // not thrown.
                if (scale > 0 && scale < 1000)
                {
                    object zoom = scale;
                    object flags = 0;
                    (this.context.WebBrowser.ActiveXInstance as SHDocVw.InternetExplorer).ExecWB(
                        SHDocVw.OLECMDID.OLECMDID_OPTICAL_ZOOM,
                        SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER,
                        ref zoom, ref flags);
                    logger.LogInfo("JalsalixMicrosoftAddin\tSetBrowserScale", "scale: " + scale, this);
                }
            }
            catch (Exception error)
            {
                logger.LogError("JalsalixMicrosoftAddin\tSetBrowserScale", "Failed to exec OLECMDID_OPTICAL_ZOOM command.", this, error);
            }
        }

        /// <summary>
        /// Returns the percentage in Item1 and the owner's raw scale factor in Item2, which
        /// AdjustWebBrowserControl keeps for change detection. Sign-on pages ignore the user zoom.
        /// </summary>
        public Tuple<int, float> CalculateWebBrowserScale(bool isSignonSequence)
        {
            var dpiService = JalsalixLocator.Get<IDpiService>();
            var systemScale = dpiService.GetSystemScaleFactor();
            logger.LogInfo("CalculateScale", "sysScale: " + systemScale);
            var scaleFactor = dpiService.GetScaleFactor(context.Owner.Handle);
            logger.LogInfo("CalculateScale", "original scaleFactor: " + scaleFactor);

            var attributes = JalsalixLocator.Get<ISideBarAttributes>();
            var totalScale = isSignonSequence
                        ? attributes.CalculateWebBrowserScaleAtSignonSequence(systemScale, scaleFactor)
                        : attributes.CalculateWebBrowserScale(systemScale, scaleFactor, wbZoom);
            logger.LogInfo("CalculateScale", "total scale: " + totalScale);

            return Tuple.Create(totalScale, scaleFactor);
        }

        public bool IsSignonSequence()
        {
            // Without a browser or URL, the page counts as part of sign-on.
            bool result = true;
            if (context.WebBrowser != null && context.WebBrowser.Url != null && context.WebBrowser.Url.AbsoluteUri != null)
            {
                result = context.WebBrowser.Url.AbsoluteUri.Contains("signon.") ||
                         context.WebBrowser.Url.AbsoluteUri.Contains("regkeyselection");
            }
            return result;
        }

        private void TrySubclassIe()
        {
            // Once the helper exists, later navigations return here without subclassing again or
            // adding another unsubclass handler.
            if (subclassingHelper.IsValueCreated) { return; }

            try
            {
                subclassingHelper.Value.Subclass();
            }
            catch (Exception error)
            {
                logger.LogError("JalsalixMicrosoftAddin.TrySubclassIe", "Failed to subclass IE.", ex: error);
            }

            // The IE window is unsubclassed when the owner's handle is destroyed; errors are
            // logged.
            context.Owner.HandleDestroyed += (sender, args) =>
            {
                try
                {
                    subclassingHelper.Value.Unsubclass();
                }
                catch (Exception error)
                {
                    logger.LogError("JalsalixMicrosoftAddin.TrySubclassIe", "Failed to unsubclass IE.", ex: error);
                }
            };
        }

        private void ieWebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            this.TrySubclassIe();
            // init true applies the scale after each navigation even if the scale factor is
            // unchanged.
            this.AdjustWebBrowserControl(true);
        }

        private bool MyWndProc(uint Msg, IntPtr wParam, IntPtr lParam)
        {
            if (Msg == 522) //WM_MOUSEWHEEL
            {
                // The low word of wParam holds the key state and the high word the signed wheel
                // delta; a key state of exactly 8 means Ctrl with no other key or mouse button.
                double keyState = ((wParam.ToInt64() & 0x0000FFFF));
                short wheelDelta = (short)(wParam.ToInt64() >> 16);
                if (keyState == 8)//CTRL+MOUSEWHEEL
                {
                    // A positive delta zooms in and a negative one zooms out, by 0.05 per message.
                    SetBrowserScale(wheelDelta > 0 ? ZoomDirection.In : ZoomDirection.Out, 0.05f);
                    return true;
                }
            }

            // Every other message, and any wheel input that is not Ctrl alone, returns false.
            return false;
        }

    }
}
