/*
 * Keeps one boolean, whether to show the intro message, in an XML file in the shared settings
 * folder under common application data. The constructor creates the file with True when it is
 * missing and otherwise loads it. ShowIntroMessage reads the in-memory document, and each
 * assignment also saves the whole file. Errors are logged rather than thrown; after a failed load
 * the document is empty, so the property reads false and writes only log.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace Jalsalix.Utility
{
    public class IntroMessage
    {
        private const string SETTINGS = @"Minerex Calleria\TRIAD\Settings\";
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(IntroMessage));
        private string configurationFolder;
        private string configurationPath;
        private XmlDocument xmlDocument;

        // Settings
        private const string introMessage = "IntroMessage.xml";
        private const string introMessageElement = "<showIntroMessage>True</showIntroMessage>";

        public IntroMessage()
        {
            configurationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SETTINGS);
            configurationPath = Path.Combine(configurationFolder, introMessage);
            xmlDocument = new XmlDocument();
            // With a null resolver, external resources referenced by the file are not fetched.
            xmlDocument.XmlResolver = null;

            try
            {
                // On a first run the file gets a utf-8 declaration and a True element, so the
                // intro shows by default.
                if (!File.Exists(configurationPath))
                {
                    xmlDocument.LoadXml(introMessageElement);

                    // Create a new XmlDeclaration and then add it to the document.
                    XmlDeclaration xmldecl;
                    xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);

                    // Add the new node to the document.
                    XmlElement root = xmlDocument.DocumentElement;
                    xmlDocument.InsertBefore(xmldecl, root);
                    // The shared settings folder may not exist yet on a first run.
                    Directory.CreateDirectory(configurationFolder);
                    xmlDocument.Save(configurationPath);
                }
                else
                {
                    xmlDocument.Load(configurationPath);
                }
            }
            catch (Exception ex)
            {
                // Swallowed so construction never fails; later reads return false and writes are
                // logged as errors.
                logger.LogError(string.Format("An error occurred while loading file '{0}'", configurationPath), ex);
            }
        }

        public Boolean ShowIntroMessage
        {
            get
            {
                Boolean value;
                // The absolute XPath '/showIntroMessage' selects the root element itself. TryParse
                // accepts 'True' or 'False' in any case with surrounding spaces, and anything else
                // reads as false.
                if (Boolean.TryParse(ReadNodeValue("/showIntroMessage"), out value))
                {
                    return value;
                }

                return false;
            }
            set
            {
                // Boolean.ToString writes 'True' or 'False', which the getter parses back.
                WriteNodeValue("/showIntroMessage", value.ToString());
            }
        }

        private string ReadNodeValue(string xpath)
        {
            try
            {
                XmlNode xmlElement = xmlDocument.DocumentElement.SelectSingleNode(xpath);
                
                // Return "" if the xml element doesn't exist
                if (xmlElement == null)
                    return String.Empty;

                // Attributes give their Value and elements their InnerText, so the helper serves
                // either kind of XPath.
                if (xmlElement.NodeType == XmlNodeType.Attribute)
                    return xmlElement.Value;
                else
                    return xmlElement.InnerText;
            }
            catch(Exception ex)
            {
                logger.LogError(string.Format("An error occurred while retrieving '{0}' from config.", xpath), ex);
            }

            return string.Empty;
        }

        private void WriteNodeValue(string xpath, string value)
        {
            try
            {
                // A missing node makes SelectSingleNode return null, and the resulting exception
                // is logged below. A document that never loaded fails the same way, since
                // DocumentElement is null.
                xmlDocument.DocumentElement.SelectSingleNode(xpath).InnerText = value;
                xmlDocument.Save(configurationPath);
            }
            catch(Exception ex)
            {
                logger.LogError(string.Format("An error occurred while writing '{0}' to '{1}' in config.", value, xpath), ex);
            }
        }
    }
}
