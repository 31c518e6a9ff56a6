/*
 * COM-visible handler that forwards setting and removing a document-open hook to the add-in,
 * logging entry and exit around each call. SetDocOpenEvent takes the feature from the current
 * window's ribbon worker and passes itself and the injected dock handler along, so the add-in can
 * call back into both.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Utility;


namespace Jalsalix.Container.Word
{
    [ComVisible(true)]
    public class DocOpenEventSetter : IDocOpenEventSetter
    {
        private readonly IFeaturesStorage featuresStorage;
        private readonly IDockable dockable;
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(RibbonV2));

        public DocOpenEventSetter(IFeaturesStorage featuresStorage, IDockable dockable)
        {
            this.featuresStorage = featuresStorage;
            this.dockable = dockable;
        }

        public void RemoveDocOpenEvent()
        {
            logger.LogInfo($"{GetMethodName()}", "Entering.");

            Globals.ThisAddIn.RemoveOpenEvent();

            logger.LogInfo($"{GetMethodName()}", "Exiting.");
        }

        public void SetDocOpenEvent(string returnUrl, string featureId, bool closeOldContainer = false, bool activateDaTab = false)
        {
            logger.LogInfo($"{GetMethodName()}", "Entering.");

            // The feature is read from the current window's ribbon worker at call time, so it
            // reflects the product active in that window when the hook is set.
            Feature feature = JalsalixLocator.Get<CurrentWindowLocator>().Invoke().Get<WindowRibbonWorker>().CurrentProduct;
            Globals.ThisAddIn.SetOpenEvent(feature, this.dockable, this, closeOldContainer, activateDaTab);

            logger.LogInfo($"{GetMethodName()}", "Exiting.");
        }

        /// <summary>
        /// CallerMemberName fills methodName with the caller's name at compile time, e.g.
        /// "SetDocOpenEvent", so the log entries need no literals.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMethodName([CallerMemberName] string methodName = null)
        {
            return methodName;
        }
    }
}
