using System;
using System.Xml;
using Jalsalix.VersionSwitcher.ConfigOperations;

namespace Jalsalix.Utility
{
    using Newtonsoft.Json;
    using System.IO;
    /// <summary>
    /// Stores a product's manifest and background feature as XML files in the product's config
    /// folder and reads them back as JSON.
    /// </summary>
    public class ProductManifest : IProductManifest
    {
        private const string ManifestName = "ProductManifest";

        private const string BackgroundFeatureName = "BackgroundFeature";

        private const string ManifestFileName = "ProductManifest.xml";

        private const string BackgroundFeatureFileName = "BackgroundFeature.xml";


        /// <summary>
        /// Each JSON argument must be a single object; the root names given below become the XML
        /// element names.
        /// </summary>
        public void Configure(string productCode, string productManifest, string feature, string metaData, string bootStrap)
        {
            if (string.IsNullOrEmpty(productCode))
                throw new ArgumentNullException("product", "Product Code is not specified.");


            ProductsMap productsMap = new ProductsMap();

            if (!productsMap.GetProductIdFromCode(new XConfigOperationsWrapper(), productCode, out string productId))
                throw new ArgumentException(string.Format("Invalid product code: {0}.", productCode));

            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "TRIAD\\Configs",
                        productId.ToLowerInvariant());


            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // Conver to XML string (as XmlDocument), no need of additional XML tag
            string manifest = JsonConvert.DeserializeXmlNode(productManifest, "Manifest").InnerXml;

            // Conver to XML string (as XmlDocument).
            string metaTags = JsonConvert.DeserializeXmlNode(metaData, "Metadata").InnerXml;

            // Conver to XML string (as XmlDocument), no need of additional XML tag
            string bootstraps = JsonConvert.DeserializeXmlNode(bootStrap, "Bootstrap").InnerXml;

            //// Store the file
            StoreXmlFile(
                folderPath,
                ManifestFileName,
                "<" + ManifestName + ">" +  manifest + metaTags + bootstraps + "</" + ManifestName + ">");

            //store feature as xml file

            string strFeature = JsonConvert.DeserializeXmlNode(feature, BackgroundFeatureName).InnerXml;

            StoreXmlFile(folderPath,
                BackgroundFeatureFileName,
                strFeature);

        }

        /// <summary>
        /// Read the product manifest.
        /// Return product manifest Xml
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public string LoadManifest(string productCode)
        {

            ProductsMap productsMap = new ProductsMap();

            if (!productsMap.GetProductIdFromCode(new XConfigOperationsWrapper(), productCode, out string productId))
                throw new ArgumentException(string.Format("Invalid product code: {0}.", productCode));

            // Build the file path.
            string storeName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "TRIAD\\Configs",
                        productId.ToLowerInvariant(), ManifestFileName);


            if (!File.Exists(storeName))
            {
                // A missing file is reported as ArgumentNullException, not FileNotFoundException.
                throw new ArgumentNullException("ProductManifet", "Product Manifest file is not found.");
            }
            // Load Product Manifest.
            XmlDocument doc = new XmlDocument();
            doc.Load(storeName);
            //Remove XML tag ?xml version\"1.0\" encoding=\"utf-8\"?
            return JsonConvert.SerializeXmlNode(doc.SelectSingleNode(ManifestName), Newtonsoft.Json.Formatting.None, true);
        }

        /// <summary>
        /// Read the background feature. Return feature Xml
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public string LoadFeature(string productCode)
        {
            ProductsMap productsMap = new ProductsMap();

            if (!productsMap.GetProductIdFromCode(new XConfigOperationsWrapper(), productCode, out string productId))
                throw new ArgumentException(string.Format("Invalid product code: {0}.", productCode));

            // Build the file path.
            string storeName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "TRIAD\\Configs",
                        productId.ToLowerInvariant(), BackgroundFeatureFileName));


            if (!File.Exists(storeName))
            {
                throw new ArgumentNullException(BackgroundFeatureName, "BackgroundFeature file is not found.");
            }
            // Load Background Feature.
            XmlDocument doc = new XmlDocument();
            doc.Load(storeName);
            //Remove XML tag ?xml version\"1.0\" encoding=\"utf-8\"?
            return JsonConvert.SerializeXmlNode(doc.SelectSingleNode(BackgroundFeatureName), Newtonsoft.Json.Formatting.None, true);
        }


        /// <summary>
        /// Store the xml string to xml file, if the folder does not exist, create it.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileName"></param>
        /// <param name="strXmlDoc"></param>
        private void StoreXmlFile(string folder, string fileName, string strXmlDoc)
        {
            string targetFile = Path.Combine(folder, fileName);

            if (!File.Exists(targetFile))
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(folder);
            }

            //convert XML string to XML doc
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXmlDoc);
            //Insert XML tag: <?xml version="1.0" encoding="UTF-8"?>
            XmlDeclaration xmlnode = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmlnode, root);
            xmlDoc.Save(targetFile);
        }
    }
}
