using System;
using Microsoft.Office.Tools;
using Jalsalix.Utility;

namespace Jalsalix.Container.Word
{
    /// <summary>
    /// Helpers for detecting “zombie” CTPs (RefCount/WrappedWindow/Monitor/Div invalid).
    /// </summary>
    public static class CustomTaskPaneExtensions
    {
        /// <summary>
        /// Returns true if the CTP appears healthy enough to use without recreating.
        /// Touching certain members is what exposes RefCount/Div issues, so probe them.
        /// </summary>
        public static bool IsAlive(this CustomTaskPane ctp)
        {
            if (ctp == null)
            {
                return false;
            }

            try
            {
                // Reading the title reaches the underlying COM pane, so a dead pane throws here
                // and lands in the catch below.
                _ = ctp.Title; // cheap probe

                // Also verify the underlying WinForms control isn't disposed
                if (ctp.Control != null && ctp.Control.IsDisposed)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                var logger = LoggerFactory.GetLogger(typeof(CustomTaskPaneExtensions));
                logger?.LogWarn("IsAlive", $"Issue: {ex.ToString()}");
                // Any exception means the pane should be recreated rather than reused; it is
                // logged as a warning, not rethrown.
                return false;
            }
        }
    }
}
