/*
 * Hosts a web page inside a WinForms user control, using either a WebView2 or a WebBrowser that
 * the constructor picks once from the config's WebView2Mode. Only one of the two browser fields is
 * ever created, and most methods branch on which one is non-null. SetApplication and
 * ActivateBackgroundProduct build an injector through IInjectorFactory, dispose the one held
 * before, and expose the new one to page script: as ObjectForScripting for WebBrowser, or as a
 * host object named "Jalsalix" for WebView2. SetNavigation works out a sign-on URL on a worker
 * thread, then queues NavigateToUri onto the dispatcher captured in the constructor, and it drops
 * the navigation whenever the task pane's side bar is visible. Completion handlers refocus the
 * browser, follow a routing URL from CommonUtil and once restore the script limit that
 * SetApplication set, while key and bounds overrides drive zoom and sizing through SideBar and
 * DpiService.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using SimpleInjector;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Windows.Threading;
using Jalsalix.Container;
using Jalsalix.Container.Inj;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Jalsalix.Utility;
using Jalsalix.Utility.Dpi;
using Jalsalix.Utility.SideBar;
using Minerex.Utility;
using Microsoft.Web.WebView2.WinForms;

namespace Jalsalix.Container
{
    public class JalsalixMicrosoftAddin : UserControl
    {

        #region Fields & Properties

        private Jalsalix.Utility.ILogger logger = LoggerFactory.GetLogger(typeof(JalsalixMicrosoftAddin));
        /// <summary>
        /// Last URI that SetApplication accepted. A non-null value is one condition for treating a
        /// repeated call to the same address as a refresh instead of a new navigation.
        /// </summary>
        private Uri OriginalUrl;
        private Feature currentFeature;
        /// <summary>
        /// Standard Win32 message numbers. A parent window gets WM_PARENTNOTIFY when a child
        /// window, here the browser, is pressed with a mouse button, and wParam then carries the
        /// button message (0x201 for the left button, 0x204 for the right).
        /// </summary>
        private const Int32 WM_PARENTNOTIFY = 0x210;
        private const Int32 WM_LBUTTONDOWN = 0x201;
        private const Int32 WM_RBUTTONDOWN = 0x204;
        /// <summary>
        /// SetApplication resets this to false, and the first completion handler that runs
        /// afterwards sets it to true. The script limit is therefore restored once per
        /// SetApplication call, not on every page load.
        /// </summary>
        private bool hasBrowserControlLoadedInitialPage;
        /// <summary>
        /// Resolved from JalsalixLocator on first use and then cached.
        /// </summary>
        protected virtual IDpiService DpiService
        {
            get
            {
                if (dpiService == null)
                {
                    dpiService = JalsalixLocator.Get<IDpiService>();
                }

                return dpiService;
            }
        }

        /// <summary>
        /// Passes straight through to the SideBar, which the constructor always creates, so the
        /// control keeps no zoom state of its own.
        /// </summary>
        public int Zoom
        {
            get { return sideBar.Zoom; }
            set { sideBar.Zoom = value; }
        }

        IDpiService dpiService;
        SideBar sideBar;
        /// <summary>
        /// The one pending deferred-navigation handler that NavigateToUri attaches when the
        /// WebBrowser stays busy. It is held here so it can be detached before a replacement is
        /// attached, and again by Browser_DocumentCompleted once it fires.
        /// </summary>
        WebBrowserDocumentCompletedEventHandler DocumentCompletedEventHandler;
        /// <summary>
        /// Captured from the constructing thread. SetNavigation and ActivateBackgroundProduct do
        /// their work on pool threads and use this dispatcher to send browser calls back to that
        /// thread.
        /// </summary>
        private System.Windows.Threading.Dispatcher dispatcher;
        public nint WordMainWindow { get; set; }
        #endregion

        #region Event Handler

        /// <summary>
        /// Focuses the control and then every input named "Username" in turn, so the last matching
        /// input keeps the focus. A page without such an input only gets the control focus.
        /// </summary>
        private void IEWebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            ieWebBrowser.Focus();
            foreach (HtmlElement el in ieWebBrowser.Document.GetElementsByTagName("input"))
            {
                if (el.Name == "Username")
                {
                    el.Focus();
                }
            }

            // When CommonUtil returns a routing URL for the loaded address, the browser navigates
            // there. That load raises DocumentCompleted again, so this handler runs once more for
            // the routed page.
            ICommonUtil commonUtil = new CommonUtil();
            if (commonUtil.BuildRoutingNavigationUrl(ieWebBrowser.Url, out Uri uri))
            {
                ieWebBrowser.Navigate(uri);
            }

            // Only the first load after SetApplication restores the script limit. Later loads skip
            // this step until the next SetApplication resets the flag.
            if (!hasBrowserControlLoadedInitialPage)
            {
                var registryManager = new Utility.RegistryManager();
                registryManager.RestoreLongRunningScriptLimitForIE();
                hasBrowserControlLoadedInitialPage = true;
            }
        }

        /// <summary>
        /// WebView2 counterpart of the WebBrowser handler. It runs the same focus, routing and
        /// one-time restore steps, triggered by NavigationCompleted.
        /// </summary>
        private void webView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            webView2.Focus();
            webView2.ExecuteScriptAsync("document.getElementsByName('Username').focus();");
            ICommonUtil commonUtil = new CommonUtil();
            if (commonUtil.BuildRoutingNavigationUrl(webView2.Source, out Uri uri))
            {
                webView2.CoreWebView2.Navigate(uri.ToString());
            }

            if (!hasBrowserControlLoadedInitialPage)
            {
                var registryManager = new Utility.RegistryManager();
                registryManager.RestoreLongRunningScriptLimitForIE();
                hasBrowserControlLoadedInitialPage = true;
            }
        }
        #endregion
        /// <summary>
        /// A left or right mouse press inside the browser's window reaches this control as
        /// WM_PARENTNOTIFY, and the press gives the browser the keyboard focus back. The message is
        /// passed on to base in every case, so default handling is unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {

            if (m.Msg == WM_PARENTNOTIFY)
            {
                Int32 wParam = (Int32)m.WParam;
                if (wParam == WM_LBUTTONDOWN || wParam == WM_RBUTTONDOWN)
                {
                    DocumentMouseDown();
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Focus is called only when the browser is not already focused. Only one browser field is
        /// non-null, so only one branch can act.
        /// </summary>
        private void DocumentMouseDown()
        {
            if (ieWebBrowser != null && !ieWebBrowser.Focused)
            {
                ieWebBrowser.Focus();
            }
            if (webView2 != null && !webView2.Focused)
            {
                webView2.Focus();
            }
        }

        /// <summary>
        /// Created in Bootstrap and passed to every injector the factory creates, so all of them
        /// share the verified container.
        /// </summary>
        public WindowLocator WindowLocator { get; private set; }

        /// <summary>
        /// The order matters. Bootstrap verifies the container before any control exists,
        /// InitializeComponent then creates only the chosen browser, and SideBar is built last,
        /// receiving both fields, one of which is null.
        /// </summary>
        public JalsalixMicrosoftAddin()
        {
            Bootstrap();

            var webview2Mode = JalsalixLocator.Get<Utility.ITriadConfig>().WebView2Mode;

            InitializeComponent(webview2Mode);

            if (webview2Mode)
            {
                // The returned task is not awaited, so the constructor continues while the
                // WebView2 core is being created. CoreWebView2 can still be null when
                // SetApplication or NavigateToUri run, which is why both of them can fall back to
                // CoreWebView2InitializationCompleted.
                InitializeAsync();
                webView2.Visible = true;

            }
            else
            {
                ieWebBrowser.Visible = true;
                ieWebBrowser.Dock = DockStyle.Fill;
                ieWebBrowser.ScriptErrorsSuppressed = true;
            }
            sideBar = new SideBar(new SideBarContext { Owner = this, WebBrowser = ieWebBrowser,WebView2 = webView2 });
            // Taken after the browser controls are created, on the same thread, so work queued
            // here runs on the thread that owns those controls.
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            logger.LogInfo("JalsalixMicrosoftAddin\tconstructor", "Logging an Info Mesage.", this);
        }

        #region Methods Triad Exposed 
        /// <summary>
        /// The single current injector, which page script reaches. SetApplication and
        /// ActivateBackgroundProduct dispose it before replacing it.
        /// </summary>
        private IInjector injInstance;

        /// <summary>
        /// Creates and initializes the core of the WebView2 control.
        /// </summary>
        /// <seealso href="https://docs.microsoft.com/en-us/microsoft-edge/webview2/get-started/winforms">Use the WebView2 control in a Windows Forms app</seealso>
        private async Task InitializeAsync()
        {
            try
            {
                // The core is created only once. A call made after CoreWebView2 exists does
                // nothing.
                if (this.webView2 != null && this.webView2.CoreWebView2 == null)
                {
                    // The first argument of CreateAsync is null, so the environment uses the
                    // installed WebView2 runtime. The user data folder comes from the config, and
                    // the option lets sign-in use the Windows primary account.
                    var webView2Options = new CoreWebView2EnvironmentOptions(null, null, null, allowSingleSignOnUsingOSPrimaryAccount :true);
                    var webView2Environment = await CoreWebView2Environment.CreateAsync(null, JalsalixLocator.Get<Utility.ITriadConfig>().GetWebView2Folder(),options : webView2Options);
                    
                    await this.webView2.EnsureCoreWebView2Async(webView2Environment);

                    // Subscribed only after EnsureCoreWebView2Async, because CoreWebView2 is null
                    // until then.
                    webView2.CoreWebView2.ProcessFailed += LogCoreWebView2ProcessFailed;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to Initialize webview JalsalixMicrosoftAddin", ex);
                throw;
            }
        }

        /// <summary>
        /// Instances already held by JalsalixLocator are registered as singletons in a local
        /// container, so WindowLocator resolves the same objects. If Verify fails, the error is
        /// logged and the constructor throws.
        /// </summary>
        private void Bootstrap()
        {
            WindowLocator = new WindowLocator();
            // A local container whose registrations are all singletons. Instances already held by
            // JalsalixLocator are reused, and the remaining types are created by the container
            // itself.
            var container = new SimpleInjector.Container();
            container.RegisterInstance<Utility.ITriadConfig>(JalsalixLocator.Get<Utility.ITriadConfig>());
            container.RegisterInstance<Utility.IDockable>(JalsalixLocator.Get<Utility.IDockable>());
            container.RegisterInstance<Jalsalix.Container.Inj.Triad.IObjectLibrary>(JalsalixLocator.Get<Jalsalix.Container.Inj.Triad.IObjectLibrary>());
            container.RegisterInstance<Utility.IProductsCacher>(JalsalixLocator.Get<Utility.IProductsCacher>());
            container.RegisterInstance<Utility.IFeaturesStorage>(JalsalixLocator.Get<Utility.IFeaturesStorage>());
            container.RegisterInstance<Jalsalix.Utility.Dpi.IDpiFormLauncher>(JalsalixLocator.Get<Jalsalix.Utility.Dpi.IDpiFormLauncher>());
            container.RegisterSingleton<WSFLegacyFeatureController>();
            container.RegisterSingleton<WSFHostImposter>();
            container.RegisterSingleton<WindowRibbonWorker>();

            container.RegisterSingleton<IDpiService, DpiService>();
            container.RegisterSingleton<IOSVersionService, OSVersionService>();
            try
            {
                // Verify builds every registration once, so a dependency missing from the
                // controllers or services fails here at construction rather than at first use.
                container.Verify();
            }
            catch (InvalidOperationException ex)
            {
                logger.LogError("Failed to bootstrap container for JalsalixMicrosoftAddin", ex);
                throw;
            }

            // The container is handed to WindowLocator only after verification has succeeded.
            WindowLocator.RegisterContainer(container);
        }

        /// <summary>
        /// Returns null unless the control is in WebView2 mode.
        /// </summary>
        public Microsoft.Web.WebView2.WinForms.WebView2 GetWebView2()
        {
            return this.webView2;
        }

        /// <summary>
        /// Returns null when the control is in WebView2 mode.
        /// </summary>
        public WebBrowser GetIeWebBrowser()
        {
            return this.ieWebBrowser;
        }
        public static string AddinTitle
        {
            get
            {
                return Jalsalix.Container.Properties.Resources.ContainerTitle;
            }
        }
        /// <summary>
        /// WebBrowser counts as initialized once an injector has been set as ObjectForScripting.
        /// WebView2 counts as initialized as soon as its core exists, whether or not a host object
        /// has been added.
        /// </summary>
        bool IsInitialized()
        {
            if (ieWebBrowser != null)
            {
                return ieWebBrowser.ObjectForScripting != null;
            }
            else
            {
                return this.webView2 != null && this.webView2.CoreWebView2 != null;
            }
        }

        /// <summary>
        /// Acts only in WebBrowser mode; in WebView2 mode it returns false without calling
        /// anything. It expects SetApplication or ActivateBackgroundProduct to have set an injector
        /// as ObjectForScripting first.
        /// </summary>
        public bool ExecuteJavascriptCallback(string callbackMethod, string successCallback, string failureCallback, string[] args)
        {
            if (ieWebBrowser != null)
            {
                return ((IInjector)ieWebBrowser.ObjectForScripting).ExecuteJavascriptCallback(callbackMethod, successCallback, failureCallback, args);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the load is skipped and true otherwise, including when a busy
        /// WebBrowser only restarts navigation. The script limit is set and the load flag is reset
        /// before any early return, so these two steps happen even on a skipped call.
        /// </summary>
        public bool SetApplication(object application, object window, Uri applicationUri, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, nint handle, bool reinitialize = true, string injectorIdentifier = null)
        {
            var registryManager = new Jalsalix.Utility.RegistryManager();
            bool isRefreshPage = false;
            registryManager.SetLongRunningScriptLimitForIE();
            hasBrowserControlLoadedInitialPage = false;
            var config = JalsalixLocator.Get<ITriadConfig>();

            if (this.ieWebBrowser != null)
            {
                // The WebBrowser call is skipped only when reinitialize is false, an injector is
                // already set, and its Feature equals the requested one under ==.
                if (!reinitialize && this.IsInitialized() && ((IInjector)this.ieWebBrowser.ObjectForScripting).Feature == feature)
                {
                    return false;
                }
                // The URI is validated only when the config has no FirmUrl. With a FirmUrl set,
                // any applicationUri passes this check.
                if (String.IsNullOrEmpty(config.FirmUrl) && !ResourceValidator.ValidateUri(applicationUri))
                {
                    return false;
                }
                // When the browser is busy, the current load is stopped and the URI is loaded
                // again. In that case no injector is created and OriginalUrl and currentFeature
                // keep their earlier values.
                if (ieWebBrowser.IsBrowserReady())
                {
                    currentFeature = feature;
                    if (OriginalUrl != null && ieWebBrowser.Url != null
                      && ieWebBrowser.Url.Host == applicationUri.Host
                      && ieWebBrowser.Url.PathAndQuery == applicationUri.PathAndQuery
                      && ieWebBrowser.Url.Fragment.Replace("/", "") == applicationUri.Fragment.Replace("/", ""))
                    {
                        isRefreshPage = true;
                    }
                    OriginalUrl = applicationUri;
                    if (this.injInstance != null)
                    {
                        // The old injector is disposed before the new one is assigned, so only one
                        // injector is live at a time.
                        this.injInstance.Dispose();
                    }
                    var injectorFactory = JalsalixLocator.Get<IInjectorFactory>();
                    this.injInstance = injectorFactory.Create(application,
                                                 window,
                                                 feature,
                                                 dockable,
                                                 docOpenEventSetter,
                                                 handle,
                                                 WindowLocator,
                                                 injectorIdentifier);
                    // The injector is attached before Refresh or Navigate, so the loaded page can
                    // reach it from its first script.
                    this.ieWebBrowser.ObjectForScripting = this.injInstance;
                    if (isRefreshPage)
                    {
                        this.ieWebBrowser.Refresh();
                    }
                    else
                    {
                        this.ieWebBrowser.Navigate(applicationUri);
                    }
                }
                else
                {
                    ieWebBrowser.Stop();
                    ieWebBrowser.Navigate(applicationUri);
                }
            }
            else if (this.webView2 != null)
            {
                // Unlike the WebBrowser branch, the feature is not compared here: any existing
                // core with reinitialize false skips the load.
                if (!reinitialize && this.IsInitialized())
                {
                    return false;
                }
                if (String.IsNullOrEmpty(config.FirmUrl) && !ResourceValidator.ValidateUri(applicationUri))
                {
                    return false;
                }

                if (this.webView2 != null)
                {
                    currentFeature = feature;
                    if (OriginalUrl != null && webView2.Source != null
                      && webView2.Source.Host == applicationUri.Host
                      && webView2.Source.PathAndQuery == applicationUri.PathAndQuery
                      && webView2.Source.Fragment.Replace("/", "") == applicationUri.Fragment.Replace("/", ""))
                    {
                        isRefreshPage = true;
                    }
                    OriginalUrl = applicationUri;
                    if (this.injInstance != null)
                    {
                        this.injInstance.Dispose();
                    }
                    var injectorFactory = JalsalixLocator.Get<IInjectorFactory>();
                    this.injInstance = injectorFactory.CreateWebView(application,
                                                 window,
                                                 feature,
                                                 dockable,
                                                 docOpenEventSetter,
                                                 handle,
                                                 WindowLocator,
                                                 injectorIdentifier);
                    // When the core is not ready yet, navigation waits for initialization. The
                    // lambda reads this.injInstance when the event fires, so it uses whichever
                    // injector is current at that point.
                    if (this.webView2.CoreWebView2 == null)
                    {
                        this.webView2.CoreWebView2InitializationCompleted += (object sender, CoreWebView2InitializationCompletedEventArgs e) =>
                        {
                            this.NavigateInWebView2(applicationUri, this.injInstance, isRefreshPage);
                        };
                    }
                    else
                    {
                        this.NavigateInWebView2(applicationUri, this.injInstance, isRefreshPage);
                    }
                }
            }

            return true;
        }

        private void NavigateInWebView2(Uri uri, IInjector injInstance, bool isRefreshPage = false)
        {
            // The host object is added before navigating, so scripts on the loaded page can reach
            // it under the name "Jalsalix". Each later navigation of the main frame keeps it only
            // for a page of the same origin, as frames get it.
            this.webView2.CoreWebView2.AddHostObjectToScript("Jalsalix", injInstance);
            
            var frameOrigins = new List<string> { uri.GetLeftPart(UriPartial.Authority) };
            this.webView2.CoreWebView2.NavigationStarting += delegate (object navigationSender, CoreWebView2NavigationStartingEventArgs navigationEvents)
            {
                this.webView2.CoreWebView2.RemoveHostObjectFromScript("Jalsalix");
                // A target that is relative or cannot be parsed fails TryCreate, so the host
                // object stays removed for that navigation.
                if (Uri.TryCreate(navigationEvents.Uri, UriKind.Absolute, out Uri target) && frameOrigins.Contains(target.GetLeftPart(UriPartial.Authority)))
                {
                    this.webView2.CoreWebView2.AddHostObjectToScript("Jalsalix", this.injInstance);
                }
            };
            this.webView2.CoreWebView2.FrameCreated += delegate (object frameSender, CoreWebView2FrameCreatedEventArgs frameEvents)
            {
              // WebView2 exposes the object to a frame only when the frame's origin is in
              // frameOrigins, which here holds just the origin of the requested URI.
              frameEvents.Frame.AddHostObjectToScript("Jalsalix", injInstance, frameOrigins);
            };
            
            // Refresh reloads the current page, which now finds the host object already
            // registered.
            if (isRefreshPage)
            {
                this.webView2.Refresh();
            }
            else
            {
                this.webView2.CoreWebView2.Navigate(uri.ToString());
            }
            
        }

        /// <summary>
        /// Returns false when the side bar is visible at either of its checks, and otherwise the
        /// result of NavigateToUri. Visibility is checked on the worker, again in the continuation
        /// and once more in NavigateToUri, because the side bar can open while the sign-on token is
        /// being fetched.
        /// </summary>
        public async Task<bool> SetNavigation(BackgroundFeature backgroundFeature, object taskPane)
        {
            string signOnUri;

            try
            {
                // Both lambdas capture this variable, so the continuation reads the URL the worker
                // assigned. It stays empty when the worker found the side bar visible.
                signOnUri = String.Empty;

                return await Task.Run(
                        () =>
                        {
                            // On the worker: user data JSON is read for the configured product
                            // code and deserialized, a sign-on token is requested with it, and the
                            // sign-on URL is built from that token.
                            var sideBarVisible = JalsalixLocator.Get<IDockable>().GetSideBarVisibility(taskPane);
                            if (!sideBarVisible)
                            {
                                var config = JalsalixLocator.Get<ITriadConfig>();
                                UserData userData = null;
                                var productAuthManager = JalsalixLocator.Get<ProductAuthManager>();
                                userData = JsonConvert.DeserializeObject<UserData>(productAuthManager.RetrieveUserData(config.ConfigureProductCode));
                                
                                if (config.WebView2Mode) // Adding additional query parameter for WebView2 Mode
                                {
                                    var uriBuilder = new UriBuilder(backgroundFeature.SiteUri);
                                    if (!string.IsNullOrEmpty(uriBuilder.Query) && uriBuilder.Query.Length > 1)
                                    {
                                        var query = HttpUtility.ParseQueryString(uriBuilder.Query);
                                        query.Set("hostBrowser", "webView2");
                                        uriBuilder.Query = query.ToString();
                                    }
                                    else
                                    {
                                        uriBuilder.Query += "hostBrowser" + "=" + "webView2";
                                    }
                                    // backgroundFeature is changed in place, so the caller's
                                    // object keeps the added query parameter.
                                    backgroundFeature.SiteUri = uriBuilder.Uri;
                                }

                                var client = new DraftingWebsiteClient(backgroundFeature.SiteUri.ToString());
                                var signOnToken = client.GetSignonToken(userData, backgroundFeature.SignOnTokenUri);
                                signOnUri = client.GetSignOnUrl(signOnToken, backgroundFeature.SignOnUri, backgroundFeature.SiteUri);
                            }

                            return sideBarVisible;
                        })
                                .ContinueWith(
                                        (sideBarVisible) =>
                                        {

                                            // The continuation runs even if the worker threw.
                                            // Reading Result then rethrows that error wrapped in
                                            // an AggregateException, which reaches the catch
                                            // below.
                                            if (sideBarVisible.Result)
                                            {
                                                logger.LogInfo("SetNavigation", "Navigation to background state is cancelled as side bar is opened.", null);
                                                return false;
                                            }

                                            if (JalsalixLocator.Get<IDockable>().GetSideBarVisibility(taskPane) == false)
                                            {
                                                TaskCompletionSource<bool> navigationTCS = new TaskCompletionSource<bool>();

                                                // Browser controls must be used from the thread that
                                                // created them, so NavigateToUri is queued to the
                                                // dispatcher captured in the constructor.
                                                dispatcher.BeginInvoke(new Func<Task<TaskCompletionSource<bool>>>(async () =>
                                                {
                                                    try
                                                    {
                                                        navigationTCS.SetResult(await NavigateToUri(signOnUri, taskPane));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed navigation ends the wait too,
                                                        // and Result rethrows it.
                                                        navigationTCS.SetException(ex);
                                                    }

                                                    return navigationTCS;
                                                }));

                                                // Result blocks this continuation until the
                                                // dispatcher work completes the source, so the task
                                                // SetNavigation returns finishes only after
                                                // NavigateToUri does.
                                                return navigationTCS.Task.Result;
                                            }

                                            logger.LogInfo("SetNavigation", "Navigation to background state is cancelled as side bar is opened.", null);
                                            return false;
                                        });
            }
            catch (Exception ex)
            {
                // Any failure, including one from the continuation, marks the background session
                // inactive before the exception is rethrown.
                logger.LogError("Failed to navigate JalsalixMicrosoftAddin", ex);
                JalsalixLocator.Get<BackgroundProduct>().IsSessionActive = false;
                throw;
            }
        }

        /// <summary>
        /// Returns false only when the side bar is visible at the start or after the retry delay.
        /// It returns true in every other case, including when the navigation is handed to a later
        /// DocumentCompleted or to WebView2 initialization without being awaited.
        /// </summary>
        private async Task<bool> NavigateToUri(string url, object taskPane)
        {
            bool isNavigated = true;

            // Declared null first so each lambda can refer to its own variable and detach itself
            // after firing once.
            WebBrowserDocumentCompletedEventHandler navigationCompleted = null;
            EventHandler<CoreWebView2NavigationCompletedEventArgs> navigationWebView2Completed = null;
            // A new completion source is created right before each subscription, so the handler
            // completes the source that belongs to the current attempt.
            TaskCompletionSource<bool> tcsNavigation = null;
            navigationCompleted = new WebBrowserDocumentCompletedEventHandler((object s, WebBrowserDocumentCompletedEventArgs e) =>
                                  {
                                      tcsNavigation.SetResult(true);

                                      ieWebBrowser.DocumentCompleted -= navigationCompleted;
                                      logger.LogInfo("NavigateToUri", "Succesfully navigated to state.", null);
                                  });

            navigationWebView2Completed = new EventHandler<CoreWebView2NavigationCompletedEventArgs>((object s, CoreWebView2NavigationCompletedEventArgs e) =>
                                  {
                                      tcsNavigation.SetResult(true);

                                      this.webView2.NavigationCompleted -= navigationWebView2Completed;
                                      logger.LogInfo("NavigateToUri", "Succesfully navigated to state.", null);
                                  });
            // WebBrowser path: when the browser is ready, it navigates and waits for
            // DocumentCompleted. When busy, it waits 4000 ms (4 s), checks the side bar again and
            // retries, then calls Stop and tries once more, and finally defers the navigation to
            // the next DocumentCompleted.
            if (JalsalixLocator.Get<IDockable>().GetSideBarVisibility(taskPane) == false)
            {
                if (this.ieWebBrowser != null)
                {
                    if (this.ieWebBrowser.IsBrowserReady())
                    {
                        tcsNavigation = new TaskCompletionSource<bool>();
                        ieWebBrowser.DocumentCompleted += navigationCompleted;
                        ieWebBrowser.Navigate(url);
                        await tcsNavigation.Task;
                    }
                    else
                    {
                        logger.LogInfo("NavigateToUri", "Unable to navigate to state as the resource is in use, retrying again.", null);

                        await Task.Delay(4000);
                        if (JalsalixLocator.Get<IDockable>().GetSideBarVisibility(taskPane) == false)
                        {
                            if (ieWebBrowser.IsBrowserReady())
                            {
                                tcsNavigation = new TaskCompletionSource<bool>();
                                ieWebBrowser.DocumentCompleted += navigationCompleted;
                                ieWebBrowser.Navigate(url);
                                await tcsNavigation.Task;
                            }
                            else
                            {
                                // Stop aborts the current load, so the readiness check just after
                                // it can succeed without waiting for another DocumentCompleted.
                                ieWebBrowser.Stop();

                                if (ieWebBrowser.IsBrowserReady())
                                {
                                    tcsNavigation = new TaskCompletionSource<bool>();
                                    ieWebBrowser.DocumentCompleted += navigationCompleted;
                                    ieWebBrowser.Navigate(url);
                                    await tcsNavigation.Task;
                                }
                                else
                                {
                                    // Only one deferred handler is kept at a time: an earlier one
                                    // is detached before the new one is attached.
                                    if (DocumentCompletedEventHandler != null)
                                    {
                                        ieWebBrowser.DocumentCompleted -= DocumentCompletedEventHandler;
                                        DocumentCompletedEventHandler = null;
                                    }

                                    // The deferred handler does not wait for the page, so
                                    // NavigateToUri returns true before the target is actually
                                    // loaded.
                                    DocumentCompletedEventHandler = new WebBrowserDocumentCompletedEventHandler((object sender, WebBrowserDocumentCompletedEventArgs e) =>
                                    {
                                        Browser_DocumentCompleted(sender, e, url, taskPane);
                                    });

                                    ieWebBrowser.DocumentCompleted += DocumentCompletedEventHandler;
                                }
                            }
                        }
                        else
                        {
                            isNavigated = false;
                            logger.LogInfo("NavigateToUri", "Navigation to background state is cancelled as side bar is opened.", null);
                        }
                    }
                }
                else if (this.webView2 != null)
                {
                    // When the core exists, this waits for NavigationCompleted. Otherwise the
                    // navigation is attached to core initialization and this method returns
                    // without waiting.
                    if (this.webView2.CoreWebView2 != null)
                    {
                        tcsNavigation = new TaskCompletionSource<bool>();
                        this.webView2.NavigationCompleted += navigationWebView2Completed;
                        this.webView2.CoreWebView2.Navigate(url);
                        await tcsNavigation.Task;
                    }
                    else
                    {
                        this.webView2.CoreWebView2InitializationCompleted += new EventHandler<CoreWebView2InitializationCompletedEventArgs>(async (object sender, CoreWebView2InitializationCompletedEventArgs e) =>
                        {
                            tcsNavigation = new TaskCompletionSource<bool>();
                            this.webView2.NavigationCompleted += navigationWebView2Completed;
                            this.webView2.CoreWebView2.Navigate(url);
                            await tcsNavigation.Task;
                        });
                    }

                    // Written after both branches, including the deferred one.
                    logger.LogInfo("NavigateToUri", "Succesfully navigated to state.", null);
                }
            }
            else
            {
                isNavigated = false;
                logger.LogInfo("NavigateToUri", "Navigation to background state is cancelled as side bar is opened.", null);
            }

            return isNavigated;
        }

        /// <summary>
        /// One-shot handler. It detaches itself and clears the field first, then navigates only
        /// when the side bar is still hidden and the browser is ready; if the browser is not ready,
        /// nothing more happens. Errors are logged and not rethrown, because this runs as an event
        /// handler.
        /// </summary>
        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e, string url, object taskPane)
        {
            try
            {
                var sideBarVisible = JalsalixLocator.Get<IDockable>().GetSideBarVisibility(taskPane);
                ieWebBrowser.DocumentCompleted -= DocumentCompletedEventHandler;
                DocumentCompletedEventHandler = null;

                if (!sideBarVisible)
                {
                    if (ieWebBrowser.IsBrowserReady())
                    {
                        ieWebBrowser.Navigate(url);
                        logger.LogInfo("Browser_DocumentCompleted", "Succesfully navigated to state.", null);
                    }
                }
                else
                {
                    logger.LogInfo("Browser_DocumentCompleted", "Navigation to background state is cancelled as side bar is opened.", null);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Browser_DocumentCompleted", ex);
            }
        }

        /// <summary>
        /// Width and height come from the parent window's rectangle, and only for the dimensions
        /// named in specified; x and y pass through unchanged. Example: a parent rect of Left 100,
        /// Right 600, Top 50, Bottom 850 with BoundsSpecified.All gives width 500 and height 800.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // sideBar is still null while InitializeComponent sets Size during construction,
            // because setting Size calls this override.
            if (sideBar != null)
            {
                sideBar.AdjustWebBrowserControl(false);
            }

            IntPtr parentHandle;
            RECT rBounds;
            try
            {
                // Reading Handle creates the window handle if it does not exist yet.
                parentHandle = DpiService.GetParent(this.Handle);
            }
            catch (EntryPointNotFoundException)
            {
                // No user32 (Mono): the control keeps the bounds WinForms gives it.
                parentHandle = IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                parentHandle = IntPtr.Zero;
            }

            // When there is no parent handle or GetWindowRect fails, the bounds WinForms supplied
            // are kept.
            if (parentHandle != IntPtr.Zero && DpiService.GetWindowRect(parentHandle, out rBounds))
            {
                if ((specified & BoundsSpecified.Width) != 0)
                    width = rBounds.Right - rBounds.Left;
                if ((specified & BoundsSpecified.Height) != 0)
                    height = rBounds.Bottom - rBounds.Top;
            }
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl plus minus is matched twice. Keys.Subtract is the numeric-pad key and
            // Keys.OemMinus the minus key on the main keyboard.
            if (keyData == (Keys.Subtract | Keys.Control) ||
                keyData == (Keys.OemMinus | Keys.Control)) //Ctrl + - 
            {
                sideBar.SetBrowserScale(ZoomDirection.Down, 0.25f);
                return true;
            }
            // Same idea as the minus test: Keys.Oemplus is the main-keyboard plus key, alongside
            // numeric-pad Keys.Add. Each press changes the scale by 0.25.
            if (keyData == (Keys.Add | Keys.Control) ||
                keyData == (Keys.Oemplus | Keys.Control)) //Ctrl + + 
            {
                sideBar.SetBrowserScale(ZoomDirection.Up, 0.25f);
                return true;
            }
            // Only the numeric-pad * key is matched. The step passed is 0 because the Default
            // direction resets the zoom.
            if (keyData == (Keys.Multiply | Keys.Control)) //Ctrl + *
            {
                sideBar.SetBrowserScale(ZoomDirection.Default, 0f);
                return true;
            }
            // Every other key falls back to base handling.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Stores the window for SwitchWindow, then works on a pool thread. It disposes the current
        /// injector, loads the product manifest when the object library has not loaded this feature
        /// id, and creates an injector for a Feature that carries only the Id. Callers must pass
        /// handle, because both branches read handle.Value. Unlike SetApplication, nothing is
        /// navigated here.
        /// </summary>
        public async Task ActivateBackgroundProduct(object application, object window,
                                            BackgroundFeature backgroundFeature, nint? handle = null, string taskPaneIdentifier = null)
        {
            backgroundWindow = window;
            await Task.Run(() =>
            {
                try
                {
                    if (this.injInstance != null)
                    {
                        this.injInstance.Dispose();
                    }
                    if (!JalsalixLocator.Get<IObjectLibrary>().CheckProductLoaded(backgroundFeature.Id))
                    {
                        JalsalixLocator.Get<BackgroundProduct>().LoadProductManifest();
                    }
                    var injectorFactory = JalsalixLocator.Get<IInjectorFactory>();
                    var feature = new Feature { Id = backgroundFeature.Id };
                    if (this.ieWebBrowser != null)
                    {
                        
                            this.injInstance = injectorFactory.Create(application,
                                                                        window,
                                                                        feature,
                                                                        JalsalixLocator.Get<IDockable>(),
                                                                        JalsalixLocator.Get<IDocOpenEventSetter>(),
                                                                        handle.Value,
                                                                        WindowLocator,
                                                                        taskPaneIdentifier);
                            this.ieWebBrowser.ObjectForScripting = this.injInstance;
                        
                        
                    }
                    else if (this.webView2 != null)
                    {
                        this.injInstance = injectorFactory.CreateWebView(application,
                                                                        window,
                                                                        feature,
                                                                        JalsalixLocator.Get<IDockable>(),
                                                                        JalsalixLocator.Get<IDocOpenEventSetter>(),
                                                                        handle.Value,
                                                                        WindowLocator,
                                                                        taskPaneIdentifier);
                        // CoreWebView2 calls are made on the dispatcher's thread. When the core is
                        // not ready, the host object is added on initialization, and unlike
                        // NavigateInWebView2 no origin filter or frame handler is set up.
                        dispatcher.BeginInvoke(new Action(() =>
                        {
                           if (this.webView2.CoreWebView2 == null)
                            {
                                this.webView2.CoreWebView2InitializationCompleted += (object sender, CoreWebView2InitializationCompletedEventArgs e) =>
                                {
                                    this.webView2.CoreWebView2.AddHostObjectToScript("Jalsalix", this.injInstance);
                                };
                            }
                            else
                            {
                                this.webView2.CoreWebView2.AddHostObjectToScript("Jalsalix", this.injInstance);
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError("Error in method ActivateBackgroundProduct JalsalixMicrosoftAddin", ex);
                    throw;
                }
            });


        }

        /// <summary>
        /// The word processor window the background product was activated for.
        /// </summary>
        private object backgroundWindow;

        /// <summary>
        /// Tells the product page whether to show its hamburger (menu) icon: the page's function of
        /// the same name gets the flag (an indexing session or not).
        /// </summary>
        public void ToggleHamburgerIconVisibility(bool isIndexingSession)
        {
            if (this.ieWebBrowser != null)
            {
                this.ieWebBrowser.Document?.InvokeScript("ToggleHamburgerIconVisibility", new object[] { isIndexingSession });
            }
            else if (this.webView2 != null && this.webView2.CoreWebView2 != null)
            {
                this.webView2.InvokeScript("ToggleHamburgerIconVisibility", isIndexingSession);
            }
        }

        /// <summary>
        /// Once the background navigation has succeeded, switches the background window's side bar
        /// to the configured visual indication.
        /// </summary>
        public void SwitchWindow(bool isNavigated)
        {
            if (isNavigated && backgroundWindow != null)
            {
                JalsalixLocator.Get<IDockable>().ToggleSideBar((Microsoft.Office.Interop.Word.Window)backgroundWindow, JalsalixLocator.Get<ITriadConfig>().VisualIndication);
            }
        }

        private void LogCoreWebView2ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // Records the failed process's description and failure kind.
            logger.LogError("JalsalixMicrosoftAddin.LogCoreWebView2ProcessFailed", e.ProcessDescription, e.ProcessFailedKind);
        }
        #endregion Method Triad Exposed

        #region Designer created code

        /// <summary>
        /// Only the designer container is disposed here. Child controls such as the browser are
        /// disposed by base.Dispose through the Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates only the browser that was asked for. BeginInit and EndInit wrap the WebView2
        /// setup, and each browser's completion handler is wired here. Setting the control's Size
        /// here runs SetBoundsCore before sideBar exists.
        /// </summary>
        private void InitializeComponent(bool webView2 = false)
        {
            if (webView2)
            {
                this.webView2 = new Microsoft.Web.WebView2.WinForms.WebView2();
                ((System.ComponentModel.ISupportInitialize)(this.webView2)).BeginInit();
            }
            else
            {
                this.ieWebBrowser = new System.Windows.Forms.WebBrowser();
            }
            this.SuspendLayout();
            // 
            // webView
            //
            if (webView2)
            {
                this.webView2.CreationProperties = null;
                this.webView2.DefaultBackgroundColor = System.Drawing.Color.White;
                this.webView2.Dock = System.Windows.Forms.DockStyle.Fill;
                this.webView2.Location = new System.Drawing.Point(0, 0);
                this.webView2.Name = "webView";
                this.webView2.Size = new System.Drawing.Size(505, 1084);
                this.webView2.TabIndex = 1;
                this.webView2.ZoomFactor = 1D;
                this.webView2.NavigationCompleted += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.webView2_NavigationCompleted);
            }
            else
            {
                this.ieWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ieWebBrowser.Location = new System.Drawing.Point(0, 0);
                this.ieWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
                this.ieWebBrowser.Name = "ieWebBrowser";
                this.ieWebBrowser.Size = new System.Drawing.Size(500, 600);
                this.ieWebBrowser.TabIndex = 1;
                this.ieWebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.IEWebBrowser_DocumentCompleted);
            }

            // 
            // JalsalixMicrosoftAddin
            // 
            
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Gray;
            if (webView2)
            {
                this.Controls.Add(this.webView2);
            }
            else
            {
                this.Controls.Add(this.ieWebBrowser);
            }
            this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.Name = "JalsalixMicrosoftAddin";
            this.Size = new System.Drawing.Size(500, 600);
            if (webView2)
            {
                ((System.ComponentModel.ISupportInitialize)(this.webView2)).EndInit();
            }
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// After construction exactly one of these two fields is non-null, chosen by WebView2Mode.
        /// The class tells which mode it is in by checking for null.
        /// </summary>
        private System.Windows.Forms.WebBrowser ieWebBrowser;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView2;
    }
}
