using Microsoft.Office.Tools;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Jalsalix.ParalegalProcessor;
using Jalsalix.Utility;

namespace Jalsalix.Container.Word
{
    public sealed partial class ThisAddIn
    {
        private void LoadBackgroundProduct(Microsoft.Office.Interop.Word.Window window = null)
        {

            try
            {
                if (triadConfig.WebView2Mode)
                {
                    bool isWebView2VersionInstalled = jalsalixRibbonV2.IsWebView2VersionInstalled();
                    if (isWebView2VersionInstalled == false)
                    {
                        // Without the required WebView2 runtime, the rest of this session falls
                        // back to the non-WebView2 mode.
                        triadConfig.WebView2Mode = false;
                    }
                }
                BackgroundProduct backgroundProduct = JalsalixLocator.Get<BackgroundProduct>();

                BackgroundFeature backgroundFeature = backgroundProduct.LoadFeature();

                if (backgroundFeature != null)
                {
                    // With no window passed in, the active window is used; if there is none, only
                    // an error is logged.
                    window = window ?? Globals.ThisAddIn.Application.ActiveWindow;
                    if (window != null)
                    {
                        var paneDockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft;

                        // A unique name per pane, also passed on to activation to identify it.
                        var taskPaneName = Guid.NewGuid().ToString();
                        Globals.ThisAddIn.AddJalsalixTaskPane(window, paneDockPosition, taskPaneName);

                        // The pane just added is found again by matching its window, since
                        // AddJalsalixTaskPane returns nothing here.
                        CustomTaskPane customTaskPane = Globals.ThisAddIn.CustomTaskPanes.FirstOrDefault(x => x?.Window != null && x.Window.ActiveWindow == window.ActiveWindow);
                        if (customTaskPane != null)
                        {
                            JalsalixMicrosoftAddin control = (JalsalixMicrosoftAddin)customTaskPane.Control;
                            ((Task)control.ActivateBackgroundProduct(control, Application, customTaskPane.Window, backgroundFeature, control.Handle, taskPaneName)).ContinueWith(_ =>
                            {
                                JalsalixLocator.Get<IDockable>().ToggleSideBar(customTaskPane.Window, triadConfig.VisualIndication);
                            });
                            // The side bar is toggled once now and again when activation
                            // completes, so its indication also reflects the state after
                            // activation.
                            JalsalixLocator.Get<IDockable>().ToggleSideBar(customTaskPane.Window, triadConfig.VisualIndication);

                            bool backgroundState = true;
                            bool isSideBarOpened = true;


                            // Each window entry is a pair: Item1 is whether background analysis is
                            // running, Item2 is whether the side bar is open.
                            Tuple<bool, bool> tupleState = new Tuple<bool, bool>(backgroundState, isSideBarOpened);

                            Microsoft.Office.Interop.Word.Window wordWindow = (Microsoft.Office.Interop.Word.Window)customTaskPane.Window;
                            // Keyed by the Word window handle; any earlier entry for the same
                            // window is replaced outright.
                            BackgroundAnalysisState.AddOrUpdate(
                                wordWindow.Hwnd,
                                tupleState,
                                (key, oldValue) => tupleState
                            );

                            backgroundProduct.IsSessionActive = true;
                        }
                    }
                    else
                    {
                        logger.LogError(nameof(LoadBackgroundProduct), "Window is null.");
                    }

                }
                else
                {
                    logger.LogError(nameof(LoadBackgroundProduct), "BackgroundFeature is null.");
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed so that loading the add-in is not
                // interrupted.
                logger.LogError("Failed to LoadBackgroundProduct", e);
            }
        }


        /// <summary>
        /// Pushes background analysis if current file is in regular background mode 
        /// only if there are no other visible interactive panes
        /// </summary>
        /// <param name="taskPane"></param>
        private async void ContinueBackgroundAnalysis(CustomTaskPane taskPane)
        {
            // The method is async void, so an exception not caught here would go unobserved by any
            // caller.
            try
            {
                if (triadConfig.BackgroundMode)
                {
                    int windowHwnd = ((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd;
                    BackgroundAnalysisState.AddOrUpdate(
                        windowHwnd,
                        new Tuple<bool, bool>(false, true),
                        (key, value) =>
                        {
                            return new Tuple<bool, bool>(value.Item1, true);
                        }
                    );

                    //check if in visible interactive mode
                    if (CustomTaskPanes.Where(x => x.IsAlive() && x.Visible).Count() == 0)
                    {
                        JalsalixLocator.Get<BackgroundProduct>().IsSessionActive = true;
                        // The interactive session is ended and awaited before resuming, so both
                        // products are never active in this pane at the same time.
                        await TerminateInterractiveProductSession(taskPane);

                        //switch to background mode
                        ResumeBackgroundAnalysis(taskPane);

                        //Update other taskpanes at sideBar level.
                        foreach (var item in BackgroundAnalysisState)
                        {
                            if ((item.Key != windowHwnd))
                            {
                                // Only Item1 is cleared for other windows, so they re-activate
                                // rather than just re-navigate when resumed later; their side bar
                                // state (Item2) is kept. The indexer write replaces entries while
                                // the loop enumerates, which ConcurrentDictionary allows without
                                // throwing.
                                BackgroundAnalysisState[item.Key] = new Tuple<bool, bool>(false, item.Value.Item2);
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
        /// Resume RV for active window, if it is in background mode
        /// </summary>
        private void ResumeBackgroundAnalysis(CustomTaskPane taskPane)
        {
            try
            {
                if (triadConfig.BackgroundMode)
                {

                    BackgroundAnalysisState.TryGetValue(((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd, out Tuple<bool, bool> tupleBackgrond);
                    // A window with no entry counts as not running, which leads to a full
                    // activation below.
                    bool backgroundState = tupleBackgrond != null ? tupleBackgrond.Item1 : false;

                    var backgroundProduct = JalsalixLocator.Get<BackgroundProduct>();
                    var backgroundFeature = backgroundProduct.LoadFeature();
                    if (backgroundFeature != null)
                    {
                        var control = (JalsalixMicrosoftAddin)taskPane.Control;
                        // Item1 false means the product was never activated for this window, so it
                        // needs a full activation; when true, only the mode and navigation are
                        // refreshed.
                        if (!backgroundState)
                        {
                            ((Task)control.ActivateBackgroundProduct(control, Application, taskPane.Window, backgroundFeature, control.Handle, taskPane.Control.Name)).ContinueWith(_ =>
                                JalsalixLocator.Get<IDockable>().ToggleSideBar(taskPane.Window, triadConfig.VisualIndication)
                                );
                        }
                        else
                        {
                            // SetMode goes through the dispatcher because it touches the control
                            // and this method may run away from the UI thread.
                            dispatcher.BeginInvoke(new Action(() => ((JalsalixMicrosoftAddin)taskPane.Control).SetMode(backgroundFeature.DockingVisualIndication)));
                            Task<bool> navigationTask = control.SetNavigation(backgroundFeature, taskPane);
                            navigationTask.ContinueWith(_ =>
                            {
                                // The side bar is toggled only if navigation reports success;
                                // Result does not block here because the continuation runs after
                                // the task completes.
                                if (navigationTask.Result)
                                    JalsalixLocator.Get<IDockable>().ToggleSideBar(taskPane.Window, triadConfig.VisualIndication);
                            });
                        }

                        // Recorded as (background running, side bar open) right after the start is
                        // requested, before the asynchronous activation or navigation finishes.
                        Tuple<bool, bool> tupleState = new Tuple<bool, bool>(true, true);
                        Microsoft.Office.Interop.Word.Window wordWindow = (Microsoft.Office.Interop.Word.Window)taskPane.Window;
                        BackgroundAnalysisState.AddOrUpdate(
                            wordWindow.Hwnd,
                            tupleState,
                            (key, oldValue) => tupleState
                        );
                    }
                    else
                    {
                        logger.LogError(nameof(ResumeBackgroundAnalysis), "BackgroundFeature is null.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in ResumeBackgroundAnalysis method : ", ex);
            }
        }


        /// <summary>
        /// Pause RV for active window, if it in background mode
        /// </summary>
        /// <param name="taskPane"></param>
        private void PauseBackgroundAnalysis(CustomTaskPane taskPane)
        {
            try
            {
                if (triadConfig.BackgroundMode)
                {
                    BackgroundAnalysisState.TryGetValue(((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd, out Tuple<bool, bool> tupleBackground);
                    bool backgroundState = tupleBackground != null ? tupleBackground.Item1 : false;
                    // A window with no entry counts as having its side bar open, so the first
                    // pause still records state and may turn analysis off.
                    bool isSideBarOpened = tupleBackground != null ? tupleBackground.Item2 : true;
                    if (isSideBarOpened)
                    {
                        var count = CustomTaskPanes.Where(x => x.IsAlive() && x.Visible).Count();

                        // The product is turned off only if this window was running background
                        // analysis and at most one pane is visible, the one being switched to
                        // interactive mode.
                        if (backgroundState && count <= 1)
                        {
                            //Switching to Interactive Mode
                            try
                            {
                                string productId = JalsalixLocator.Get<BackgroundProduct>().ProductId;
                                ParalegalProcessor.ParalegalProcessor paralegalObject = JalsalixLocator.Get<IObjectLibrary>().GetObject("ParalegalProcessor", productId, taskPane.Window) as ParalegalProcessor.ParalegalProcessor;

                                //Turn off background analysis while in hidden mode only if it's in background mode
                                if (paralegalObject != null)
                                    paralegalObject.TurnOffParalegalProcessing();
                            }
                            catch (Exception ex)
                            {

                                logger.LogError("ThisAddIn_PauseBackgroundAnalysis", "Error in obtaining paralegal processor object.", ex: ex);
                            }
                        }

                        #region Maintain State
                        //update window state
                        BackgroundAnalysisState.AddOrUpdate(
                            ((Microsoft.Office.Interop.Word.Window)taskPane.Window).Hwnd,
                            new Tuple<bool, bool>(false, !isSideBarOpened),
                            (key, value) => new Tuple<bool, bool>(value.Item1, !isSideBarOpened)
                        );
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in PauseBackgroundAnalysis method : ", ex);
            }
        }


    }
}
