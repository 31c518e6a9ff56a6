using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Caches the product list as JSON at %LocalAppData%\TRIAD\CachedProducts.json.
    /// </summary>
    public class ProductsCacher : IProductsCacher
    {
        private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(ProductsCacher));

        private readonly string path;
        // Storing the cache in local appdata
        public ProductsCacher()
        {
            path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "TRIAD", "CachedProducts.json");
        }
        /// <summary>
        /// Returns an empty sequence when no cache file exists. Read and parse errors are not
        /// caught here and reach the caller.
        /// </summary>
        public IEnumerable<Feature> GetProductsFromCache()
        {
            if (File.Exists(path))
            {
                string jsonString = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<IEnumerable<Feature>>(jsonString);
            }
            return Enumerable.Empty<Feature>();
        }

        public void CacheProducts(IEnumerable<Feature> products)
        {
            // A null or empty list leaves any existing cache unchanged, so it cannot be used to
            // clear the cache; ClearCache does that.
            if (products == null || products.Count() == 0)
            {
                return;
            }
            string jsonString = JsonConvert.SerializeObject(products);
            try
            {
                // Replaces the whole file. Errors, including a missing TRIAD folder, are logged
                // and swallowed.
                File.WriteAllText(path, jsonString);
            }
            catch (System.Exception e)
            {
                // Log that the caching failed and swallow the exception so that it doesn't affect the callers flow
                s_logger.LogError("CacheProducts", $"An error occured while caching list of products. Path: {path}", e);
            }
        }

        public void ClearCache()
        {
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (System.Exception e)
                {
                    // Log that clearing the cache failed and swallow the exception so that it doesn't affect the callers flow
                    s_logger.LogError("CacheProducts", $"An error occured while clearing cache. Path: {path}", e);
                }
            }
        }
    }
}
