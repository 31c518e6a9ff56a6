using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Jalsalix.Container.Inj.Host;
using Jalsalix.Interop;
using Jalsalix.Utility;

namespace Jalsalix.Container.Word
{
    /// <summary>
    /// What the document API asks of the Word host: browser dialogs for a document shim, and
    /// opening a URL in the user's browser. Products' objects get it in their own domain (the
    /// object library's "HostOps"), so it is reached by reference.
    /// </summary>
    [ComVisible(true)]
    public class HostOperations : MarshalByRefObject, IHostOperations
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(HostOperations));

        /// <summary>
        /// Builds the browser dialog for the document shim and shows it, modal or not; its hook is
        /// installed while the dialog is active. Returns the dialog (page script keeps it to set its
        /// close callback).
        /// </summary>
        public object ShowBrowserDialog(object docShim, string title, string url, bool isModal, bool topMost, string openArguments)
        {
            var dialog = new BrowserDialog(docShim, title, url, topMost, openArguments);
            dialog.Shown += (sender, e) =>
            {
                try
                {
                    new HookController(dialog).Activate();
                }
                catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
                {
                    // No user32 (Mono): the dialog runs without the keyboard hook.
                    logger.LogWarn(nameof(ShowBrowserDialog), "The dialog's hook could not be installed.", null, ex);
                }
            };
            if (isModal)
            {
                dialog.ShowDialog();
            }
            else
            {
                dialog.Show();
            }

            return dialog;
        }

        public override object InitializeLifetimeService()
        {
            // Lives as long as the add-in.
            return null;
        }

        /// <summary>
        /// Opens the url with the system's handler for it (the default browser).
        /// </summary>
        public void OpenBrowserWindow(string url)
        {
            Process.Start(url);
        }
    }
}
