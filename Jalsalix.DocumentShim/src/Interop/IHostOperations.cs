namespace Jalsalix.Interop
{
    /// <summary>
    /// What the host (the add-in) does for the document API: browser dialogs and windows. The
    /// add-in's HostOperations implements it.
    /// </summary>
    public interface IHostOperations
    {
        /// <summary>
        /// Shows a dialog holding a browser at the given url for the given document shim.
        /// </summary>
        object ShowBrowserDialog(object docShim, string title, string url, bool isModal, bool topMost, string openArguments);

        /// <summary>
        /// Opens the url in a browser window.
        /// </summary>
        void OpenBrowserWindow(string url);
    }
}
