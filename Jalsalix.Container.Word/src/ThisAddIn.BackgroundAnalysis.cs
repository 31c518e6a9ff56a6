/*
 * Drives the background analysis product across Word windows, keeping a record per window in
 * BackgroundAnalysisState, keyed by window handle. The first flag of each record marks the product
 * as active on that window, and the second marks the sidebar as open. LoadBackgroundProduct
 * creates a left-docked task pane and activates the product on it. SuspendAp leads to
 * PauseBackgroundAnalysis, which turns paralegal processing off and clears the sidebar flag.
 * ContinueBackgroundAnalysis sets the sidebar flag and, when no task pane is visible, ends the
 * interactive session and hands over to ResumeBackgroundAnalysis. All but LoadBackgroundProduct do
 * nothing unless the configuration's BackgroundMode is set, and each method but SuspendAp catches
 * and logs its own exceptions.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Jalsalix.Container.Inj.Triad.XDomain;
using Jalsalix.ParalegalProcessor;
using Jalsalix.Utility;
using Application = Microsoft.Office.Interop.Word.Application;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;
using Task = System.Threading.Tasks.Task;

namespace Jalsalix.Container.Word
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Passing no window uses Word's active window. A fresh GUID serves as the token for both
        /// the new task pane and the product activation. The pane is then looked up by add-in title
        /// and window, so a window without a matching pane is skipped without logging.
        /// </summary>
        void LoadBackgroundProduct(Microsoft.Office.Interop.Word.Window window = null)
        {
            try
            {
                JalsalixMicrosoftAddin control;

                // When WebView2 mode is configured but the runtime is missing, the mode is
                // switched off in the shared configuration, so it also stays off for later calls.
                if (triadConfig.WebView2Mode && !jalsalixRibbonV2.IsWebView2VersionInstalled())
                {
                    triadConfig.WebView2Mode = false;
                }

                var jalsalixBackgroundService = JalsalixLocator.Get<BackgroundProduct>();
                var backgroundFeature = jalsalixBackgroundService.LoadFeature();
                if (backgroundFeature != null)
                {
                    window = window ?? Globals.ThisAddIn.Application.ActiveWindow;
                    if (window != null)
                    {
                        var tokenKey = Guid.NewGuid().ToString();
                        Globals.ThisAddIn.AddJalsalixTaskPane(window, MsoCTPDockPosition.msoCTPDockPositionLeft, tokenKey);
                        var taskPane = Globals.ThisAddIn.CustomTaskPanes.FirstOrDefault(x => x.Title == JalsalixMicrosoftAddin.AddinTitle && x.Window == window);
                        if (taskPane != null)
                        {
                            control = (JalsalixMicrosoftAddin)taskPane.Control;
                            // Activation is not awaited: navigation runs in a continuation that
                            // blocks on SetNavigation, while the sidebar toggle and state update
                            // below run straight away, before activation finishes. Faults in that
                            // chain are not caught by this method's catch.
                            _ = control.ActivateBackgroundProduct(Application, taskPane.Window, backgroundFeature, control.Handle, tokenKey)
                                .ContinueWith(task => { control.SetNavigation(backgroundFeature, taskPane).Wait(); });
                            JalsalixLocator.Get<IDockable>().ToggleSideBar((Microsoft.Office.Interop.Word.Window)taskPane.Window, triadConfig.VisualIndication);
                            var backgroundState = new Tuple<bool, bool>(true, true);
                            // A new entry becomes (true, true); an existing one keeps its sidebar
                            // flag, so (false, false) turns into (true, false).
                            BackgroundAnalysisState.AddOrUpdate(((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd, backgroundState, (key, value) => new Tuple<bool, bool>(backgroundState.Item1, value.Item2));
                            jalsalixBackgroundService.IsSessionActive = true;
                        }
                    }
                    else
                    {
                        logger.LogError("LoadBackgroundProduct", "Window is null.");
                    }
                }
                else
                {
                    logger.LogError("LoadBackgroundProduct", "BackgroundFeature is null.");
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to LoadBackgroundProduct", ex);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it; everything after the await runs later, and
        /// its exceptions are logged by this method's own catch.
        /// </summary>
        private async void ContinueBackgroundAnalysis(CustomTaskPane taskPane)
        {
            try
            {
                if (triadConfig.BackgroundMode)
                {
                    int windowHwnd = ((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd;
                    // Marks the sidebar open while keeping the active flag; a window with no entry
                    // starts as (false, true).
                    BackgroundAnalysisState.AddOrUpdate(windowHwnd, new Tuple<bool, bool>(false, true), (key, value) => new Tuple<bool, bool>(value.Item1, true));
                    // Only when no task pane is visible does the background product take over: the
                    // interactive session is ended first, then the product resumes on this window.
                    if (CustomTaskPanes.Where(x => x.Visible).Count() == 0)
                    {
                        JalsalixLocator.Get<BackgroundProduct>().IsSessionActive = true;
                        await TerminateInteractiveProductSession(taskPane);
                        ResumeBackgroundAnalysis(taskPane);
                        // Every other window loses its active flag but keeps its sidebar flag, so
                        // only this window can remain marked active.
                        foreach (var val in BackgroundAnalysisState)
                        {
                            if (val.Key != windowHwnd)
                            {
                                BackgroundAnalysisState[val.Key] = new Tuple<bool, bool>(false, val.Value.Item2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in ContinueBackgroundAnalysis method : ", ex);
            }
        }

        /// <summary>
        /// The active flag chooses the path, and a window without an entry counts as inactive. An
        /// inactive window gets a full activation, whose task is not awaited, with the control's
        /// name as token. An active window only has its menu icon refreshed and navigation redone,
        /// then switches to the window that navigation returns.
        /// </summary>
        private void ResumeBackgroundAnalysis(CustomTaskPane taskPane)
        {
            JalsalixMicrosoftAddin control;
            try
            {
                if (triadConfig.BackgroundMode)
                {
                    BackgroundAnalysisState.TryGetValue(((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd, out var backgroundState);
                    var isBackgroundModeOn = backgroundState != null ? backgroundState.Item1 : false;
                    var jalsalixBackgroundService = JalsalixLocator.Get<BackgroundProduct>();
                    var backgroundFeature = jalsalixBackgroundService.LoadFeature();
                    if (backgroundFeature != null)
                    {
                        control = (JalsalixMicrosoftAddin)taskPane.Control;
                        if (!isBackgroundModeOn)
                        {
                            _ = control.ActivateBackgroundProduct(Application, taskPane.Window, backgroundFeature, ((JalsalixMicrosoftAddin)taskPane.Control).Handle, taskPane.Control.Name)
                                .ContinueWith(task =>
                                {
                                    JalsalixLocator.Get<IDockable>().ToggleSideBar((Microsoft.Office.Interop.Word.Window)taskPane.Window, triadConfig.VisualIndication);
                                });
                        }
                        else
                        {
                            // The icon change is queued on the dispatcher rather than run here, so
                            // it may happen after navigation has started.
                            dispatcher.BeginInvoke(new System.Action(() => ((JalsalixMicrosoftAddin)taskPane.Control).ToggleHamburgerIconVisibility(backgroundFeature.IsIndexingSession)));
                            var navigationTask = control.SetNavigation(backgroundFeature, taskPane);
                            navigationTask.ContinueWith(task =>
                            {
                                control.SwitchWindow(navigationTask.Result);
                            });
                        }
                        backgroundState = new Tuple<bool, bool>(true, true);
                        // The product runs on this window now, activated or re-navigated, so an
                        // existing entry gets both flags set, as a new entry does.
                        BackgroundAnalysisState.AddOrUpdate(((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd, backgroundState, (key, value) => new Tuple<bool, bool>(backgroundState.Item1, backgroundState.Item2));
                    }
                    else
                    {
                        logger.LogError("ResumeBackgroundAnalysis", "BackgroundFeature is null.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in ResumeBackgroundAnalysis method : ", ex);
            }
        }

        /// <summary>
        /// Runs only when the sidebar flag is set or the window has no entry. For example, entry
        /// (true, true) with one visible pane turns off paralegal processing and becomes (true,
        /// false). With two visible panes, processing stays on but the entry still becomes (true,
        /// false). A window with no entry is stored as (false, false).
        /// </summary>
        private void PauseBackgroundAnalysis(CustomTaskPane taskPane)
        {
            try
            {
                if (triadConfig.BackgroundMode)
                {
                    BackgroundAnalysisState.TryGetValue(((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd, out var backgroundState);
                    var isBackgroundModeOn = backgroundState != null ? backgroundState.Item1 : false;
                    var isSideBarOpened = backgroundState != null ? backgroundState.Item2 : true;
                    if (isSideBarOpened)
                    {
                        var activeTaskPanes = CustomTaskPanes.Where(x => x.Visible).Count();
                        if (isBackgroundModeOn && activeTaskPanes <= 1)
                        {
                            // The inner catch keeps a failed lookup from skipping the state update
                            // below.
                            try
                            {
                                string productId = JalsalixLocator.Get<BackgroundProduct>().ProductId;
                                var objLibrary = JalsalixLocator.Get<IObjectLibrary>();
                                // The processor is fetched from the object library by name,
                                // product id and window; if the result is not a
                                // ParalegalProcessor, nothing is turned off.
                                if (objLibrary.GetObject("ParalegalProcessor", productId, (Microsoft.Office.Interop.Word.Window)taskPane.Window) is
                                        ParalegalProcessor.ParalegalProcessor paralegalProcessor)
                                {
                                    paralegalProcessor.TurnOffParalegalProcessing();
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.LogError("ThisAddIn_PauseBackgroundAnalysis", "Error in obtaining paralegal processor object.", ex: ex);
                            }
                        }
                        // isSideBarOpened is always true here, so the second flag is set to false
                        // and, on an existing entry, the first flag is kept.
                        BackgroundAnalysisState.AddOrUpdate(((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd, new Tuple<bool, bool>(false, !isSideBarOpened), (key, value) => new Tuple<bool, bool>(value.Item1, !isSideBarOpened));

                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in PauseBackgroundAnalysis method : ", ex);
            }
        }

        /// <summary>
        /// Pauses the add-in's pane on Word's active window; with background mode off or no such
        /// pane, nothing happens. Exceptions from the pane lookup itself are not caught here.
        /// </summary>
        public void SuspendAp()
        {
            if (triadConfig.BackgroundMode)
            {
                var taskPane = CustomTaskPanes.FirstOrDefault(c => c.Title == JalsalixMicrosoftAddin.AddinTitle && c.Window == Application.ActiveWindow);
                if (taskPane != null)
                {
                    PauseBackgroundAnalysis(taskPane);
                }
            }

        }
    }
}
