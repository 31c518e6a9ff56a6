using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Jalsalix.Container.Inj.Triad.ManifestModels;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// Keeps the manifests of the products loaded in this session, one per product id (a later
    /// manifest replaces the earlier one), so that their sign-off methods can be run.
    /// </summary>
    public class ManifestStorage
    {
        private readonly ConcurrentDictionary<string, ProductModel> products = new ConcurrentDictionary<string, ProductModel>();

        public void AddProduct(ProductModel product)
        {
            products[product.Manifest.Id] = product;
        }

        /// <summary>
        /// Runs the sign-off methods of every stored product; true when all of them succeeded.
        /// </summary>
        public async Task<bool> SignOff()
        {
            var results = await Task.WhenAll(products.Values.Select(product => product.SignOff()));
            return results.All(result => result);
        }
    }
}
