/*
 * Resolves product codes to product ids using products.xml in the local app-data TRIAD folder. The
 * constructor makes sure that file exists by copying it from the executing assembly's folder when
 * it is missing, or again with overwrite if the check throws. GetProductIdFromCode loads the
 * code-to-id map through the given wrapper on its first call and keeps it in a static field, so
 * later calls from any instance reuse that map and ignore their wrapper.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jalsalix.VersionSwitcher.ConfigOperations;

namespace Jalsalix.Utility
{
    public class ProductsMap
    {
        /// <summary>
        /// Shared by all instances and filled only once, so edits to products.xml after the first
        /// lookup are not seen.
        /// </summary>
        static Dictionary<string, string> productsIdCodeMap;
        private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(ProductsMap));
        private const string productConfig = "products.xml";
        private string productConfigurationPath;
        private string productConfigurationFolder;
        public ProductsMap()
        {
            productConfigurationFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "TRIAD");
            productConfigurationPath = Path.Combine(productConfigurationFolder, productConfig);

            try
            {
                if (!File.Exists(productConfigurationPath))
                {

                    s_logger.LogWarn("ProductsMap", $"The products.xml file could not be found at {productConfigurationPath}. Try find file at JALSALIX installation folder.");
                    CopyProductConfigFromInstallFolder();
                    s_logger.LogInfo("ProductsMap", $"The products.xml file is found and loaded {productConfigurationPath}.");
                }
            }
            catch (System.Exception e)
            {
                s_logger.LogError("An error occurred while loading products.xml file.Try to find file from install folder and load.", e);
                // This retry copies with overwrite, and any exception it throws is not caught and
                // leaves the constructor.
                CopyProductConfigFromInstallFolder(overwrite: true);
            }
        }

        private void CopyProductConfigFromInstallFolder(bool overwrite = false)
        {
            // CodeBase is a URI, so its path is unescaped, for example %20 back to a space, before
            // the directory is taken.
            var installFolderProductPath = Path.Combine(Path.GetDirectoryName(System.Uri.UnescapeDataString(new System.UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)), productConfig);

            if (File.Exists(installFolderProductPath))
            {
                s_logger.LogInfo("ProductsMap", $"The products.xml file is found at {installFolderProductPath}.");
                Directory.CreateDirectory(productConfigurationFolder);
                File.Copy(installFolderProductPath, productConfigurationPath, overwrite);
            }
        }  

        public bool GetProductIdFromCode(IConfigOperationsWrapper operationsWrapper, string productCode, out string productId)
        {
            if (productsIdCodeMap == null)
            {
                operationsWrapper.Init(productConfigurationFolder, "products");
                productsIdCodeMap = operationsWrapper.GetKeyValues("product", "key");
            }
            // Returns false with productId null for an unknown code, and a null code makes
            // TryGetValue throw.
            return productsIdCodeMap.TryGetValue(productCode, out productId);
        }
    }
}
