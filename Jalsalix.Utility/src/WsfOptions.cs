/*
 * Exposes, to COM and to other application domains by reference, the product options read from XML
 * files in a shared data folder. Instances come only from Create, and each file becomes a
 * three-item list of LocationUrl, Name and Method text.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace Jalsalix.Utility
{
    [ComVisible(true)]
    public class WsfOptions : MarshalByRefObject
    {
        private WsfOptions()
        {

        }
        public static WsfOptions Create()
        {
            return new WsfOptions();
        }

        public ArrayList GetProductsOptionList()
        {
            var productOptionsList = new ArrayList();
            // Reads every *.Xml file in the machine-wide ProgramData folder
            // CyvaVio\Settings\Options.
            var directoryInfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "CyvaVio", "Settings", "Options"));
            // No options folder means no options.
            if (!directoryInfo.Exists)
            {
                return productOptionsList;
            }

            foreach (FileInfo file in directoryInfo.GetFiles("*.Xml"))
            {
                var productXml = new System.Xml.XmlDocument();
                // With no resolver, external DTDs and entities named in a file are not fetched
                // during Load.
                productXml.XmlResolver = null;
                productXml.Load(file.FullName);

                ArrayList productOptions = new ArrayList();
                // Only the first matching element of each tag is read; a missing tag yields null
                // from the indexer, and the resulting exception aborts the whole call, as a
                // malformed file does.
                productOptions.Add(productXml.GetElementsByTagName("LocationUrl")[0].InnerText);
                productOptions.Add(productXml.GetElementsByTagName("Name")[0].InnerText);
                productOptions.Add(productXml.GetElementsByTagName("Method")[0].InnerText);
                productOptionsList.Add(productOptions);
            }

            return productOptionsList;
        }
    }

   
}
