using System.Collections.Generic;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Caches the product list (implemented by ProductsCacher).
    /// </summary>
    public interface IProductsCacher
    {
        IEnumerable<Feature> GetProductsFromCache();

        void CacheProducts(IEnumerable<Feature> products);
    }
}
