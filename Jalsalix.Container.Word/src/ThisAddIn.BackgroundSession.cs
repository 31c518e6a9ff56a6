/*
 * Marks the background product's session active, then prolongs the session timer of the paralegal
 * processor tied to each qualifying task pane window. A pane qualifies when it is alive, has the
 * add-in title and a window, and its window handle is in the background analysis state with a true
 * first value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.XDomain;
using Jalsalix.DocumentShim;
using Jalsalix.DocumentShim.Word;
using Jalsalix.ParalegalProcessor;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Jalsalix.Container.Word
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        private void ProlongBackgroundSession()
        {
            try
            {
                var backgroundProduct = JalsalixLocator.Get<BackgroundProduct>();
                var activeProductId   = backgroundProduct.ProductId;
                // Set before any pane is checked, so the flag is raised even when no pane
                // qualifies.
                backgroundProduct.IsSessionActive = true;

                // The query runs lazily inside the foreach, so an exception in the filter reaches
                // the outer catch and skips the remaining panes.
                var loadedParalegalAddins =
                    CustomTaskPanes.Where(c => c.IsAlive() && c.Title == JalsalixMicrosoftAddin.AddinTitle && c.Window != null && BackgroundAnalysisState.ContainsKey(((Window)c.Window).Hwnd) && BackgroundAnalysisState[((Window)c.Window).Hwnd].Item1);

                foreach (var loadedParalegalAddin in loadedParalegalAddins)
                {
                    try
                    {
                        // The as cast yields null for any other object type, and the
                        // null-conditional call then does nothing.
                        var p =
                            JalsalixLocator
                                .Get<IObjectLibrary>()
                                .GetObject("ParalegalProcessor", activeProductId, (Window)loadedParalegalAddin.Window) as ParalegalProcessor.ParalegalProcessor;

                        p?.ProlongSessionTimer();
                    }
                    catch (Exception x)
                    {
                        // Caught per pane so one failing window does not stop the others.
                        logger.LogError("ThisAddIn_ProlongBackgroundSession", "Error in obtaining paralegal processor object.", null, x);
                    }
                }
            }
            catch (Exception x)
            {
                logger.LogError("ThisAddIn_ProlongBackgroundSession", "Error in ProlongBackgroundSession method.", null, x);
            }
        }
    }
}
