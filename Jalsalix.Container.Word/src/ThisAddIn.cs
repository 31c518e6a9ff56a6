using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Jalsalix.Container.Inj.Triad.XDomain;
using Jalsalix.ParalegalProcessor;
using Jalsalix.Utility;
using Jalsalix.VersionSwitcher.ConfigOperations;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;
using Document = Microsoft.Office.Interop.Word.Document;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Jalsalix.Container.Word
{
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// Ribbon id (and features key) of the login; the products take "btn" and their product code.
        /// </summary>
        public const string LoginRibbonId = "btnLogin";

        private readonly ILogger logger = LoggerFactory.GetLogger(typeof(ThisAddIn));
        private ITriadConfig triadConfig;
        private RibbonV2 jalsalixRibbonV2;
        private Dispatcher dispatcher;
        /// <summary>
        /// What to open when the next document opens (SetOpenEvent); null when nothing is set.
        /// </summary>
        private Action<Window> openEvent;

        /// <summary>
        /// Per word processor window handle: (background analysis running, side bar open).
        /// </summary>
        public ConcurrentDictionary<int, Tuple<bool, bool>> BackgroundAnalysisState { get; } = new ConcurrentDictionary<int, Tuple<bool, bool>>();

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        /// <summary>
        /// The ribbon the host asks for once the add-in has started.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return jalsalixRibbonV2;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            dispatcher = Dispatcher.CurrentDispatcher;

            // Every part registers its services into the one container.
            var container = new SimpleInjector.Container();
            Jalsalix.Utility.Bootstrapper.RegisterServices(container);
            Jalsalix.Container.Inj.Triad.Bootstrapper.RegisterServices(container, () => Application);
            Jalsalix.Container.Inj.Bootstrapper.RegisterServices(container);
            Jalsalix.Container.Bootstrapper.RegisterServices(container);
            Bootstrapper.BootstrapAssembly(container);
            // What the parts resolve for the active window.
            container.RegisterInstance<ActiveWindow>(() => Application.ActiveWindow);
            container.RegisterInstance<CurrentWindowLocator>(() => GetJalsalixControl(GetTaskPane(Application.ActiveWindow))?.WindowLocator);
            container.RegisterInstance<WebView2ByWindow>(() => GetJalsalixControl(GetTaskPane(Application.ActiveWindow))?.GetWebView2());
            JalsalixLocator.RegisterContainer(container);

            triadConfig = container.GetInstance<ITriadConfig>();
            jalsalixRibbonV2 = container.GetInstance<RibbonV2>();
            LoadFeatures(container.GetInstance<IFeaturesStorage>(), container.GetInstance<IProductsCacher>());

            Application.DocumentOpen += Application_DocumentOpen;
            Application.WindowActivate += Application_WindowActivate;
            Application.DocumentBeforeClose += Application_DocumentBeforeClose;
            logger.LogInfo(nameof(ThisAddIn_Startup), "Add-in started.");
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Application.DocumentOpen -= Application_DocumentOpen;
            Application.WindowActivate -= Application_WindowActivate;
            Application.DocumentBeforeClose -= Application_DocumentBeforeClose;
            logger.LogInfo(nameof(ThisAddIn_Shutdown), "Add-in shut down.");
        }

        /// <summary>
        /// Fills the features with the login and the products the site lists; when the site can't
        /// be reached, with the products cached the last time.
        /// </summary>
        private void LoadFeatures(IFeaturesStorage featuresStorage, IProductsCacher productsCacher)
        {
            IList<Feature> products;
            var productsMap = new ProductsMap();
            try
            {
                // A feature's id is its product's id (the installed products map gives it by code).
                products = JalsalixLocator.Get<IManifestLoader>().GetTriadProducts()
                    .Select(p => new Feature { Id = productsMap.GetProductIdFromCode(new XConfigOperationsWrapper(), p.Code, out string id) ? id : p.Code, ProductCode = p.Code, Label = p.Name, SiteUri = new Uri(p.ManifestUrl), SortOrder = p.Order, Visible = true })
                    .ToList();
                productsCacher.CacheProducts(products);
            }
            catch (Exception ex)
            {
                logger.LogWarn(nameof(LoadFeatures), "The product list could not be loaded, the cached list is used.", null, ex);
                products = productsCacher.GetProductsFromCache().ToList();
            }

            featuresStorage.Features[LoginRibbonId] = new Feature { Id = "Login", RibbonId = LoginRibbonId, Label = "Login", SiteUri = new Uri(new Uri(triadConfig.GetCurrentUrl()), "login"), Visible = true };
            foreach (var product in products)
            {
                // The ribbon id is not cached, so it is set here for both sources.
                product.RibbonId = "btn" + product.ProductCode;
                featuresStorage.Features[product.RibbonId] = product;
            }
            jalsalixRibbonV2.Invalidate();
        }

        private void Application_DocumentOpen(Document doc)
        {
            var open = openEvent;
            openEvent = null;
            open?.Invoke(doc.ActiveWindow);
        }

        private void Application_WindowActivate(Document doc, Window wn)
        {
            var taskPane = GetTaskPane(wn);
            if (taskPane != null && !taskPane.Visible)
            {
                ResumeBackgroundAnalysis(taskPane);
            }
        }

        private void Application_DocumentBeforeClose(Document doc, ref bool cancel)
        {
            foreach (var taskPane in CustomTaskPanes.Where(x => x.Title == JalsalixMicrosoftAddin.AddinTitle && x.Window != null && ((Window)x.Window).Document == doc).ToList())
            {
                BackgroundAnalysisState.TryRemove(((Window)taskPane.Window).Hwnd, out _);
                CustomTaskPanes.Remove(taskPane);
            }
        }

        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
            var taskPane = (CustomTaskPane)sender;
            if (taskPane.Visible)
            {
                PauseBackgroundAnalysis(taskPane);
            }
            else
            {
                ContinueBackgroundAnalysis(taskPane);
            }
        }

        /// <summary>
        /// The add-in's pane of the window (the first, when it has several).
        /// </summary>
        private CustomTaskPane GetTaskPane(Window window)
        {
            return window == null ? null : CustomTaskPanes.FirstOrDefault(x => x.IsAlive() && x.Title == JalsalixMicrosoftAddin.AddinTitle && x.Window == window);
        }

        /// <summary>
        /// The pane whose control has the name; null names the active window's pane.
        /// </summary>
        private CustomTaskPane GetTaskPane(string identifier)
        {
            return identifier == null ? GetTaskPane(Application.ActiveWindow) : CustomTaskPanes.FirstOrDefault(x => x.IsAlive() && x.Control.Name == identifier);
        }

        private static JalsalixMicrosoftAddin GetJalsalixControl(CustomTaskPane taskPane)
        {
            return taskPane?.Control as JalsalixMicrosoftAddin;
        }

        /// <summary>
        /// Adds a pane to the window with a JalsalixMicrosoftAddin named <paramref name="name"/>,
        /// titled JalsalixMicrosoftAddin.AddinTitle; it stays hidden until shown.
        /// </summary>
        public void AddJalsalixTaskPane(Window window, MsoCTPDockPosition dockPosition, string name)
        {
            var control = new JalsalixMicrosoftAddin { Name = name, WordMainWindow = window.Hwnd };
            CustomTaskPane taskPane = CustomTaskPanes.Add(control, JalsalixMicrosoftAddin.AddinTitle, window);
            taskPane.DockPosition = dockPosition;
            taskPane.Width = triadConfig.Width;
            taskPane.VisibleChanged += TaskPane_VisibleChanged;
        }

        /// <summary>
        /// Opens the feature in the active window's pane (made if the window has none); the login
        /// opens in the modal over that window, and the task ends when the modal closes.
        /// </summary>
        public async Task ShowJalsalixAddin(Uri uri, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, Action signOnCompleteCallback, bool showContainer, bool isLogin)
        {
            Window window = Application.ActiveWindow;
            if (isLogin)
            {
                // The modal's injector works with the window's locator, which its pane holds.
                if (window != null && GetTaskPane(window) == null)
                {
                    AddJalsalixTaskPane(window, MsoCTPDockPosition.msoCTPDockPositionLeft, Guid.NewGuid().ToString());
                }
                var modal = new JalsalixModal(Application, window, uri, feature);
                var closed = new TaskCompletionSource<bool>();
                modal.FormClosed += (sender, e) => closed.TrySetResult(true);
                modal.Show();
                await closed.Task;
            }
            else if (window != null)
            {
                ShowInWindow(window, uri, feature, dockable, docOpenEventSetter, showContainer);
            }
            else
            {
                logger.LogError(nameof(ShowJalsalixAddin), "No active window.");
                return;
            }

            signOnCompleteCallback?.Invoke();
        }

        /// <summary>
        /// Opens the feature in the window's pane, made if the window has none.
        /// </summary>
        private void ShowInWindow(Window window, Uri uri, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, bool showContainer)
        {
            var taskPane = GetTaskPane(window);
            if (taskPane == null)
            {
                string name = Guid.NewGuid().ToString();
                AddJalsalixTaskPane(window, MsoCTPDockPosition.msoCTPDockPositionLeft, name);
                OpenFeature(GetTaskPane(name), uri, feature, dockable, docOpenEventSetter, showContainer, true);
            }
            else
            {
                OpenFeature(taskPane, uri, feature, dockable, docOpenEventSetter, showContainer, false);
            }
        }

        /// <summary>
        /// Loads the feature into the pane and tells the pane's ribbon worker; a pane made for it is
        /// removed again when the feature can't be loaded (its URL fails validation).
        /// </summary>
        private void OpenFeature(CustomTaskPane taskPane, Uri uri, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, bool showContainer, bool isNewPane)
        {
            var control = GetJalsalixControl(taskPane);
            if (control.SetApplication(Application, taskPane.Window, uri, feature, dockable, docOpenEventSetter, control.Handle, true, control.Name))
            {
                control.WindowLocator.Get<WindowRibbonWorker>().ProductClicked(feature);
                if (showContainer)
                {
                    taskPane.Visible = true;
                }
            }
            else if (isNewPane)
            {
                CustomTaskPanes.Remove(taskPane);
            }
        }

        /// <summary>
        /// Opens the feature in a new pane of the active window, docked at the position given.
        /// </summary>
        public void SpawnNewJalsalixAddinInstance(Uri uri, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, bool showContainer, MsoCTPDockPosition dockPosition)
        {
            Window window = Application.ActiveWindow;
            if (window == null)
            {
                logger.LogError(nameof(SpawnNewJalsalixAddinInstance), "No active window.");
                return;
            }
            string name = Guid.NewGuid().ToString();
            AddJalsalixTaskPane(window, dockPosition, name);
            OpenFeature(GetTaskPane(name), uri, feature, dockable, docOpenEventSetter, showContainer, true);
        }

        public void ShowTaskPanes(bool show)
        {
            foreach (var taskPane in CustomTaskPanes.Where(x => x.IsAlive() && x.Title == JalsalixMicrosoftAddin.AddinTitle))
            {
                taskPane.Visible = show;
            }
        }

        public void DockCustomTaskPane(string identifier)
        {
            var taskPane = GetTaskPane(identifier);
            if (taskPane != null)
            {
                taskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;
            }
        }

        public void UndockCustomTaskPane(string identifier)
        {
            var taskPane = GetTaskPane(identifier);
            if (taskPane != null)
            {
                taskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionFloating;
            }
        }

        /// <summary>
        /// Shows the active window's pane and gives it the focus.
        /// </summary>
        public void SetFocus()
        {
            var taskPane = GetTaskPane(Application.ActiveWindow);
            if (taskPane != null)
            {
                taskPane.Visible = true;
                taskPane.Control.Focus();
            }
        }

        public void ToggleActiveSideBar(bool show)
        {
            ToggleSideBar(Application.ActiveWindow, show);
        }

        /// <summary>
        /// Shows or hides the window's pane (its side bar).
        /// </summary>
        public void ToggleSideBar(Window window, bool show)
        {
            var taskPane = GetTaskPane(window);
            if (taskPane != null)
            {
                taskPane.Visible = show;
            }
        }

        public bool GetSideBarVisibility(object taskPane)
        {
            return taskPane is CustomTaskPane customTaskPane && customTaskPane.IsAlive() && customTaskPane.Visible;
        }

        /// <summary>
        /// Sets what opens when the next document opens: the feature in that document's window,
        /// after closing the pane of the window active now (closeOldContainer) and with the add-in's
        /// tab brought to the front (activateDaTab).
        /// </summary>
        public void SetOpenEvent(Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, bool closeOldContainer, bool activateDaTab)
        {
            Window oldWindow = Application.ActiveWindow;
            openEvent = window =>
            {
                var oldTaskPane = GetTaskPane(oldWindow);
                if (closeOldContainer && oldTaskPane != null)
                {
                    CustomTaskPanes.Remove(oldTaskPane);
                }
                ShowInWindow(window, feature.SiteUri, feature, dockable, docOpenEventSetter, true);
                if (activateDaTab)
                {
                    jalsalixRibbonV2.ActivateTab();
                }
            };
        }

        public void RemoveOpenEvent()
        {
            openEvent = null;
        }

        /// <summary>
        /// Ends the product session of the pane: its ribbon worker no longer has a current product.
        /// </summary>
        private Task TerminateInteractiveProductSession(CustomTaskPane taskPane)
        {
            var control = GetJalsalixControl(taskPane);
            return Task.Run(() => control.WindowLocator.Get<WindowRibbonWorker>().ResetCurrentProductId());
        }
    }
}
