/*
 * Chooses DPI awareness contexts for child windows, top-level windows and helper threads. The
 * choice depends on the host Word version, its compatibility mode, the awareness of Word's window
 * and what the operating system supports. CalculateAwarenessContext must run before the three
 * properties are read; it fills them in one pass and logs each choice. Both window choices fall
 * back to system aware unless Word is 16.0 or later, not in compatibility mode and itself
 * per-monitor aware, on a system with per-monitor v1 but without mixed hosting. The thread choice
 * can be INVALID, which DpiFormLauncher reads as a signal to stay on the calling thread.
 */
using System;

namespace Jalsalix.Utility.Dpi
{
    public class DpiContextProvider : IDpiContextProvider
    {
        private readonly IOSVersionService versionService;
        private readonly IDpiService dpiService;
        private readonly IRegistryManager registryManager;
        private readonly ILogger logger;

        /// <summary>
        /// These keep their default value until CalculateAwarenessContext runs.
        /// </summary>
        public DPI_AWARENESS_CONTEXT BestForChild { get; private set; }
        public DPI_AWARENESS_CONTEXT BestForTopLevel { get; private set; }
        public DPI_AWARENESS_CONTEXT BestForThread { get; private set; }

        public DpiContextProvider(IOSVersionService versionService, IDpiService dpiService, IRegistryManager registryManager)
        {
            this.versionService = versionService;
            this.dpiService = dpiService;
            this.registryManager = registryManager;

            logger = LoggerFactory.GetLogger(typeof(DpiContextProvider));
        }

        public void CalculateAwarenessContext(string wordVersion, IntPtr wordWindow)
        {

            DPI_AWARENESS_CONTEXT wordAwarenessContext;
            // With no Word window to ask, Word is taken to be system aware, so both window choices
            // end up system aware.
            if (wordWindow != IntPtr.Zero)
            {
                wordAwarenessContext = dpiService.GetWindowDpiAwareness(wordWindow);
            }
            else
            {
                wordAwarenessContext = DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE;
            }

            this.BestForChild = GetBestForChild(wordVersion, wordAwarenessContext);
            logger.LogInfo(nameof(this.BestForChild), "Best DPI context for CHILD: " + dpiService.GetAwarenessFromDpiAwarenessContext(BestForChild));

            this.BestForTopLevel = GetBestForTopLevel(wordVersion, wordAwarenessContext);
            logger.LogInfo(nameof(this.BestForTopLevel), "Best DPI context for TOP: " + dpiService.GetAwarenessFromDpiAwarenessContext(BestForTopLevel));

            this.BestForThread = GetBestForThread(wordAwarenessContext);
            logger.LogInfo(nameof(this.BestForTopLevel), "Best DPI context for Thread: " + dpiService.GetAwarenessFromDpiAwarenessContext(BestForThread));
        }

        private DPI_AWARENESS_CONTEXT GetBestForChild(string wordVersion, DPI_AWARENESS_CONTEXT wordAwarenessContext)
        {
            // Ordinal string comparison: "15.0" sorts below "16.0" and gives system aware. A null
            // version also sorts below it, and the registry check is then skipped.
            if (String.Compare(wordVersion, "16.0", StringComparison.OrdinalIgnoreCase) < 0 || this.registryManager.IsInCompatibilityMode(wordVersion))
            {
                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE;
            }

            bool isWordPerMonitor = wordAwarenessContext == DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE;
            // Per-monitor is chosen only when all three hold: mixed hosting is unsupported,
            // per-monitor v1 is supported and Word is per-monitor.
            if (versionService.SupportMixedHosting || !versionService.SupportPerMonitorV1 || !isWordPerMonitor)
            {
                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE;
            }

            return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE;
        }

        /// <summary>
        /// Applies the same conditions as GetBestForChild, here for top-level windows.
        /// </summary>
        private DPI_AWARENESS_CONTEXT GetBestForTopLevel(string wordVersion, DPI_AWARENESS_CONTEXT wordAwarenessContext)
        {
            if (string.Compare(wordVersion, "16.0", StringComparison.OrdinalIgnoreCase) < 0 || this.registryManager.IsInCompatibilityMode(wordVersion))
            {
                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE;
            }

            bool isWordPerMonitor = wordAwarenessContext == DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE;
            if (versionService.SupportMixedHosting || !versionService.SupportPerMonitorV1 || !isWordPerMonitor)
            {
                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE;
            }

            return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE;
        }

        /// <summary>
        /// Returns per-monitor v2 whenever the system supports it, regardless of Word. Otherwise,
        /// with v1 support, a per-monitor Word gives INVALID and any other Word gives per-monitor;
        /// without v1 support the result is INVALID.
        /// </summary>
        private DPI_AWARENESS_CONTEXT GetBestForThread(DPI_AWARENESS_CONTEXT wordAwarenessContext)
        {
            if (versionService.SupportPerMonitorV2)
            {
                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2;
            }

            bool isWordPerMonitor = wordAwarenessContext == DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE;
            if (versionService.SupportPerMonitorV1)
            {
                if (isWordPerMonitor)
                {
                    return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_INVALID;
                }

                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE;
            }

            return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_INVALID;
        }
    }
}
