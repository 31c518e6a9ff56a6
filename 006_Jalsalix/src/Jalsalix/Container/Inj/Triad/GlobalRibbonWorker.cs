using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// The ribbon state shared by all windows, exposed to page script: the products the ribbon
    /// offers, described as WindowRibbonWorker describes a clicked product.
    /// </summary>
    [ComVisible(true)]
    public class GlobalRibbonWorker
    {
        private readonly IFeaturesStorage featuresStorage;

        public GlobalRibbonWorker(IFeaturesStorage featuresStorage)
        {
            this.featuresStorage = featuresStorage;
        }

        /// <summary>
        /// A JSON array of the ribbon's products with label, productCode, Id and url.
        /// </summary>
        public string GetProducts()
        {
            var products = featuresStorage.GetProducts().Select(feature => new { label = feature.Label, productCode = feature.ProductCode, Id = feature.Id, url = feature.SiteUri?.AbsoluteUri });
            return JsonConvert.SerializeObject(products);
        }
    }
}
