/*
 * Hosts a web page in a dialog, using either a WebView2 or the legacy WebBrowser control, and
 * exposes an injector object to the page's script. The config's WebView2Mode flag picks the
 * control once, in the constructor, and every later handler branches on which control field is
 * non-null. The Load handler creates the injector, wires its close request to Close, and navigates
 * to the initial URL. Navigation events keep the public URL field current and apply the caller's
 * TopMost choice. On closing, a callback registered by script is invoked with its stored argument
 * string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Minerex.Utility;
using Jalsalix.Utility;
using Jalsalix.Utility.Dpi;

namespace Jalsalix.Container.Inj.Host
{
    /// <summary>
    /// Used to display a modeless/modal dialog.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BrowserDialog : DpiAwareForm, IBrowserDialog
    {
        private ILogger logger = LoggerFactory.GetLogger(typeof(BrowserDialog));
        private object docShim;
        private string initialUrl;
        /// <summary>
        /// Holds the caller's TopMost request, which is applied only after navigation starts or a
        /// document completes.
        /// </summary>
        private bool selectedTopMost = false;
        /// <summary>
        /// Stays 0 if reading the config fails in the constructor, and SavedScale then reports 0.
        /// </summary>
        private int savedScale;
        /// <summary>
        /// Gates the DPI scaling step in documentLoadComplete.
        /// </summary>
        private bool setScale = true;
        private int initialScale;
        private const int WM_DPICHANGED = 736;
        private const int WM_NCCREATE = 129;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// InitializeComponent creates exactly one of these two controls, and the other stays null
        /// for the life of the form.
        /// </summary>
        private Microsoft.Web.WebView2.WinForms.WebView2 webView2;
        private System.Windows.Forms.WebBrowser webBrowser;
        #region BrowserDialog
        public BrowserDialog(object docShim, string title, string url, bool topMost, string openArgs)
        {
            // An empty title or url is rejected as well, and is also reported as
            // ArgumentNullException.
            if (docShim == null)
            {
                throw new ArgumentNullException("docShim");
            }

            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title");
            }

            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }

            // This choice is made once, and no later code switches the control type.
            bool isWebView = JalsalixLocator.Get<ITriadConfig>().WebView2Mode;

            InitializeComponent(isWebView);

            this.docShim = docShim;
            Text = title;
            initialUrl = url;
            // The form starts topmost whatever topMost says, and selectedTopMost replaces this
            // later from the navigation handlers.
            this.TopMost = true;

            selectedTopMost = topMost;
            openEventFunctionArgs = openArgs;



            #region script errror supress
            //for supressing script errors

            if (webBrowser != null)
            {
                webBrowser.ScriptErrorsSuppressed = true;
                // Both controls send their completion events to the same handler, which refreshes
                // URL from whichever control exists.
                webBrowser.Navigated += BrowserDialog_LocationChanged;
            }

            if (webView2 != null)
            {
                webView2.NavigationCompleted += BrowserDialog_LocationChanged;
            }

            #endregion
            #region dpi change
            // A config failure is logged and not thrown, so the dialog still opens with savedScale
            // left at 0.
            try
            {
                ITriadConfig config = JalsalixLocator.Get<ITriadConfig>();
                savedScale = config.Scale;
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("BrowserDialog", "Get Config error", this, ex);
            }
            #endregion
        }
        #endregion
        /// <summary>
        /// Creates the environment with the default installed runtime (null folder) and the user
        /// data folder from config, then binds it to the control. Until this finishes,
        /// webView2.CoreWebView2 is null.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                var options = new CoreWebView2EnvironmentOptions();
                options.AllowSingleSignOnUsingOSPrimaryAccount = true;

                var environment =
                    await CoreWebView2Environment.CreateAsync(null,
                       JalsalixLocator.Get<ITriadConfig>().GetWebView2Folder(), options);
                await webView2.EnsureCoreWebView2Async(environment);
            }
            catch (Exception exception)
            {

                LoggerFactory.GetLogger().LogError("BrowserDialog", "Initialize webview failed", this, exception);
                // Rethrown after logging, so BrowserDialog_Load's catch logs the same failure a
                // second time.
                throw;
            }
        }

        void BrowserDialog_LocationChanged(object sender, EventArgs e)
        {
            if (webBrowser != null)
            {
                URL = webBrowser.Url.AbsoluteUri;
            }

            if (webView2 != null)
            {

                URL = webView2.Source.AbsoluteUri;
            }
        }

        private void WebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            logger.LogInfo("WebView_CoreWebView2InitializationCompleted", "CoreWebView2InitializationCompleted", null, null);
        }

        #region Modal Dialog handling
        /// <summary>
        /// Because this handler is async void, an exception rethrown here reaches the UI message
        /// loop rather than an awaiting caller.
        /// </summary>
        private async void BrowserDialog_Load(object sender, EventArgs e)
        {
            IInjectorFactory factory = JalsalixLocator.Get<IInjectorFactory>();
            // A new injector is built on each Load and bound to this dialog's docShim.
            IInjector injector = factory.Create(docShim, JalsalixLocator.Get<IClientHostOperations>());

            // Page script closes the dialog by raising CloseModalForm on the injector.
            injector.CloseModalForm += InjectorOnCloseModalForm;

            injector.JalsalixBrowser = this;

            injector.Identifier = "JALSALIXBrowserControl";
            if (webView2 != null)
            {
                try
                {
                    webView2.CoreWebView2InitializationCompleted += WebView2_CoreWebView2InitializationCompleted;
                    // Must complete before the CoreWebView2 members below are touched, because
                    // they need the initialized core.
                    await InitializeAsync();
                    webView2.CoreWebView2.ProcessFailed += LogCoreWebView2ProcessFailed;
                    webView2.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
                    // The injector is registered before Navigate so the first page can reach it as
                    // the host object named Jalsalix.
                    webView2.CoreWebView2.AddHostObjectToScript("Jalsalix", injector);
                    webView2.CoreWebView2.Navigate(initialUrl);
                }
                catch (Exception exception)
                {
                    LoggerFactory.GetLogger().LogError("BrowserDialog", "Initialize webview and hostobject failed", this, exception);
                    throw;
                }
            }
            else
            {
                webBrowser.DocumentCompleted += documentLoadComplete;
                // In legacy mode the injector is exposed to the page as window.external.
                webBrowser.ObjectForScripting = injector;
                webBrowser.Navigate(initialUrl);
            }
        }


        /// <summary>
        /// Runs only once, because it unsubscribes itself, so TopMost is restored at the first
        /// navigation and not on later ones.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            TopMost = selectedTopMost;
            URL = webView2.Source.AbsoluteUri;
            webView2.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
        }

        /// <summary>
        /// Fires for every completed document, so TopMost and URL are reapplied and scaling is
        /// retried each time.
        /// </summary>
        private void documentLoadComplete(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            TopMost = selectedTopMost;
            URL = webBrowser.Url.AbsoluteUri;

            try
            {
                // The substring test is case-sensitive, and any URL containing it is left
                // unscaled.
                if (setScale && !URL.Contains("contractexpress"))
                {
                    DpiScaleWebBrowserControl(CalculateScale());
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("BrowserDialog", "documentLoadComplete", this, ex);
            }
        }


        private void BrowserDialog_FormClosingEvent(object sender, FormClosingEventArgs e)
        {
            try
            {
                // For WebBrowser the script function is called through dynamic dispatch. For
                // WebView2 it is invoked as a dispatch method with the stored argument string.
                if (closeEventFunction != null)
                {
                    if (webBrowser != null)
                    {
                        //Script close event on the form
                        closeEventFunction(closeEventFunctionArgs);
                    }
                    else
                    {
                        //Script close event on the form
                        InvokeMemberHelper.InvokeDispMethod(closeEventFunction, null, closeEventFunctionArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and e.Cancel is never set, so the form still closes.
                logger.LogError("BrowserDialog_FormClosingEvent", ex);
            }
        }

        private void InjectorOnCloseModalForm()
        {
            Close();
        }
        #endregion Modal Dialog handling

        #region IBrowserDialog Implementation
        /// <summary>
        /// Declared dynamic so the WebBrowser path can call the script function object directly.
        /// </summary>
        public dynamic closeEventFunction { get; set; }
        public string closeEventFunctionArgs { get; set; }
        public string openEventFunctionArgs;
        public string URL;
        public int SavedScale { get { return savedScale; } }
        public void setCloseEventFunction(object func)
        {
            closeEventFunction = func;
        }

        public void setCloseEventFunctionArgs(string args)
        {
            closeEventFunctionArgs = args;
        }

        public void setOpenEventFunctionArgs(string args)
        {
            openEventFunctionArgs = args;
        }
        #endregion
        /// <summary>
        /// Hands the scale and webBrowser to the DPI service, and any failure is logged and
        /// swallowed.
        /// </summary>
        protected override void DpiScaleWebBrowserControl(int scale)
        {
            try
            {
                IDpiService dpiService = JalsalixLocator.Get<IDpiService>();
                dpiService.DpiScaleWebBrowserControl(scale, webBrowser);
            }
            catch (Exception e)
            {
                LoggerFactory.GetLogger().LogError("BrowserDialog", "DpiScaleWebBrowserControl", this, e);
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is released only on an explicit dispose, and only if it was set.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent(bool webView = false)
        {
            if (webView)
            {
                this.webView2 = new Microsoft.Web.WebView2.WinForms.WebView2();
                ((System.ComponentModel.ISupportInitialize)(webView2)).BeginInit();
            }
            else
            {
                this.webBrowser = new System.Windows.Forms.WebBrowser();
            }
            this.SuspendLayout();
            if (webView)
            {
                // 
                // webView
                // 
                this.webView2.CreationProperties = null;
                this.webView2.DefaultBackgroundColor = System.Drawing.Color.White;
                this.webView2.Dock = System.Windows.Forms.DockStyle.Fill;
                this.webView2.Location = new System.Drawing.Point(0, 0);
                this.webView2.Name = "webView";
                this.webView2.Size = new System.Drawing.Size(984, 562);
                this.webView2.TabIndex = 0;
                this.webView2.ZoomFactor = 1D;
            }
            else
            {
                // 
                // webBrowser
                // 
                this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
                this.webBrowser.Location = new System.Drawing.Point(0, 0);
                this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
                this.webBrowser.Name = "webBrowser";
                this.webBrowser.Size = new System.Drawing.Size(984, 562);
                this.webBrowser.TabIndex = 0;
            }
            // 
            // BrowserDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 562);
            if (webView)
            {
                this.Controls.Add(this.webView2);
            }
            else
            {
                this.Controls.Add(this.webBrowser);
            }
            this.Name = "BrowserDialog";
            this.ShowIcon = false;
            this.Text = "Window Title";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BrowserDialog_FormClosingEvent);
            if (webView)
            {
                ((System.ComponentModel.ISupportInitialize)(this.webView2)).EndInit();
            }
            this.Load += new System.EventHandler(this.BrowserDialog_Load);
            this.ResumeLayout(false);

        }
        #region LogCoreWebView2ProcessFailed

        private void LogCoreWebView2ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // Logs which browser process failed and the kind of failure, without trying to
            // recover.
            logger.LogError("BrowserDialog.LogCoreWebView2ProcessFailed", e.ProcessDescription, e.ProcessFailedKind, null);
        }

        #endregion
    }
}
