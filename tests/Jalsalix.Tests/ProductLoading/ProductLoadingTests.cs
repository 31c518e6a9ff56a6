/*
 * Checks the product load that ProductFixture performs and the parts it relies on. These are the
 * object library holding DocumentShim in the product's domain, system info, the injector tree
 * answering page script, repeated and failing manifest loads, the file store and the manifest
 * model's resource list. Most tests read state the fixture's constructor left behind rather than
 * loading again. Those that call ManifestParser directly pass a ScriptFunction to see whether the
 * callback was reached.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Minerex.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalsalix.Tests.ProductLoading
{
    [Collection("ProductLoading")]
    public class ProductLoadingTests
    {
        private readonly ProductFixture fixture;

        public ProductLoadingTests(ProductFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The manifest's product version "1.0" normalises to package version "1.0.0": the package
        /// config is found only under the folder the files were stored in (the product version).
        /// </summary>
        [Fact]
        public void LoadManifest_EndsInCallbackWithDocumentShimInTheProductDomain()
        {
            // The fixture's constructor does not fail when the load times out, so a load that
            // never called back shows up here.
            Assert.True(fixture.LoadCallback.Done.IsSet);
            var library = JalsalixLocator.Get<IObjectLibrary>();
            Assert.True(library.CheckProductLoaded(fixture.ProductId));

            object shim = library.GetObject("DocumentShim", fixture.ProductId, fixture.Window);

            Assert.IsAssignableFrom<Jalsalix.DocumentShim.DocumentShim>(shim);
            // The object is a remoting proxy, which shows it lives in another domain; asking again
            // returns the same proxy.
            Assert.True(RemotingServices.IsTransparentProxy(shim));
            Assert.Same(shim, library.GetObject("DocumentShim", fixture.ProductId, fixture.Window));
            // The current version reads back as the manifest's 1.0, not the normalized package
            // version 1.0.0.
            Assert.Equal("1.0", JalsalixLocator.Get<Jalsalix.Utility.VersionManager>().GetCurrentProductVersion(fixture.ProductId));
        }

        [Fact]
        public void GetSystemInfo_ListsTheStoredProductAndTheComputer()
        {
            // GetSystemInfo returns a JSON array string; the fixture's product appears in it once
            // and the last entry describes the computer.
            var info = JArray.Parse((string)Script.Call(Script.Get(fixture.Injector, "Triad"), "GetSystemInfo"));

            Assert.Single(info, entry => (string)entry["ProductId"] == fixture.ProductId);
            Assert.Equal("Computer Information", (string)info.Last["ProductName"]);
        }

        [Fact]
        public void InjectorTree_AnswersPageScriptCalls()
        {
            object shim = Script.Get(fixture.Injector, "DocumentShim");

            Assert.NotNull(shim);
            Assert.Same(JalsalixLocator.Get<IObjectLibrary>().GetObject("DocumentShim", fixture.ProductId, fixture.Window), shim);

            // A call on the product's object runs in the product's domain and reaches the host.
            shim.GetType().InvokeMember("ShowBrowserDialog", BindingFlags.InvokeMethod, null, shim, new object[] { "{\"Title\":\"T\",\"Url\":\"http://localhost/d\",\"IsModal\":false,\"TopMost\":false}" });
            // The URL reaching the host registered in the fixture shows that the call crossed back
            // from the product's domain.
            Assert.Equal("http://localhost/d", ((HostOperationsDouble)JalsalixLocator.Get<Jalsalix.Interop.IHostOperations>()).LastUrl);

            // A feature invoked through the controller directly is expected to be visible to page
            // script as the host's ActiveFeature.
            fixture.WindowLocator.Get<WSFLegacyFeatureController>().InvokeLegacyFeature("Monitor", null);
            var activeFeature = (IInjectoid)Script.Get(Script.Get(fixture.Injector, "host"), "ActiveFeature");
            Assert.Equal("Monitor", activeFeature.WrappedObject);
        }

        [Fact]
        public void LoadManifest_OfALoadedProduct_CallsBackWithoutReloading()
        {
            var callback = new ScriptFunction();

            // A fresh parser given the already loaded manifest calls back exactly once before
            // returning, so no wait is needed.
            new ManifestParser().LoadManifest("DSH", fixture.ManifestJson, callback);

            Assert.Equal(1, callback.Calls);
        }

        [Theory]
        [InlineData("[]")]
        [InlineData("{\"Manifest\":}")]
        public void LoadManifest_ThatIsNoProduct_ReachesTheCallback(string json)
        {
            var callback = new ScriptFunction();

            // Both an array and malformed JSON still reach the callback once rather than throwing.
            new ManifestParser().LoadManifest("DSH", json, callback);

            Assert.Equal(1, callback.Calls);
        }

        /// <summary>A resource that fails to load leaves the product's current version as it was.</summary>
        [Fact]
        public void LoadManifest_WhoseResourceFails_KeepsTheCurrentVersion()
        {
            string id = Guid.NewGuid().ToString("D");
            var versions = JalsalixLocator.Get<Jalsalix.Utility.VersionManager>();
            // The product id is new, with current version 1.0 and target 2.0, so the load aims at
            // a version other than the current one.
            versions.SetCurrentProductVersion(id, "1.0");
            versions.SetTargetProductVersion(id, "2.0");
            var callback = new ScriptFunction();

            new ManifestParser().LoadManifest("X", "{\"Manifest\":{\"Id\":\"" + id + "\"},\"Metadata\":{\"Resources\":{\"Id\":\"a.txt\",\"Type\":\"PlainFile\"}}}", callback);

            // This callback comes back asynchronously, so the test waits on Done.
            Assert.True(callback.Done.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal("1.0", versions.GetCurrentProductVersion(id));
        }

        /// <summary>
        /// The store hands the callback a file it can read, needs no callback, and its version file
        /// holds only the latest line; the retriever passes over an address that fails.
        /// </summary>
        [Fact]
        public void StoreFile_WritesTheFileBeforeTheCallbackAndNeedsNone()
        {
            var store = JalsalixLocator.Get<IFileStore>();
            string source = Path.GetTempFileName();
            File.WriteAllText(source, "v1");
            string read = null, readDll = null;

            // The first address is port 1 on localhost, where nothing is expected to answer, so
            // the retriever must move on to the local file; the callback reads the file, so it
            // must already be written when the callback runs.
            store.StoreFile("jx-store", "notes/a.txt", "1.0", new FileRetriever(new[] { "http://localhost:1/a.txt", source }), true, "", (ok, path) => read = ok ? File.ReadAllText(path) : "failed");
            // Storing the same file again with no callback must not throw.
            store.StoreFile("jx-store", "notes/a.txt", "1.0", new FileRetriever(new[] { source }));
            store.StoreFile("jx-store", new AssemblyName("b"), "1.0", new FileRetriever(new[] { source }));
            store.StoreFile("jx-store", new AssemblyName("b"), "1.0", new FileRetriever(new[] { source }));
            // The assembly overload is stored three times, and only the last call passes a
            // callback, which still receives a readable file.
            store.StoreFile("jx-store", new AssemblyName("b"), "1.0", new FileRetriever(new[] { source }), true, (ok, path) => readDll = File.ReadAllText(path));

            Assert.Equal("v1", read);
            Assert.Equal("v1", readDll);
            string versionFile = Path.Combine(store.GetRootPath("1.0", "jx-store"), ".jx-store.vi");
            // WriteVersionInfo is private, so it is called through reflection; writing the same
            // file name twice keeps only the later line, in name%version form.
            MethodInfo write = typeof(DirectoryFileStore).GetMethod("WriteVersionInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            write.Invoke(store, new object[] { versionFile, "a.txt", "1.0.10" });
            write.Invoke(store, new object[] { versionFile, "a.txt", "1.1" });
            Assert.Equal(new[] { "a.txt%1.1" }, File.ReadAllLines(versionFile));
            File.Delete(source);
        }

        [Theory]
        [InlineData("{\"Id\":\"a\"}", 1)]
        [InlineData("[{\"Id\":\"a\"},{\"Id\":\"b\"}]", 2)]
        public void Resources_AreReadFromOneObjectOrAnArray(string resources, int count)
        {
            // ProductModel accepts Resources as a single object or as an array and gives a list in
            // both cases.
            var model = JsonConvert.DeserializeObject<ProductModel>("{\"Metadata\":{\"Resources\":" + resources + "}}");

            Assert.Equal(count, model.Metadata.Resources.Count);
            Assert.Equal("a", model.Metadata.Resources[0].Id);
        }
    }
}
