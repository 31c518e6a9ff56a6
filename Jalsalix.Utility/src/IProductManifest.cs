namespace Jalsalix.Utility
{
    /// <summary>
    /// Stores a product's manifest and background feature (implemented by ProductManifest).
    /// </summary>
    public interface IProductManifest
    {
        void Configure(string productCode, string productManifest, string feature, string metaData, string bootStrap);

        string LoadManifest(string productCode);

        string LoadFeature(string productCode);
    }
}
