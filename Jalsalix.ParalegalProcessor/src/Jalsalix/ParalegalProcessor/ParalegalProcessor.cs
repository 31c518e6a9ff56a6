using System;
using System.Runtime.InteropServices;
using System.Timers;
using Microsoft.Office.Interop.Word;
using Jalsalix.Utility;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Jalsalix.ParalegalProcessor
{
    /// <summary>
    /// The background (paralegal) processing of one document window. The object library creates
    /// it per window from the product package's config ("ParalegalProcessor", params App and Wnd),
    /// page script reaches it as Jalsalix.ParalegalProcessor, and the add-in turns its processing
    /// off and prolongs its session timer. When the session timer runs out, processing stops.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ParalegalProcessor : MarshalByRefObject
    {
        /// <summary>
        /// Length of a background session that is not prolonged.
        /// </summary>
        public static readonly TimeSpan DefaultSessionTimeout = TimeSpan.FromMinutes(30);

        private readonly ILogger logger = LoggerFactory.GetLogger(typeof(ParalegalProcessor));
        private readonly Timer sessionTimer;
        private readonly object sync = new object();
        private Application wordInstance;
        private Window window;

        /// <summary>
        /// Constructor used by the object library: the word processor and the window come as
        /// IUnknown pointers.
        /// </summary>
        public ParalegalProcessor(IntPtr appPtr, IntPtr windowPtr)
            : this(appPtr == IntPtr.Zero ? null : (Application)Marshal.GetObjectForIUnknown(appPtr),
                   windowPtr == IntPtr.Zero ? null : (Window)Marshal.GetObjectForIUnknown(windowPtr))
        {
        }

        public ParalegalProcessor(Application wordInstance, Window window)
        {
            this.wordInstance = wordInstance;
            this.window = window;
            SessionTimeout = DefaultSessionTimeout;
            sessionTimer = new Timer { AutoReset = false };
            sessionTimer.Elapsed += (sender, e) => OnSessionExpired();
        }

        /// <summary>
        /// Raised when the session timer runs out and processing has been turned off.
        /// </summary>
        public event Action SessionExpired;

        /// <summary>
        /// True while the window's document is being processed in the background.
        /// </summary>
        public bool IsProcessing { get; private set; }

        /// <summary>
        /// True from the start of processing until the session timer runs out.
        /// </summary>
        public bool IsSessionActive { get; private set; }

        /// <summary>
        /// When the running session ends unless it is prolonged.
        /// </summary>
        public DateTime SessionExpiresAt { get; private set; }

        public TimeSpan SessionTimeout { get; set; }

        /// <summary>
        /// Handle of the window this processor works on (0 when it has none).
        /// </summary>
        public int WindowHandle => window != null ? window.Hwnd : 0;

        /// <summary>
        /// Starts processing and the session timer.
        /// </summary>
        public void TurnOnParalegalProcessing()
        {
            lock (sync)
            {
                IsProcessing = true;
                IsSessionActive = true;
                RestartTimer();
            }
            logger.LogInfo(nameof(TurnOnParalegalProcessing), "Paralegal processing turned on for window " + WindowHandle + ".");
        }

        /// <summary>
        /// Stops processing; the session timer keeps running, so the session can be resumed until it
        /// expires.
        /// </summary>
        public void TurnOffParalegalProcessing()
        {
            lock (sync)
            {
                IsProcessing = false;
            }
            logger.LogInfo(nameof(TurnOffParalegalProcessing), "Paralegal processing turned off for window " + WindowHandle + ".");
        }

        /// <summary>
        /// Extends the running session by a full timeout from now; an expired session is not
        /// revived.
        /// </summary>
        public void ProlongSessionTimer()
        {
            lock (sync)
            {
                if (!IsSessionActive)
                {
                    return;
                }
                RestartTimer();
            }
        }

        public override object InitializeLifetimeService()
        {
            // Lives as long as its product's domain: the add-in holds it across calls.
            return null;
        }

        private void RestartTimer()
        {
            sessionTimer.Stop();
            sessionTimer.Interval = SessionTimeout.TotalMilliseconds;
            SessionExpiresAt = DateTime.Now + SessionTimeout;
            sessionTimer.Start();
        }

        private void OnSessionExpired()
        {
            lock (sync)
            {
                IsSessionActive = false;
                IsProcessing = false;
            }
            logger.LogInfo(nameof(OnSessionExpired), "Paralegal session expired for window " + WindowHandle + ".");
            SessionExpired?.Invoke();
        }
    }
}
