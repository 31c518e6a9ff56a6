/*
 * Hosts a web page in a modal, top-most dialog, using either the legacy WebBrowser control or
 * WebView2. The mode comes from the configuration and is fixed when the form is constructed. On
 * Load, the stored address is validated. In WebView2 mode, the core WebView2 is then initialized.
 * Next, an injector object is created and exposed to page script, and the page is navigated to.
 * The injector's CloseModalForm event closes the form. After a page finishes loading, focus moves
 * to the browser and to the input named Username.
 */
namespace Jalsalix.Container
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.WinForms;
    using Minerex.Utility;
    using Jalsalix.Container.Inj;
    using Jalsalix.Container.Inj.Triad;
    using Jalsalix.Utility;

    public partial class JalsalixModal : Form
    {
        private readonly ILogger logger = LoggerFactory.GetLogger(typeof(JalsalixModal));
        private object application = null;
        private object window = null;
        private Uri modalUri = null;
        private Feature feature = null;

        // Keep reference of container.
        private IContainer components = null;
        private WebView2 webView2;
        // Keep Reference of InternetExplorer
        private WebBrowser ieWebBrowserModal;

        /// <summary>
        /// Initializes a new instance of the <see cref="JalsalixModal" /> class.
        /// </summary>
        /// <param name="modalUri">IE URL</param>
        public JalsalixModal(object application, object window, Uri modalUri, Feature feature)
        {
            // The mode is read once, and InitializeComponent builds only the matching control. For
            // the form's lifetime exactly one of webView2 and ieWebBrowserModal is non-null, and
            // the rest of the class branches on which one is null.
            var webView2Mode = JalsalixLocator.Get<ITriadConfig>().WebView2Mode;
            this.InitializeComponent(webView2Mode);
            this.application = application;
            this.window = window;
            this.modalUri = modalUri;
            this.feature = feature;

            if (!webView2Mode)
            {
                this.ieWebBrowserModal.Visible = true;
                this.ieWebBrowserModal.Dock = DockStyle.Fill;
                // Stops the WebBrowser control from showing script error dialogs for the hosted
                // page over this modal.
                this.ieWebBrowserModal.ScriptErrorsSuppressed = true;
            }
            else
            {
                // Dock repeats the designer setting and has no further effect.
                this.webView2.Visible = true;
                this.webView2.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// Closing the modal form by calling internal form close{} method
        /// </summary>
        private void InjectorOnCloseModalForm()
        {
            // Used as the injector's CloseModalForm handler, so page script can close this dialog.
            this.Close();
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            this.logger.LogInfo("WebView_CoreWebView2InitializationCompleted", "CoreWebView2InitializationCompleted", null, null);
        }

        private async void JalsalixModal_Load(object sender, EventArgs e)
        {
            // On a failed check the form stays open but empty, because no injector is created and
            // no navigation happens.
            if (!ResourceValidator.ValidateUri(this.modalUri))
            {
                return;
            }

            if (this.webView2 != null)
            {
                this.webView2.CoreWebView2InitializationCompleted += this.WebView_CoreWebView2InitializationCompleted;
                // CoreWebView2 is null until this await completes. The ProcessFailed subscription
                // and the later AddHostObjectToScript and Navigate calls must come after it.
                await this.InitializeAsync();
                this.webView2.CoreWebView2.ProcessFailed += this.LogCoreWebView2ProcessFailed;
            }

            var url = this.modalUri.AbsoluteUri;

            var injectorFactory = JalsalixLocator.Get<IInjectorFactory>();
            if (this.ieWebBrowserModal != null)
            {
                // The injector receives IntPtr.Zero as a handle and the window returned by the
                // CurrentWindowLocator delegate. ObjectForScripting makes it reachable from page
                // script as window.external.
                var injector = injectorFactory.Create(this.application, this.window, this.feature, null, null, IntPtr.Zero, JalsalixLocator.Get<CurrentWindowLocator>().Invoke(), null);
                injector.CloseModalForm += this.InjectorOnCloseModalForm;
                this.ieWebBrowserModal.ObjectForScripting = injector;
                this.ieWebBrowserModal.Navigate(url);
            }

            if (this.webView2 != null)
            {
                try
                {
                    var injector = injectorFactory.CreateWebView(this.application, this.window, this.feature, null, null, IntPtr.Zero, JalsalixLocator.Get<CurrentWindowLocator>().Invoke(), null);
                    injector.CloseModalForm += this.InjectorOnCloseModalForm;
                    // Page script reaches the injector under the name "Jalsalix". Its
                    // CloseModalForm event closes this dialog.
                    this.webView2.CoreWebView2.AddHostObjectToScript("Jalsalix", injector);
                    this.webView2.CoreWebView2.Navigate(url);
                }
                catch (Exception ex)
                {
                    // The failure is logged and then rethrown to the caller.
                    this.logger.LogError("JalsalixModal.JalsalixModal_Load failed to create webview and add host object", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// After the WebBrowser document has been loaded this event is fired
        /// </summary>
        /// <param name="sender">Event initiator</param>
        /// <param name="e">Event arguments</param>
        private void IeWebBrowserModalDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Catch when user clicks on the document
            this.ieWebBrowserModal.Document.MouseDown += this.OnMouseDown;
            this.ieWebBrowserModal.Focus();

            // Every input named Username is focused in turn, so when several exist the last one
            // ends up with focus.
            foreach (HtmlElement el in this.ieWebBrowserModal.Document.GetElementsByTagName("input"))
            {
                if (el.Name == "Username")
                {
                    el.Focus();
                }
            }
        }

        private void WebView2ModalDocumentCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Catch when user clicks on the document
            this.webView2.MouseDown += this.OnMouseDown;
            this.webView2.Focus();
            // The script is not awaited. It focuses only the first element named Username and does
            // nothing if no such element exists.
            this.webView2.ExecuteScriptAsync("var el = document.getElementsByName('Username')[0]; if (el) { el.focus(); }");
        }

        /// <summary>
        /// This overload handles mouse events from the WebView2 control. The HtmlElementEventArgs
        /// overload below handles events from the WebBrowser document.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            this.webView2.Focus();
        }

        private void OnMouseDown(object sender, HtmlElementEventArgs e)
        {
            this.ieWebBrowserModal.Focus();
        }

        private async Task InitializeAsync()
        {
            try
            {
                // Lets WebView2 sign in to sites with the Windows primary account.
                var options = new CoreWebView2EnvironmentOptions(null, null, null, false){ AllowSingleSignOnUsingOSPrimaryAccount = true };
                // The null browser folder selects the installed WebView2 runtime. The user data
                // folder comes from the configuration.
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment
                .CreateAsync(null, JalsalixLocator.Get<ITriadConfig>().GetWebView2Folder(), options);

                await webView2.EnsureCoreWebView2Async(environment);

            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so Load stops before any injector is created.
                this.logger.LogError("JalsalixModal.LogCoreWebView2 Initialization Failed", ex);
                throw;
            }
        }

        private void LogCoreWebView2ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // Records which WebView2 process failed and the failure kind. The form stays open.
            this.logger.LogError("JalsalixModal.LogCoreWebView2ProcessFailed", e.ProcessDescription, e.ProcessFailedKind, null);
        }
    }
}
