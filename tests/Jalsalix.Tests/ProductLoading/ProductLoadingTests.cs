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
            Assert.True(fixture.LoadCallback.Done.IsSet);
            var library = JalsalixLocator.Get<IObjectLibrary>();
            Assert.True(library.CheckProductLoaded(fixture.ProductId));

            object shim = library.GetObject("DocumentShim", fixture.ProductId, fixture.Window);

            Assert.IsAssignableFrom<Jalsalix.DocumentShim.DocumentShim>(shim);
            Assert.True(RemotingServices.IsTransparentProxy(shim));
            Assert.Same(shim, library.GetObject("DocumentShim", fixture.ProductId, fixture.Window));
            Assert.Equal("1.0", JalsalixLocator.Get<Jalsalix.Utility.VersionManager>().GetCurrentProductVersion(fixture.ProductId));
        }

        [Fact]
        public void GetSystemInfo_ListsTheStoredProductAndTheComputer()
        {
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
            Assert.Equal("http://localhost/d", ((HostOperationsDouble)JalsalixLocator.Get<Jalsalix.Interop.IHostOperations>()).LastUrl);

            fixture.WindowLocator.Get<WSFLegacyFeatureController>().InvokeLegacyFeature("Monitor", null);
            var activeFeature = (IInjectoid)Script.Get(Script.Get(fixture.Injector, "host"), "ActiveFeature");
            Assert.Equal("Monitor", activeFeature.WrappedObject);
        }

        [Fact]
        public void LoadManifest_OfALoadedProduct_CallsBackWithoutReloading()
        {
            var callback = new ScriptFunction();

            new ManifestParser().LoadManifest("DSH", fixture.ManifestJson, callback);

            Assert.Equal(1, callback.Calls);
        }

        [Fact]
        public void LoadManifest_ThatIsNoProduct_ReachesTheCallback()
        {
            var callback = new ScriptFunction();

            new ManifestParser().LoadManifest("DSH", "[]", callback);

            Assert.Equal(1, callback.Calls);
        }

        [Theory]
        [InlineData("{\"Id\":\"a\"}", 1)]
        [InlineData("[{\"Id\":\"a\"},{\"Id\":\"b\"}]", 2)]
        public void Resources_AreReadFromOneObjectOrAnArray(string resources, int count)
        {
            var model = JsonConvert.DeserializeObject<ProductModel>("{\"Metadata\":{\"Resources\":" + resources + "}}");

            Assert.Equal(count, model.Metadata.Resources.Count);
            Assert.Equal("a", model.Metadata.Resources[0].Id);
        }
    }
}
