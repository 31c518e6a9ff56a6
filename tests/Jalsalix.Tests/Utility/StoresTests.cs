/*
 * Tests the user-folder stores through services taken from a fresh container that the UserFolder
 * base class provides. The cases cover the products cache, product manifests, encrypted user data,
 * first-run creation of products.xml and product version files. Tests that depend on a product id
 * call WriteProductsMap first so that DemoCode resolves to DemoProductId. The cache test instead
 * creates the TRIAD folder itself.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Jalsalix.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalsalix.Tests.Utility
{
    public class StoresTests : UserFolder
    {
        [Fact]
        public void ProductsCacheRoundTrip()
        {
            // This test writes no products map and creates only the TRIAD folder before caching.
            System.IO.Directory.CreateDirectory(TriadFolder);
            var cacher = NewContainer().GetInstance<IProductsCacher>();
            var products = new[]
            {
                new Feature { Id = "p1", ProductCode = DemoCode, Label = "Demo", SiteUri = new Uri("http://localhost:8081/demo"), Visible = true, RibbonId = "btnDemo" },
                new Feature { Id = "p2", ProductCode = "OTHER", SortOrder = 2 },
            };

            cacher.CacheProducts(products);
            var cached = cacher.GetProductsFromCache().ToList();

            // The cache keeps the products in the order they were given.
            Assert.Equal(new[] { "p1", "p2" }, cached.Select(f => f.Id));
            Assert.Equal(new Uri("http://localhost:8081/demo"), cached[0].SiteUri);
            // RibbonId does not survive the round trip, while SiteUri does.
            Assert.Null(cached[0].RibbonId);
        }

        [Fact]
        public void ProductManifestIsStoredAndLoadedBack()
        {
            WriteProductsMap();
            var manifest = NewContainer().GetInstance<IProductManifest>();

            // The arguments after the code are the manifest, the feature, the metadata and the
            // bootstrap JSON, in that order, as the assertions below show.
            manifest.Configure(DemoCode, "{\"name\":\"Demo\",\"version\":\"1.2.0\"}", "{\"id\":\"bg\",\"label\":\"Background\"}",
                "{\"author\":\"me\"}", "{\"entry\":\"main.js\"}");

            // LoadManifest returns one object with the manifest, metadata and bootstrap under the
            // keys Manifest, Metadata and Bootstrap.
            var loaded = JObject.Parse(manifest.LoadManifest(DemoCode));
            Assert.Equal("Demo", (string)loaded["Manifest"]["name"]);
            Assert.Equal("me", (string)loaded["Metadata"]["author"]);
            Assert.Equal("main.js", (string)loaded["Bootstrap"]["entry"]);
            Assert.Equal("Background", (string)JObject.Parse(manifest.LoadFeature(DemoCode))["label"]);
            // A code that is absent from the products map throws ArgumentException instead of
            // returning nothing.
            Assert.Throws<ArgumentException>(() => manifest.LoadManifest("UNKNOWN"));
        }

        [Fact]
        public void UserDataIsStoredEncryptedAndReadBack()
        {
            WriteProductsMap();
            var parser = NewContainer().GetInstance<IMemoryProtectionParser>();

            parser.StoreUserData(new UserData { AccessToken = "token-123", RegKey = "REG-9" }, DemoCode,
                MemoryProtectionScope.SameProcess, DataProtectionScope.CurrentUser);

            var stored = System.IO.File.ReadAllBytes(System.IO.Path.Combine(TriadFolder, "Configs", DemoProductId, "Data.dat"));
            // Decoding the file bytes as ASCII and finding no token shows the stored form is not
            // plain text.
            Assert.DoesNotContain("token-123", System.Text.Encoding.ASCII.GetString(stored));
            var data = parser.RetrieveUserData(DemoCode, MemoryProtectionScope.SameProcess, DataProtectionScope.CurrentUser);
            Assert.Equal("token-123", data.AccessToken);
            Assert.Equal("REG-9", data.RegKey);
        }

        [Fact]
        public void UserDataWithoutTokenIsStoredAndAFailedStoreThrows()
        {
            WriteProductsMap();
            var parser = NewContainer().GetInstance<IMemoryProtectionParser>();

            // User data with no access token is still stored, and it reads back with a null token.
            parser.StoreUserData(new UserData { RegKey = "REG-9" }, DemoCode, MemoryProtectionScope.SameProcess, DataProtectionScope.CurrentUser);

            var data = parser.RetrieveUserData(DemoCode, MemoryProtectionScope.SameProcess, DataProtectionScope.CurrentUser);
            Assert.Null(data.AccessToken);
            Assert.Equal("REG-9", data.RegKey);
            // Storing under an unknown code throws ArgumentException.
            Assert.Throws<ArgumentException>(() => parser.StoreUserData(new UserData { AccessToken = "t", RegKey = "k" }, "UNKNOWN",
                MemoryProtectionScope.SameProcess, DataProtectionScope.CurrentUser));
        }

        [Fact]
        public void ProductsMapIsSeededOnAFreshProfile()
        {
            // Only the constructor runs here; on a profile without a products map it writes
            // products.xml into the TRIAD folder.
            new ProductsMap();

            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(TriadFolder, "products.xml")));
        }

        [Fact]
        public void VersionManagerSetsAndReadsTargetAndCurrentVersions()
        {
            var versions = NewContainer().GetInstance<VersionManager>();

            versions.SetTargetProductVersion(DemoProductId, "2.1.0");
            versions.SetCurrentProductVersion(DemoProductId, "1.0.0");
            Assert.Equal("2.1.0", versions.GetTargetProductVersion(DemoProductId));
            Assert.Equal("1.0.0", versions.GetCurrentProductVersion(DemoProductId));

            // SetTargetToCurrent copies the target version into the current version.
            versions.SetTargetToCurrent(DemoProductId);
            Assert.Equal("2.1.0", versions.GetCurrentProductVersion(DemoProductId));
            // Version data is written under DataHome/NORVALE/Configs/<product
            // id>/VersionConfig.xml, which is outside the TRIAD folder used by the other stores.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataHome, "NORVALE", "Configs", DemoProductId, "VersionConfig.xml")));
        }
    }
}
