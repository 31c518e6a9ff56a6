/*
 * Carries out the Word container's sign-on and sidebar switching. PerformMainSignOn hides the
 * legacy sidebar, shows the add-in at the login feature's site through the script executor's async
 * kickoff, and then, if asked, swaps the add-in task panes for the legacy sidebar on the injected
 * scheduler. The interop is fetched through a locator delegate at call time rather than held
 * directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Minerex.Utility;
using Minerex.West.JalsalixWsfBridge;
using Jalsalix.Container.Inj;
using Jalsalix.Utility;

namespace Jalsalix.Container.Word
{
    public class ContainerOperations : IContainerOperations
    {
        private readonly IClientScriptExecutor clientScriptExecutor;
        private readonly ITriadConfig triadConfig;
        private readonly IFeaturesStorage featuresStorage;
        private readonly TaskScheduler taskScheduler;

        /// <summary>
        /// Invoked on each operation, so every call uses whatever interop the locator returns at
        /// that moment.
        /// </summary>
        private Func<ILegacyWordInterop> legacyWordInteropLocator;

        public ContainerOperations(IClientScriptExecutor clientScriptExecutor, Func<ILegacyWordInterop> legacyWordInteropLocator,
                                   ITriadConfig triadConfig, IFeaturesStorage featuresStorage, TaskScheduler taskScheduler)
        {
            this.clientScriptExecutor = clientScriptExecutor;
            this.legacyWordInteropLocator = legacyWordInteropLocator;
            this.triadConfig = triadConfig;
            this.featuresStorage = featuresStorage;
            this.taskScheduler = taskScheduler;
        }

        // Callable any time the WsfClient object is stale.  Perform a sign on operation and reconnect the app.
        public Task<object> PerformMainSignOn(TimeSpan timeout, bool showWsfContainerWhenDone)
        {
            // Fetched once before the kickoff so the hide at the start and the show in the
            // continuation act on the same object.
            ILegacyWordInterop wordInterop = legacyWordInteropLocator();
            // With OnlyOnRanToCompletion, a faulted or canceled sign-on cancels the continuation,
            // so the returned task ends canceled and the panes are left as they were.
            return clientScriptExecutor.AsyncCallWithCustomKickoff(timeout, async operationGuid =>
            {
                wordInterop.ShowSideBar(false); // Hide the Legal Toolbar while "logging in"
                Feature feature = featuresStorage.Features["btnLogin"];
                Uri uri = feature.SiteUri;
                await Globals.ThisAddIn.ShowJalsalixAddin(uri, feature, JalsalixLocator.Get<IDockable>(), JalsalixLocator.Get<IDocOpenEventSetter>(), signOnCompleteCallback: null, showContainer: true, isLogin: true);
            }).ContinueWith(signOnTask =>
            {
                if (showWsfContainerWhenDone)
                {
                    // Reverses the start of sign-on: hides the add-in's own task panes and shows
                    // the legacy sidebar again.
                    Globals.ThisAddIn.ShowTaskPanes(false);
                    wordInterop.ShowSideBar(true);
                }

                // The result is always null; callers only get a completion signal.
                return (object)null;
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, taskScheduler);
        }

        /// <summary>
        /// Each flag is applied on its own, e.g. (false, true) hides the add-in task panes and
        /// shows the legacy sidebar.
        /// </summary>
        public void ToggleSideBars(bool showJalsalixSidebar, bool showWsfSidebar)
        {
            Globals.ThisAddIn.ShowTaskPanes(showJalsalixSidebar);
            legacyWordInteropLocator().ShowSideBar(showWsfSidebar);
        }
    }
}
