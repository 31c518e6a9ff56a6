/*
 * Builds the JSON the script side reads as system information: the stored product files from the
 * located file store, plus one entry for the operating system version. The store is fetched once,
 * when each instance is created.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Minerex.Utility;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{

    public class TriadSystemInfo
    {
        private IFileStore store = JalsalixLocator.Get<IFileStore>();
        /// <summary>
        /// Function is called from Triad javascript side to get product information
        /// </summary>
        /// <returns>string json file with product information</returns>
        public string GetSystemInfo()
        {
            try
            {

                List<ProductInfo> info = store.GetStoredFiles();
                // Extra entry with an empty ProductId; Dlls holds a single "OSVersion: " line with
                // the text of Environment.OSVersion.
                ProductInfo system = new ProductInfo() 
                {
                    ProductId = string.Empty,
                    ProductName = "Computer Information",
                    ProductVersion = "n/a",
                    Dlls = new string[] {$"OSVersion: {Environment.OSVersion.ToString()}"}
                };

                // Appended last, so it follows every stored product in the serialized array.
                info.Add(system);
                return JsonConvert.SerializeObject(info);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("There was a problem getting system information", ex);
            }
            // Reached only after an exception is logged, so callers get an empty string rather
            // than an empty JSON array.
            return string.Empty;
        }

    }

    public class ProductInfo
    {
        public string ProductId { get;set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string[] Dlls { get; set; }
    }
}
