/*
 * Stands in for a scripting host object exposed to COM and to page script. It builds a viewer pane
 * on demand, reports on the active Word document and resolves named services. Document and service
 * objects are fetched on each call through the IObjectLibrary from JalsalixLocator, keyed by the
 * ribbon worker's current product id, and are never cached. Injectoids added through
 * AddWrappingInjector are looked up by name when the pane is built or a window is injected, so
 * they must be added before those calls. Many members have empty bodies or return fixed values, so
 * callers get no effect from them.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Threading;

using System.Linq.Expressions;
using System.Runtime.InteropServices.Expando;
using System.Reflection;
using Microsoft.Office.Interop.Word;
using Minerex.Utility;
using Jalsalix.Utility;
using Microsoft.Web.WebView2.WinForms;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Utility.Dpi;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// Imposter host.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class WSFHostImposter : MarshalByRefObject, IInjectoidAware
    {
        /// <summary>
        /// Snapshot of a document handed to script. Name is read by reflection once at
        /// construction, and each instance gets its own new GUID, so wrapping the same document
        /// twice gives two different DocumentId values.
        /// </summary>
        private class DocObjectWrapper
        {
            public DocObjectWrapper(object doc)
            {
                // GetProperty yields null when there is no public Name property, and then this
                // line throws, as it does when Name returns null.
                PropertyInfo p = doc.GetType().GetProperty("Name");
                Name = p.GetValue(doc).ToString();

                DocumentId = Guid.NewGuid().ToString();
            }

            public string DocumentId
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Declared dynamic because it holds either a DpiProxy or a WSFViewerPaneImposter, so
        /// IsDisposed and ShowDialog are resolved at run time on whichever one it is.
        /// </summary>
        private dynamic viewerPane;
        private WSFLegacyFeatureController featureController;
        private WindowRibbonWorker windowRibbonWorker;
        /// <summary>
        /// Filled through AddWrappingInjector and searched by Name; if a name was added more than
        /// once, Find returns the first one added.
        /// </summary>
        private List<IInjectoid> wrappingInjectors = new List<IInjectoid>();
        private readonly IDpiService dpiService;
        private readonly IDpiFormLauncher dpiFormLauncher;
        private WebView2 webView2;

        public WSFHostImposter(
            WSFLegacyFeatureController legacyFeatureController,
            WindowRibbonWorker windowRibbonWorker,
            IDpiService dpiService,
            IDpiFormLauncher dpiFormLauncher
        )
        {
            this.featureController = legacyFeatureController;
            this.windowRibbonWorker = windowRibbonWorker;
            this.dpiService = dpiService;
            this.dpiFormLauncher = dpiFormLauncher;
        }

        public void AddWrappingInjector(IInjectoid injectoid)
        {
            this.wrappingInjectors.Add(injectoid);
        }

        private void CreateViewerPane()
        {
            // Reuses the existing pane until it is disposed, so repeated GetViewerPane calls
            // return the same object.
            if (viewerPane != null && !viewerPane.IsDisposed)
                return;

            // Find gives null for any name that was never added, and those nulls are passed into
            // the script object as they are.
            IInjectoid host = this.wrappingInjectors.Find(injectoid => injectoid.Name == "host");
            IInjectoid locator = this.wrappingInjectors.Find(injectoid => injectoid.Name == "locator");
            IInjectoid doInjection = this.wrappingInjectors.Find(injectoid => injectoid.Name == "DoInjection");

            var config = JalsalixLocator.Get<ITriadConfig>();

            // Outside WebView2 mode the pane is built through the DPI launcher's best context,
            // kept hidden with ShowAllowed false, and wrapped in a DpiProxy.
            if (!config.WebView2Mode)
            {
                var scriptObject = new InjectoidObject(string.Empty, null,
                    host, locator, doInjection,
                    new InjectoidObject("Triad", new TriadInterface(), new InjectoidMethod("LogJS", JalsalixLocator.Get<LoggerJS>(), null)));

                viewerPane = new DpiProxy(
                        dpiFormLauncher.RunInBestContext(() => new WSFViewerPaneImposter(scriptObject) { ShowAllowed = false }, false)
                    );
            }
            else
            {
                var scriptObject = new InjectoidObject(String.Empty, null,
                    host, locator, doInjection,
                    new InjectoidObject(
                        "Triad",
                        new TriadInterface(),
                        new InjectoidMethod("LogJS", JalsalixLocator.Get<LoggerJS>(), null)
                        )
                    );

                // Captured on the calling thread so that ShowDialog is queued to run later on this
                // thread's dispatcher and does not block before the unwrapped pane is stored and
                // returned.
                Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                viewerPane = new WSFViewerPaneImposter(scriptObject);

                dispatcher.InvokeAsync(() =>
                {
                    viewerPane.ShowDialog();

                }
                );
            }

        }
        public void EnableRightClickMenuItem(string sName, bool bEnable)
        {
        }

        public void AddRightClickCallBack(object o)
        {
        }

        public void CloseBrowserWdw()
        {
        }

        public bool CopyPasteTextFromViewerPane(object doc, string path, int viewerPaneType)
        {
            return false;
        }

        public void ShowStatusBar(bool show)
        {
        }

        public object GetViewerPane()
        {
            this.CreateViewerPane();
            return this.viewerPane;
        }


        public void UnSetTextBoxInFocus()
        {

        }



        public void SetTextBoxInFocus()
        {
        }


        public void EndProcessing()
        {
        }


        public void StartProcessing()
        {
        }


        public void RemoveDocumentCloseCallback(string callback_id)
        {
            //nothing right now
        }


        /// <summary>
        /// Reads Saved through the current document's IReflect, passing the App object as the
        /// target of GetValue.
        /// </summary>
        public bool GetCurrentDocumentSaveStatus()
        {

            IObjectLibrary objectLibrary = JalsalixLocator.Get<IObjectLibrary>();
            object app = objectLibrary.GetObject("App");

            return (bool)((IReflect)this.CurrentDocument).GetProperty("Saved", BindingFlags.Public | BindingFlags.Instance).GetValue(app);
            
        }


        public string AddCallback(object callableobject)
        {

            return "";
        }

        public object CreateCallableObject()
        {
            return new WSFJSCallable();
        }


        /// <summary>
        /// Returns a new GUID string on every call and does not store the argument, so
        /// RemoveDocumentCloseCallback has nothing to remove.
        /// </summary>
        public string AddDocumentCloseCallback(object o)
        {
            return Guid.NewGuid().ToString();
        }

        private delegate void DocumentCloseCallback(object doc, ref bool cancel);

        /// <summary>
        /// Builds a close handler that wraps the closing document in a DocObjectWrapper and passes
        /// it to the script callable inside an unnamed InjectoidObject; cancel is left unchanged.
        /// </summary>
        private DocumentCloseCallback DocClose(WSFJSCallable callable)
        {
            DocumentCloseCallback dcb = delegate (Object doc, ref bool cancel)
            {
                //build object here and call.
                DocObjectWrapper docobj = new DocObjectWrapper(doc);




                callable.Call(new InjectoidObject(String.Empty,docobj));
            };

            return dcb;
        }


        public string AddAppQuitCallback(object o)
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Has the same delegate shape as DocClose, but the handler ignores doc and cancel and
        /// calls the callable with no arguments.
        /// </summary>
        private DocumentCloseCallback AppQuit(WSFJSCallable closable)
        {
            DocumentCloseCallback dcb = delegate (Object doc, ref bool cancel)
            {
                closable.Call();
            };

            return dcb;
        }

        public void RemoveAppQuitCallback(string callback_id)
        {
            //not implemented for this document processor
        }



        public void AddRightClickItem(string sItemName, string sFeatureCallback, int menuType)
        {
        }

        /// <summary>
        /// Looked up again on each read, keyed by the product id that the ribbon worker reports at
        /// that moment.
        /// </summary>
        public object CurrentDocument
        {
            get
            {
                string productId = this.windowRibbonWorker.CurrentProductId;

                IObjectLibrary objectLibrary = JalsalixLocator.Get<IObjectLibrary>();

                return objectLibrary.GetObject("CurrentDocument", productId, null);

            }
        }

        /// <summary>
        /// Gives the active document a stable id held in its custom document property WSI_DOC_ID,
        /// and creates the property on the first read.
        /// </summary>
        public string CurrentDocumentId
        {
            get
            {
                IObjectLibrary objectLibrary = JalsalixLocator.Get<IObjectLibrary>();
                object app = objectLibrary.GetObject("App");
                object doc = app.GetType().InvokeMember("ActiveDocument", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, app, null);

                string id = string.Empty;
                // Any failure here, such as the property not existing yet, is swallowed and leaves
                // id empty.
                try
                {
                    object props = doc.GetType().InvokeMember("CustomDocumentProperties", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, doc, null);
                    object item = props.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, props, new object[] { "WSI_DOC_ID" });
                    id = item.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, item, new object[] { }).ToString();
                }
                catch
                {
                }

                // Adds the property with a new GUID, so later reads on the same document return
                // that value instead of generating another.
                if (id == string.Empty)
                {
                    string newId = Guid.NewGuid().ToString();
                    object props = doc.GetType().InvokeMember("CustomDocumentProperties", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, doc, null);
                    props.GetType()
                        .InvokeMember("Add", BindingFlags.InvokeMethod, null, props, new object[] { "WSI_DOC_ID", false, 4, newId });
                    id = newId;
                }

                return id;
            }
        }

        public object Documents
        {
            get
            {
                string productId = this.windowRibbonWorker.CurrentProductId;
                IObjectLibrary objectLibrary = JalsalixLocator.Get<IObjectLibrary>();
                return objectLibrary.GetObject("Documents", productId, null);
            }
        }

        public string Name()
        {
            // A fixed name, returned whatever WordProcessorVersion reports from the running
            // application.
            return "Word 2007";
        }

        public string name
        {
            get
            {
                return Name();
            }
        }

        public string WordProcessorVersion
        {
            get
            {
                IObjectLibrary objectLibrary = JalsalixLocator.Get<IObjectLibrary>();
                object app = objectLibrary.GetObject("App");
                // The as cast gives null if Version does not come back as a string.
                return app.GetType().InvokeMember("Version", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, app, null) as string;
            }
        }

        public int HostBitness
        {
            get
            {
                // Pointer size in bytes, so a 64-bit process gets 8 and a 32-bit process gets 4.
                return IntPtr.Size;
            }
        }


        public void Undo()
        {

            IObjectLibrary objectLibrary = JalsalixLocator.Get<IObjectLibrary>();
            Microsoft.Office.Interop.Word.Application app = objectLibrary.GetObject("App") 
                as Microsoft.Office.Interop.Word.Application;

            Microsoft.Office.Interop.Word.Document doc = app.ActiveDocument;

            // Type.Missing for the optional count leaves the number of undo steps to Word's
            // default.
            object missing = System.Type.Missing;

            doc.Undo(ref missing);
        }

        public void ActivateLegacyOptions()
        {
            WSFViewerPaneImposter viewerControl;

            var config = JalsalixLocator.Get<ITriadConfig>();
            string optionsUrl = this.featureController.StaticContentUrl + "index.html#/drafting/options";

            object viewerPane = this.GetViewerPane();

            // GetViewerPane may return a DpiProxy, so the WSFViewerPaneImposter inside it is
            // unwrapped first.
            if (viewerPane is DpiProxy dpiProxy)
                viewerControl = dpiProxy.WrappedObject as WSFViewerPaneImposter;
            else
                viewerControl = viewerPane as WSFViewerPaneImposter;

            Action showOptionsForm = () =>
            {
                // Only a pane last shown as a popup is resized to 700 by 700 before the options
                // page is forced into popup mode.
                if (viewerControl.LastOption == ViewerPaneOption.Popup)
                {
                    viewerControl.SetSize(700, 700, true);
                }
                viewerControl.ShowToolbar = false;

                viewerControl.ForceShowViewerPane(optionsUrl, ViewerPaneType.BrowserControl, ViewerPaneOption.Popup, false);
            };

            // When called from another thread, the action is marshalled onto the control's UI
            // thread, because the form's members must be touched on its own thread.
            if (viewerControl.InvokeRequired)
                viewerControl.Invoke(showOptionsForm);
            else
                showOptionsForm();
        }

        /// <summary>
        /// Adds a named property to a script window through IExpando and sets it to obj; the cast
        /// throws if window does not implement IExpando.
        /// </summary>
        private void Inject(object window, object obj, string name)
        {
            var expando = (IExpando)window;
            PropertyInfo p = expando.AddProperty(name);
            p.SetValue(expando, obj, null);
        }

        /// <summary>
        /// Exposes host and locator to page script; when no injectoid of that name was added, it
        /// falls back to an InjectoidObject wrapping this host.
        /// </summary>
        public void DoInjection(object window)
        {
            IInjectoid host = this.wrappingInjectors.Find(injectoid => injectoid.Name == "host");
            IInjectoid locator = this.wrappingInjectors.Find(injectoid => injectoid.Name == "locator");

            Inject(window, host ?? new InjectoidObject(String.Empty, this), "host");
            Inject(window, locator ?? new InjectoidObject(String.Empty, this), "locator");
        }

        /// <summary>
        /// Builds the lookup key with the context name and a colon in front when a context is
        /// given: LocateService("XmlPreferences", "WSF") gives "WSF:XmlPreferences", which maps to
        /// the library object WSFXmlPreferences.
        /// </summary>
        public Object LocateService(string serviceName, string contextName = null)
        {
            string key = serviceName;
            if (contextName != null)
                key = contextName + ":" + key;

            Dictionary<string, string> serviceMappings = new Dictionary<string, string>() {
                { "Cache", "Cache" },
                { "WSF:XmlPreferences", "WSFXmlPreferences" },
                { "DraftingAssistant:XmlPreferences", "DraftingAssistantXmlPreferences" },
                { "Features",  "Features"},
                { "Preferences",  "Preferences" },
                { "GlobalCache",  "GlobalCache" },
                { "IJalsalixOperations",  "IJalsalixOperations" },
                { "DraftingDataFactory",  "DraftingDataFactory" },
                { "ImportOptions",  "ImportOptions" },
                { "WestHttpWebRequest",  "WestHttpWebRequest" },
                { "WsiLog",  "WsiLog" },
                { "CommonServiceFactory", "CommonServiceFactory"  },
                { "Migrate", "Migrate"  },
                { "WSFOPTIONS", "WSFOptions"  },
                {"Dealproof", "Dealproof" }
            };

            Dictionary<string, string> apiKeyMappings = new Dictionary<string, string>() {
                { "IDraftingWebsiteClient", "IDraftingWebsiteClient" }
            };

            // Only the bare key matches, so with any context the client lookup falls through to
            // the mappings below; each match constructs a new DraftingWebsiteClient.
            if ((apiKeyMappings.ContainsKey(key)) && (key == "IDraftingWebsiteClient"))
            {
                return new DraftingWebsiteClient(this.featureController.ActivatingBaseUri);
            }
            // Mapped names are fetched from the object library for the current product; keys are
            // compared case-sensitively, and an unknown key gives null.
            if (serviceMappings.ContainsKey(key))
            {
                IObjectLibrary objectLibrary = JalsalixLocator.Get<IObjectLibrary>();
                string productId = this.windowRibbonWorker.CurrentProductId;

                return objectLibrary.GetObject(serviceMappings[key], productId, null);
            }
            return null;
        }
    }
}
