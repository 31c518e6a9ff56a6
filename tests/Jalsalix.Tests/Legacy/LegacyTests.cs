/*
 * Exercises the legacy page-script surface of the injector that ProductFixture builds. Every call
 * goes through Script.Get and Script.Call, so members are reached by name through IReflect as a
 * script engine would reach them. The nested Activator, FeatureHandler and WatchHandler classes
 * act as page-script functions: the host invokes their call(thisArg, ...) and they record what
 * arrives. Each test therefore registers them, triggers the host and then inspects the recorded
 * fields. The tests share the fixture's window, injector and loaded product through the
 * ProductLoading collection, so a test that sets the ribbon worker's CurrentProductId resets it to
 * null in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jalsalix.Container.Inj;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Tests.ProductLoading;
using Jalsalix.Utility;
using Jalsalix.Utility.Spinner;
using Minerex.Utility;
using Xunit;

namespace Jalsalix.Tests.Legacy
{
    /// <summary>
    /// The legacy feature host, the document id and the injector's services, reached from page
    /// script (IReflect) on the window's injector of the loaded DocumentShim product.
    /// </summary>
    [Collection("ProductLoading")]
    public class LegacyTests
    {
        /// <summary>
        /// Shared by the whole ProductLoading collection, so window-level singletons that a test
        /// changes here, such as the legacy feature controller, keep that state for later tests.
        /// </summary>
        private readonly ProductFixture fixture;

        public LegacyTests(ProductFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>Page-script functions as the host calls them: call(thisArg, ...).</summary>
        public class Activator
        {
            /// <summary>
            /// Filled by call with the activation page URL and with the page object the host
            /// passes, which a test later calls DoCallback on.
            /// </summary>
            public string Url;
            public object Page;

            /// <summary>
            /// thisArg comes first and is ignored, matching the way the host invokes script
            /// functions through call.
            /// </summary>
            public void call(object thisArg, string url, object page)
            {
                Url = url;
                Page = page;
            }
        }

        /// <summary>
        /// Serves both as a feature callback and as a deactivate callback. The two-argument
        /// overload records the feature info, the one-argument overload counts deactivations, and
        /// the number of arguments the host passes picks the overload.
        /// </summary>
        public class FeatureHandler
        {
            public object Info;
            public int Deactivations;

            public void call(object thisArg, object info)
            {
                Info = info;
            }

            public void call(object thisArg)
            {
                Deactivations++;
            }
        }

        public class WatchHandler
        {
            public string Path;
            public string Change;
            public bool IsFile;
            /// <summary>
            /// Set by call so the test can block until the watcher reports, which can happen after
            /// File.WriteAllText has returned.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public void call(object thisArg, string path, string change, bool isFile)
            {
                Path = path;
                Change = change;
                IsFile = isFile;
                Done.Set();
            }
        }

        [Fact]
        public void LegacyActivator_OpensTheDraftingPageWhoseCallbackInvokesTheRegisteredFeature()
        {
            // The ribbon worker is a window singleton, so the product id set here must be cleared
            // in finally or it would leak into other tests.
            var ribbon = fixture.WindowLocator.Get<WindowRibbonWorker>();
            ribbon.CurrentProductId = fixture.ProductId;
            try
            {
                object legacy = Script.Get(fixture.Injector, "LegacyScriptable");
                var activator = new Activator();
                var feature = new FeatureHandler();
                // Sets three base paths; the assertion below expects the activator URL to be the
                // second one with drafting.html appended.
                Script.Call(legacy, "SetStaticContentPath", "http://localhost/dp/", "http://localhost/da/", "http://localhost/static/");
                Script.Call(Script.Get(fixture.Injector, "Triad"), "RegisterLegacyActivator", new object(), activator, "http://localhost:8081/products/DA?x=1");
                // Registers the feature callback under the combined name that the sub-feature
                // activation is expected to resolve to.
                Script.Call(Script.Get(fixture.Injector, "host"), "AddJavaScriptCallbackWithDocId", "WSF:WEST_Drafting_WLSearchCases", feature, "doc");

                // Activation only opens the drafting page through the activator; the Null check on
                // Info below confirms the feature callback has not run yet.
                Script.Call(legacy, "ActivateLegacySubFeatureWithAccessControls", "WSF", "Search Westlaw", "Search Cases", "http://localhost/p", false, "acl");

                Assert.Equal("http://localhost/da/drafting.html", activator.Url);
                Assert.Null(feature.Info);
                // Calling DoCallback on the page object is what delivers the info, carrying the
                // combined feature name and the access-control string given to the activation.
                Script.Call(activator.Page, "DoCallback");
                Assert.Equal("WSF:WEST_Drafting_WLSearchCases", Script.Get(feature.Info, "FeatureName"));
                Assert.Equal("acl", Script.Get(feature.Info, "AccessControls"));
                Assert.Equal("http://localhost:8081", fixture.WindowLocator.Get<WSFLegacyFeatureController>().ActivatingBaseUri);
            }
            finally
            {
                ribbon.CurrentProductId = null;
            }
        }

        [Fact]
        public void InvokingAnotherFeature_RunsTheDeactivateCallbacksOfTheActiveOne()
        {
            object triad = Script.Get(fixture.Injector, "Triad");
            object host = Script.Get(fixture.Injector, "host");
            var first = new FeatureHandler();
            var removed = new FeatureHandler();
            // Makes First the active feature before any deactivate callbacks are added to it.
            Script.Call(triad, "InvokeLegacyFeature", "First", null);
            Script.Call(host, "AddFeatureDeactivateCallback", "First", first);
            // The id returned for this registration is what RemoveFeatureDeactivateCallback takes,
            // so only removed is detached and first stays registered.
            string id = (string)Script.Call(host, "AddFeatureDeactivateCallback", "First", removed);
            Script.Call(host, "RemoveFeatureDeactivateCallback", "First", id);

            // Invoking the feature that is already active is expected not to deactivate it, so
            // first still shows zero calls.
            Script.Call(triad, "InvokeLegacyFeature", "First", null);
            Assert.Equal(0, first.Deactivations);
            // Switching to Second runs First's remaining deactivate callback once; the removed one
            // never runs.
            Script.Call(triad, "InvokeLegacyFeature", "Second", null);

            Assert.Equal(1, first.Deactivations);
            Assert.Equal(0, removed.Deactivations);
            // ActiveFeature comes back wrapped as an IInjectoid whose WrappedObject is the name
            // that was passed to InvokeLegacyFeature.
            Assert.Equal("Second", ((Jalsalix.Container.Inj.Triad.Injection.IInjectoid)Script.Get(host, "ActiveFeature")).WrappedObject);
        }

        [Fact]
        public void CurrentDocumentId_IsCreatedInTheDocumentOnceAndReadBack()
        {
            object host = Script.Get(fixture.Injector, "host");

            // The first read is expected to create a GUID and store it in the active document's
            // custom properties under WSI_DOC_ID; the second read must return the same value
            // instead of creating a new one.
            string id = (string)Script.Get(host, "CurrentDocumentId");

            Assert.True(Guid.TryParse(id, out _));
            Assert.Equal(id, Script.Get(host, "CurrentDocumentId"));
            object properties = fixture.App.ActiveDocument.CustomDocumentProperties;
            // CustomDocumentProperties is a late-bound COM collection, so Item and then Value are
            // reached by reflection rather than through typed interop.
            object stored = properties.GetType().InvokeMember("Item", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, properties, new object[] { "WSI_DOC_ID" });
            Assert.Equal(id, stored.GetType().GetProperty("Value").GetValue(stored));
            Assert.Equal("16.0", Script.Get(host, "WordProcessorVersion"));
        }

        [Fact]
        public void FileWatcher_ReportsACreatedFileToItsFoldersCallbackOnly()
        {
            // A unique temp folder and a sibling with -other appended give two watched folders, so
            // the test can check that an event reaches only the callback of the folder where it
            // happened.
            string folder = Path.Combine(Path.GetTempPath(), "jx-watch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(folder + "-other");
            try
            {
                var other = new WatchHandler();
                var handler = new WatchHandler();
                Script.Call(Script.Get(fixture.Injector, "host"), "AddFileWatcherCallBack", other, folder + "-other");
                Script.Call(Script.Get(fixture.Injector, "host"), "AddFileWatcherCallBack", handler, folder);

                string file = Path.Combine(folder, "brief.txt");
                File.WriteAllText(file, "text");

                // Waits at most 20 seconds; Wait returns false on timeout, which fails the assert
                // instead of hanging the run.
                Assert.True(handler.Done.Wait(TimeSpan.FromSeconds(20)));
                // other.Path may be null or any other path; it only must not be the created file.
                Assert.NotEqual(file, other.Path);
                Assert.Equal(file, handler.Path);
                Assert.Equal("Created", handler.Change);
                Assert.True(handler.IsFile);
            }
            finally
            {
                // Both folders are deleted recursively even when an assertion above fails.
                Directory.Delete(folder, true);
                Directory.Delete(folder + "-other", true);
            }
        }

        [Fact]
        public void InjectorServices_SpinnerCallbackModalCloseLoadedObjectsAndConfig()
        {
            var ribbon = fixture.WindowLocator.Get<WindowRibbonWorker>();
            ribbon.CurrentProductId = fixture.ProductId;
            // A shown Form supplies a real window handle for the new injector's pane.
            using (var pane = new Form())
            {
                pane.Show();
                // A second injector for the same product, separate from the fixture's, so it can
                // be disposed at the end without affecting other tests.
                IInjector injector = JalsalixLocator.Get<IInjectorFactory>().Create(fixture.App, fixture.Window, new Feature { Id = fixture.ProductId }, new DockableDouble(), null, pane.Handle, fixture.WindowLocator);
                try
                {
                    // The first argument is JSON giving Top and Left for the spinner's position;
                    // while it is open, exactly one Loading form is among the application's open
                    // forms.
                    Script.Call(injector, "DisplaySpinner", "{\"Top\":5,\"Left\":7}", "Checking");
                    Assert.Single(Application.OpenForms.OfType<Loading>());
                    Script.Call(injector, "CloseSpinner");
                    Assert.Empty(Application.OpenForms.OfType<Loading>());

                    string[] received = null;
                    // Before any callback is registered, executing one returns false.
                    Assert.False(injector.ExecuteJavascriptCallback("Refresh", "ok", "fail", new string[0]));
                    // The registered delegate receives four strings; the argument array arrives
                    // JSON-serialized, so { "1", "x" } becomes ["1","x"].
                    Script.Call(injector, "RegisterJavascriptCallback", new Action<string, string, string, string>((m, s, f, a) => received = new[] { m, s, f, a }));
                    Assert.True(injector.ExecuteJavascriptCallback("Refresh", "ok", "fail", new[] { "1", "x" }));
                    Assert.Equal(new[] { "Refresh", "ok", "fail", "[\"1\",\"x\"]" }, received);

                    bool closed = false;
                    // CloseModal called from script is expected to raise the injector's
                    // CloseModalForm event.
                    injector.CloseModalForm += () => closed = true;
                    Script.Call(injector, "CloseModal");
                    Assert.True(closed);

                    // GetLoadedAssembly is expected to return the same object that the fixture's
                    // injector exposes as DocumentShim, falling back to a by-name property read
                    // when the typed member is null; a name that is not loaded gives null.
                    Assert.Same(fixture.Injector.DocumentShim ?? Script.Get(fixture.Injector, "DocumentShim"), Script.Call(injector, "GetLoadedAssembly", "DocumentShim"));
                    Assert.Null(Script.Call(injector, "GetLoadedAssembly", "Drafting.Utility.Util"));
                }
                finally
                {
                    // The injector is disposed before the using block closes the form whose handle
                    // it was created on.
                    injector.Dispose();
                    ribbon.CurrentProductId = null;
                }
            }
        }

        /// <summary>
        /// The WebView2 injector lists legacy methods of another version that the controller lacks
        /// (and one it keeps private): a script engine listing them gets no parameters, calling them null.
        /// </summary>
        [Fact]
        public void WebViewInjector_LegacyMethodsTheControllerLacks_HaveNoParametersAndGiveNull()
        {
            // The WebView2 variant is created with IntPtr.Zero, so it has no pane window.
            var injector = JalsalixLocator.Get<IInjectorFactory>().CreateWebView(fixture.App, fixture.Window, new Feature { Id = fixture.ProductId }, new DockableDouble(), null, IntPtr.Zero, fixture.WindowLocator);
            var legacy = (IReflect)Script.Get(injector, "LegacyScriptable");

            MethodInfo[] methods = legacy.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            // Calls GetParameters on every listed method, as a script engine would while
            // enumerating them, so a method that cannot describe its parameters fails the test
            // here.
            methods.ToList().ForEach(m => m.GetParameters());

            MethodInfo missing = methods.Single(m => m.Name == "GetWestKMServer");
            Assert.Empty(missing.GetParameters());
            // Invoked with a null target, as script invokes through a listed MethodInfo; the
            // method the controller lacks returns null instead of throwing.
            Assert.Null(missing.Invoke(null, BindingFlags.InvokeMethod, null, new object[0], null));
            // A method the controller does have keeps its real signature of three parameters,
            // matching the three paths passed in the activation test.
            Assert.Equal(3, methods.Single(m => m.Name == "SetStaticContentPath").GetParameters().Length);
        }

        /// <summary>
        /// Echo has two overloads, so the injectoids must choose one; the tests expect the
        /// parameterless one.
        /// </summary>
        public class Overloads
        {
            public string Echo() => "none";

            public string Echo(string text) => text;
        }

        /// <summary>A method or method-as-field child whose name the wrapped type overloads is listed and called.</summary>
        [Fact]
        public void MethodChildren_OfAnOverloadedName_AreListedAndCalled()
        {
            // InjectoidMethod exposes Echo as a method, while InjectoidMethodAsField exposes
            // Echo's result under the name Last, which is read as a property.
            var parent = new InjectoidObject("parent", null, new InjectoidMethod("Echo", new Overloads()), new InjectoidMethodAsField("Last", new Overloads(), "Echo"));

            // Single also proves that the overloaded name is listed once, not once per overload.
            MethodInfo echo = ((IReflect)parent).GetMethods(BindingFlags.Public | BindingFlags.Instance).Single(m => m.Name == "Echo");

            Assert.Empty(echo.GetParameters());
            Assert.Equal("none", echo.Invoke(null, BindingFlags.InvokeMethod, null, new object[0], null));
            // Reading Last is expected to call the parameterless Echo and wrap its result.
            Assert.Equal("none", ((IInjectoid)Script.Get(parent, "Last")).WrappedObject);
        }
    }
}
