/*
 * Brings three settings files for a product into the local application data folder. Each file is
 * taken from the roaming application data folder or, failing that, from a legacy location.
 * CopySettings builds the three path triples, and CopyToLocal decides for each file whether to
 * replace the local copy by comparing existence and last-write times. A file is left alone when
 * the local copy is at least as new as both of its sources.
 */
using System;
using System.IO;
using System.Linq;

namespace Jalsalix.Utility
{
    public static class CopySettingsHelper
    {
        /// <summary>
        /// Copy every settings files from old location to local appdata folder
        /// </summary>
        public static void CopySettings(string productId)
        {
            // Local targets. The roaming paths below mirror them under ApplicationData, while the
            // legacy paths use an older folder layout and mix roaming and local roots.
            string prefPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD", "Settings", productId, "WSF", "West", "Container", "preferences.xml");
            string donotflaglistFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD", "Settings", productId, "DealProof", "Data", "DoNotFlagListGlobal.xml");
            string suppressFlagFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD", "Settings", productId, "DealProof", "Data", "SuppressFlagsGlobal.xml");

            string roamingPrefPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TRIAD", "Settings", productId, "WSF", "West", "Container", "preferences.xml");
            string roamingDonotflaglistFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TRIAD", "Settings", productId, "DealProof", "Data", "DoNotFlagListGlobal.xml");
            string roamingSuppressFlagFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TRIAD", "Settings", productId, "DealProof", "Data", "SuppressFlagsGlobal.xml");

            string prefPathLegacy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Minerex", "West", "Container", "preferences.xml");
            string donotflaglistFileLegacy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dealproof", "data", "DoNotFlagListGlobal.xml");
            string suppressFlagFileLegacy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dealproof", "data", "SuppressFlagsGlobal.xml");

            CopyToLocal(prefPath, roamingPrefPath, prefPathLegacy);
            CopyToLocal(donotflaglistFile, roamingDonotflaglistFile, donotflaglistFileLegacy);
            CopyToLocal(suppressFlagFile, roamingSuppressFlagFile, suppressFlagFileLegacy);
        }

        private static void CopyToLocal(string localPath, string roamingPath, string legacyPath)
        {
            // A source qualifies when it exists and the local file is missing or older; for
            // example, roaming written at 10:05 and local at 10:00 qualifies, but the reverse does
            // not.
            bool copyRoamingPath = File.Exists(roamingPath) && (!File.Exists(localPath) || File.GetLastWriteTime(roamingPath) > File.GetLastWriteTime(localPath));
            bool copyLegacyPath  = File.Exists(legacyPath)  && (!File.Exists(localPath) || File.GetLastWriteTime(legacyPath)  > File.GetLastWriteTime(localPath));

            string copyPath = null;

            // Roaming wins whenever it qualifies, even if the legacy file is newer; legacy is used
            // only when roaming does not qualify.
            if      (copyRoamingPath) { copyPath = roamingPath; }
            else if (copyLegacyPath)  { copyPath = legacyPath; }
            
            if (!string.IsNullOrEmpty(copyPath))
            {
                // Deleted first because File.Copy without the overwrite flag throws IOException
                // when the target exists.
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                string localPathLoc = Path.GetDirectoryName(localPath);
                if (!Directory.Exists(localPathLoc))
                {
                    // CreateDirectory creates every missing parent, so a first run can build the
                    // whole TRIAD, Settings, productId chain in one call.
                    Directory.CreateDirectory(localPathLoc);
                }

                File.Copy(copyPath, localPath);
            }
        }
    }
}
