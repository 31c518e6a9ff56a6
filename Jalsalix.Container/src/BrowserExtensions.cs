/*
 * Extension helpers for embedded browsers: one reports whether a WinForms WebBrowser is in a ready
 * state it accepts, the other builds a JavaScript call from JSON-serialized arguments and runs it
 * in a WebView2 without waiting.
 */
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

namespace Jalsalix.Container
{
    public static class BrowserExtensions
    {
        public static bool IsBrowserReady(this WebBrowser browser)
        {
            if (browser == null)
                return false;

            // Any other state is fine to call
            if (browser.ReadyState == WebBrowserReadyState.Complete
                || browser.ReadyState == WebBrowserReadyState.Uninitialized
                || browser.ReadyState == WebBrowserReadyState.Interactive)
                return true;

            // The browser is not in a correct state to perform operations!
            return false;
        }

        public static void InvokeScript(this WebView2 webView2, string functionName, params object[] parameters)
        {
            string scriptFunction = functionName + "(";

            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Each argument becomes a JSON literal, so name f with "a" and 2 builds f("a",
                    // 2);
                    scriptFunction += JsonConvert.SerializeObject(parameters[i]);

                    if (i < parameters.Length - 1)
                        scriptFunction += ", ";
                }
            }

            scriptFunction += ");";
            // The returned task is discarded, so results and script failures go unobserved here.
            webView2.ExecuteScriptAsync(scriptFunction);
        }
    }
}
