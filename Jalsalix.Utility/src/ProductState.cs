using Microsoft.Office.Interop.Word;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Initialization state tracked by StateManager.
    /// </summary>
    public enum ProductState
    {
        NotInitialized,
        Initializing,
        Initialized
    }

    /// <summary>
    /// Run by StateManager for a window once the product is initialized.
    /// </summary>
    public delegate void InitializedHandler(Window window);

    /// <summary>
    /// Gives the WebView2 control of the current window, or null when it has none (resolved by CookieManager).
    /// </summary>
    public delegate Microsoft.Web.WebView2.WinForms.WebView2 WebView2ByWindow();
}
