using System.Collections.Generic;

namespace Jalsalix.Utility
{
    /// <summary>
    /// The features known to the ribbon, keyed by product code (implemented by FeaturesStorage).
    /// </summary>
    public interface IFeaturesStorage
    {
        Dictionary<string, Feature> Features { get; set; }

        Feature GetFeatureById(string featureId);

        Feature GetFeatureByProductCode(string productCode);

        Feature GetFeatureByRibbonId(string ribbonId);

        IList<Feature> GetProducts();
    }
}
