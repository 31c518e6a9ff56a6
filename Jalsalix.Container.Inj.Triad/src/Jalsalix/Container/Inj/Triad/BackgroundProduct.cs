using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// The product that runs in the background of every window: page script configures it
    /// (manifest, feature, metadata, bootstrap, stored as the product's config files) and reports
    /// its session; the add-in reads its feature and loads its manifest into the object library.
    /// </summary>
    [ComVisible(true)]
    public class BackgroundProduct
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(BackgroundProduct));
        private readonly ITriadConfig config;
        private readonly IProductManifest productManifest;

        public BackgroundProduct(ITriadConfig config, IProductManifest productManifest)
        {
            this.config = config;
            this.productManifest = productManifest;
        }

        /// <summary>
        /// Id of the background feature last loaded.
        /// </summary>
        public string ProductId { get; private set; }

        public bool IsSessionActive { get; set; }

        /// <summary>
        /// Stores the product's manifest, feature, metadata and bootstrap (each a JSON object) and
        /// makes it the configured background product.
        /// </summary>
        public void ConfigureFeatureManifest(string productCode, string productManifestJson, string feature, string metaData, string bootStrap)
        {
            productManifest.Configure(productCode, productManifestJson, feature, metaData, bootStrap);
            config.ConfigureProductCode = productCode;
        }

        public void SetSessionStatus(bool isActive)
        {
            IsSessionActive = isActive;
        }

        /// <summary>
        /// The stored feature of the configured product; null when none is configured or stored.
        /// </summary>
        public BackgroundFeature LoadFeature()
        {
            string productCode = config.ConfigureProductCode;
            if (string.IsNullOrEmpty(productCode))
            {
                return null;
            }

            try
            {
                var feature = JsonConvert.DeserializeObject<BackgroundFeature>(productManifest.LoadFeature(productCode));
                ProductId = feature?.Id;
                return feature;
            }
            catch (ArgumentException e)
            {
                logger.LogError(nameof(LoadFeature), "No background feature stored for " + productCode + ".", null, e);
                return null;
            }
        }

        /// <summary>
        /// Loads the stored manifest of the configured product into the object library, as
        /// Triad.LoadManifest does for a manifest from page script.
        /// </summary>
        public void LoadProductManifest()
        {
            var productModel = JsonConvert.DeserializeObject<ProductModel>(productManifest.LoadManifest(config.ConfigureProductCode));
            JalsalixLocator.Get<ManifestStorage>().AddProduct(productModel);

            var id = productModel.Manifest.Id;
            var version = JalsalixLocator.Get<VersionManager>().GetTargetProductVersion(id);
            if (string.IsNullOrEmpty(version))
            {
                throw new Exception("No target version specified for " + id + ".");
            }

            new DefaultManifestParser().Process(productModel, version, id, JalsalixLocator.Get<ILibraryInitializer>(), JalsalixLocator.Get<IFileStore>());
        }
    }
}
