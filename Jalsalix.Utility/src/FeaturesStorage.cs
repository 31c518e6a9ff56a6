/*
 * In-memory table of Feature objects keyed by product code, filled by whoever assigns Features,
 * with lookups by key, by Id and by ribbon id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalsalix.Utility
{
    public class FeaturesStorage : IFeaturesStorage
    {
        public FeaturesStorage()
        {
            Features = new Dictionary<string, Feature>();
        }

        public Dictionary<string, Feature> Features { get; set; }

        public Feature GetFeatureById(string featureId)
        {
            // First throws InvalidOperationException when no feature has that Id.
            return Features.Values.First(x => x.Id == featureId);
        }

        public Feature GetFeatureByProductCode(string productCode)
        {
            // The indexer throws KeyNotFoundException for an unknown code, whereas the ribbon
            // lookup returns null.
            return Features[productCode];
        }

        public Feature GetFeatureByRibbonId(string ribbonId)
        {
            foreach (var entry in Features)
            {
                if (entry.Value.RibbonId.Equals(ribbonId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Value;
                }
            }

            return null;
        }

        public IList<Feature> GetProducts()
        {
            // Returns every entry except the one keyed 'btnLogin', as a new list.
            return Features.Where(x => x.Key != "btnLogin").Select(x => x.Value).ToList();
        }
    }
}
