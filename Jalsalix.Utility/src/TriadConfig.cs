/*
 * Loads a per-user XML settings file from LocalApplicationData\TRIAD and exposes its values as
 * typed properties. The constructor copies the file from the installation's Configs folder when it
 * is missing, and when it cannot be parsed it moves the broken file aside and copies a fresh one
 * over it before loading again. Each getter reads the document in memory through an XPath, falling
 * back to a default, while each setter changes an existing node and saves the whole file at once.
 * Environment URLs are read into a dictionary only once, at construction, and GetWebView2Folder
 * hands each process a WebView2 data folder, shared or copied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Jalsalix.Utility
{
    public class TriadConfig : ITriadConfig
    {
        /// <summary>
        /// Creating this logger touches LoggerFactory, so its static constructor configures log4net
        /// before the first TriadConfig is built.
        /// </summary>
        private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(TriadConfig));
        private string configurationFolder;
        private string configurationPath;
        private XmlDocument xmlDocument;
        const string triadConfig = "TriadConfig.xml";

        /// <summary>
        /// If the file is missing at both locations, the first Load throws, the backup and copy
        /// only log errors, and the second Load throws out of the constructor.
        /// </summary>
        public TriadConfig()
        {
            configurationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD");
            configurationPath = Path.Combine(configurationFolder, triadConfig);

            if (!File.Exists(configurationPath))
            {
                s_logger.LogWarn(nameof(TriadConfig), "The config file could not be found " + configurationPath + ". Try find config file at JALSALIX installation folder.");
                // This call is not guarded, so an exception from creating the folder or copying
                // the file ends the constructor.
                CopyConfigFromInstallFolder();
            }

            xmlDocument = new XmlDocument();

            try
            {
                xmlDocument.Load(configurationPath);
            }
            catch (Exception ex)
            {
                s_logger.LogError("An error occurred while loading config from  '" + configurationPath + "'", ex);
                // The broken file is moved away before the copy; overwrite is still passed in case
                // the move failed and the file is still there.
                SaveConfigBackup();
                s_logger.LogWarn(nameof(TriadConfig), "Try to copy config from install folder and load.");
                CopyConfigFromInstallFolder(overwrite: true);
                // This second attempt is not caught, so a copied file that also fails to load
                // stops construction.
                xmlDocument.Load(configurationPath);
            }

            ReadTriadUrls();
            s_logger.LogInfo(nameof(TriadConfig), "The config file is found and loaded " + configurationPath + ".");
        }

        private void SaveConfigBackup()
        {
            try
            {
                // The timestamp uses dots in the time part because colons are not allowed in
                // Windows file names.
                string outputPath = Path.Combine(configurationFolder, "TriadConfig " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ".xml.bak");
                File.Move(configurationPath, outputPath);
            }
            catch (Exception ex)
            {
                s_logger.LogError("Failed to make config backup", ex);
            }
        }

        private void CopyConfigFromInstallFolder(bool overwrite = false)
        {
            string installFolder;
            // The install folder is the directory of this assembly's CodeBase, unescaped so
            // characters such as %20 become real spaces.
            installFolder = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Path));
            string existingConfigPath = Path.Combine(installFolder, "Configs", triadConfig);

            if (File.Exists(existingConfigPath))
            {
                s_logger.LogInfo(nameof(TriadConfig), "The config file is found " + existingConfigPath + ".");
                Directory.CreateDirectory(configurationFolder);
                // With overwrite false, File.Copy throws if the destination already exists.
                File.Copy(existingConfigPath, configurationPath, overwrite);
            }
            else
            {
                s_logger.LogError(nameof(TriadConfig), "The config file could not be not found " + existingConfigPath + ".");
            }
        }

        #region Configuration methods
        public bool ShowEnvironmentSetter
        {
            // bool.TryParse accepts "true" or "false" in any letter case; any other value or a
            // missing attribute gives false.
            get { return ReadBoolNodeValue("/settings/environment/@showSetter", false); }
            set { WriteBoolNodeValue("/settings/environment/@showSetter", value); }
        }

        public string CurrentEnvironment
        {
            get
            {
                try { return ReadNodeValue("/settings/environment/@defaultEnvironment"); }
                catch (Exception) { return "prod"; }
            }
            set { WriteNodeValue("/settings/environment/@defaultEnvironment", value); }
        }

        /// <summary>
        /// Filled once in the constructor, so later edits to the file do not change these URLs.
        /// </summary>
        public Dictionary<string, string> TriadURLs { get; private set; }

        public int Scale
        {
            get
            {
                int value;

                // A missing node or a non-integer value gives 100.
                if (int.TryParse(ReadNodeValue("/settings/container/scale"), out value))
                {
                    return value;
                }

                return 100;
            }
            set { WriteNodeValue("/settings/container/scale", value.ToString()); }
        }

        public int Width
        {
            get
            {
                int value;
                if (int.TryParse(ReadNodeValue("/settings/container/width"), out value))
                {
                    return value;
                }

                // A missing node or a non-integer value gives 400.
                return 400;
            }
            set { WriteNodeValue("/settings/container/width", value.ToString()); }
        }

        public bool OneLog
        {
            get { return ReadBoolNodeValue("/settings/integration/onelog", false); }
            set { WriteBoolNodeValue("/settings/integration/onelog", value); }
        }

        public bool ResearchMonitor
        {
            get { return ReadBoolNodeValue("/settings/integration/researchmonitor", false); }
            set { WriteBoolNodeValue("/settings/integration/researchmonitor", value); }
        }

        public string FirmUrl
        {
            get { return ReadNodeValue("/settings/integration/SAML/firmurl"); }
            set { WriteNodeValue("/settings/integration/SAML/firmurl", value); }
        }

        public string TargetQueryParamName
        {
            get { return ReadNodeValue("/settings/integration/SAML/targetQueryParamName"); }
            set { WriteNodeValue("/settings/integration/SAML/targetQueryParamName", value); }
        }
        public string GroupId
        {
            get { return ReadNodeValue("/settings/integration/SAML/groupid"); }
            set { WriteNodeValue("/settings/integration/SAML/groupid", value); }
        }

        public int DummiesNumber
        {
            get
            {
                // A blank value returns 10 directly; TryParse sets intValue to 0 on failure, hence
                // the explicit 10 below for unparsable text.
                int intValue = 10;
                string value = ReadNodeValue("/settings/products/@dummiesNumber");
                if (string.IsNullOrWhiteSpace(value))
                {
                    return intValue;
                }
                if (Int32.TryParse(value, out intValue))
                {
                    return intValue;
                }

                return 10;
            }
            set { WriteNodeValue("/settings/products/@dummiesNumber", value.ToString()); }
        }

        public bool ShowBackgroundSetter
        {
            get { return ReadBoolNodeValue("/settings/background/@showSetter", false); }
            set { WriteBoolNodeValue("/settings/background/@showSetter", value); }
        }

        public bool BackgroundMode
        {
            get
            {
                return false;
            }
            set { WriteNodeValue("/settings/background/mode", "false"); }
        }

        public bool WebView2Mode
        {
            get
            {
                bool value;
                if (bool.TryParse(ReadNodeValue("/settings/webView2Mode"), out value))
                {
                    return value;
                }

                return false;
            }
            // bool.ToString writes "True" or "False", unlike WriteBoolNodeValue which writes lower
            // case; both parse back the same.
            set { WriteNodeValue("/settings/webView2Mode", value.ToString()); }
        }

        public bool VisualIndication
        {
            get
            {
                bool value;
                if (bool.TryParse(ReadNodeValue("/settings/background/visualIndication"), out value))
                {
                    return value;
                }

                return false;
            }
            set { WriteNodeValue("/settings/background/visualIndication", value.ToString()); }
        }

        public string ConfigureProductCode
        {
            get {   return   ReadNodeValue("/settings/background/product"); }
            set {   WriteNodeValue("/settings/background/product",value); }
        }

        /// <summary>
        /// These legacy values have no setter and are read from the document on every access.
        /// </summary>
        public bool OverrideLegacyUrls => ReadBoolNodeValue("/settings/legacy/staticContent/@override", false);

        public string DealProofUrl => ReadNodeValue("/settings/legacy/staticContent/dealproof");

        public string LegacyDraftingAssistantUrl => ReadNodeValue("/settings/legacy/staticContent/drafting");

        public string LegacyStaticContentUrl => ReadNodeValue("/settings/legacy/staticContent/static");

        #endregion

        #region Read/Write Methods

        private string ReadNodeValue(string xpath)
        {
            try
            {
                // The XPath strings are absolute, so they are evaluated from the document root and
                // only match when the root element is settings.
                var node = xmlDocument.DocumentElement.SelectSingleNode(xpath);

                if (node == null)
                {
                    return string.Empty;
                }

                //Check if node is an attribute
                if (node.NodeType == XmlNodeType.Attribute)
                {
                    // An attribute yields its own value; an element yields the concatenated text
                    // of all its descendants.
                    return node.Value;
                }
                return node.InnerText;
            }
            catch (Exception ex)
            {
                // Errors such as an invalid XPath are logged and turned into an empty string, so
                // callers never see an exception from here.
                s_logger.LogError("An error occurred while retrieving '" + xpath + "' from config.", ex);
            }
            return string.Empty;
        }

        private void WriteNodeValue(string xpath, string value)
        {
            try
            {
                // Only existing nodes can be written: a missing node makes SelectSingleNode return
                // null, the NullReferenceException is logged and nothing is saved.
                xmlDocument.DocumentElement.SelectSingleNode(xpath).InnerText = value;
                // Every setter call saves the whole document, so setting several properties writes
                // the file several times.
                xmlDocument.Save(configurationPath);
            }
            catch (Exception ex)
            {
                s_logger.LogError("An error occurred while writing '" + value + "' to '" + xpath + "' in config.", ex);
            }
        }

        private bool ReadBoolNodeValue(string xpath, bool defaultValue)
        {
            try
            {
                bool value;
                // An empty or unparsable value gives defaultValue, e.g. "yes" returns the default.
                if (bool.TryParse(ReadNodeValue(xpath), out value))
                {
                    return value;
                }
                return defaultValue;
            }
            catch (Exception ex)
            {
                s_logger.LogError("An error occurred while retrieving '" + xpath + "' from config.", ex);
                return defaultValue;
            }
        }

        private void WriteBoolNodeValue(string xpath, bool value)
        {
            // Lower-cased so the file holds "true" or "false".
            WriteNodeValue(xpath, value.ToString().ToLowerInvariant());
        }

        private void ReadTriadUrls()
        {
            // Without an environment element, the map stays empty.
            var envNode = xmlDocument.DocumentElement.SelectSingleNode("/settings/environment");
            this.TriadURLs = new Dictionary<string, string>();

            if (envNode != null)
            {
                foreach (XmlNode node in envNode.ChildNodes)
                {
                    // Children without an env attribute or text (comments too) are skipped; a
                    // duplicate env value makes Add throw and stops the constructor.
                    string key = node.Attributes?["env"] != null ? node.Attributes["env"].InnerText : string.Empty;
                    string value = node.InnerText;

                    if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
                    {
                        // Each child's env attribute becomes the key and its text the URL.
                        this.TriadURLs.Add(key, value);
                    }
                }
            }
        }

        public string GetCurrentUrl()
        {
            // Throws KeyNotFoundException when the current environment has no URL, e.g. a missing
            // defaultEnvironment attribute reads as "" and "" is never added as a key.
            return this.TriadURLs[this.CurrentEnvironment];
        }

        /// <summary>
        /// The first process to find no lock file writes its process id there and uses the shared
        /// webView2 folder; the same process gets the shared folder again later. Any other process
        /// gets webView2_PID plus its id, a copy of the shared folder without the Cache and Code
        /// Cache folders under EBWebView\Default. This method never deletes the lock file.
        /// </summary>
        public string GetWebView2Folder()
        {
            string triadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD");
            string oldFolderPath = Path.Combine(triadFolder, "webView2");
            string lockPath = triadFolder + "\\webView2Lock";
            string oldWebFolderPath = oldFolderPath + "\\EBWebView\\Default\\";
            int processId = Process.GetCurrentProcess().Id;
            string newFolderPath = oldFolderPath + "_PID" + processId.ToString();
            if (!File.Exists(lockPath))
            {
                try
                {
                    // If writing the lock fails, the shared folder is still returned.
                    File.AppendAllText(lockPath, processId.ToString());
                }
                catch (Exception ex)
                {
                    s_logger.LogError("Failed to append webView2Lock", ex);
                }
                return oldFolderPath;
            }
            try
            {
                // An unreadable or non-numeric lock leaves alreadyUsedSession at 0, so the caller
                // is treated as another process and gets a copy.
                int.TryParse(File.ReadAllText(lockPath), out var alreadyUsedSession);
                if (alreadyUsedSession > 0 && alreadyUsedSession == processId)
                {
                    return oldFolderPath;
                }
            }
            catch (Exception ex)
            {
                s_logger.LogError("Failed to read webView2Lock", ex);
            }
            try
            {
                // If the shared folder does not exist, this throws; the error is logged and the
                // new path is returned without being created.
                string[] directories = Directory.GetDirectories(oldFolderPath, "*", SearchOption.AllDirectories);
                foreach (string directory in directories)
                {
                    // StartsWith checks a prefix, so any folder under Default whose name begins
                    // with Cache, such as CacheStorage, is skipped too.
                    if (!directory.StartsWith(oldWebFolderPath + "Cache") && !directory.StartsWith(oldWebFolderPath + "Code Cache"))
                    {
                        // Swapping the folder name maps each path into the copy, e.g.
                        // TRIAD\webView2\EBWebView becomes TRIAD\webView2_PID1234\EBWebView.
                        Directory.CreateDirectory(directory.Replace(oldFolderPath, newFolderPath));
                    }
                }
                string[] files = Directory.GetFiles(oldFolderPath, "*.*", SearchOption.AllDirectories);
                foreach (string f in files)
                {
                    if (!f.StartsWith(oldWebFolderPath + "Cache") && !f.StartsWith(oldWebFolderPath + "Code Cache"))
                    {
                        // Overwrite is on, so a later process with the same id refreshes the files
                        // in an existing copy.
                        File.Copy(f, f.Replace(oldFolderPath, newFolderPath), overwrite: true);
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.LogError("Failed to copy webView2 folder", ex);
            }
            return newFolderPath;
        }
        #endregion
    }

}
