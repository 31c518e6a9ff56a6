using Microsoft.Win32;
using System;
using System.Linq;

namespace Jalsalix.Utility
{
    public class RegistryManager : IRegistryManager
    {
        private const string MS_IE_STYLES_RELATIVE_PATH = @"Software\Microsoft\Internet Explorer\Styles";
        private const string MAX_SCRIPT_STATEMENTS_NAME = "MaxScriptStatements";
        private const string MAX_SCRIPT_STATEMENTS_BACKUP_NAME = "MaxScriptStatements_BACKUP";
        private const uint RESERVED_SCRIPT_LIMIT_FOR_DA = 0xBEEF4DADu;
        private const string MS_OFFICE_RELATIVE_PATH = @"SOFTWARE\Microsoft\Office\";
        private const string WORD_TOA = @"\Word\Table of Authorities Categories";
        private const string adobeKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Ext\Settings\{CA8A9780-280D-11CF-A24D-444553540000}";
        private const string triadKey = @"SOFTWARE\Minerex West\JALSALIX";

        private void SetBrowserFeatureControlKey(string feature, string appName, uint value)
        {
            // HKCU\Software is shared by the 32-bit and 64-bit views, so no WOW6432Node is used.
            string FBrowserPath = @"Software\";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FBrowserPath + @"Microsoft\Internet Explorer\Main\FeatureControl\" + feature,
                RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // Stored as a DWORD keyed by the process name, so each application gets its own
                // value under the feature key.
                key.SetValue(appName, value, RegistryValueKind.DWord);
            }
        }

        public void SetLegacyJavascriptEngine(UseLegacyJavaScriptEngine useLegacyJScriptEngine, string applicationName)
        {
            string FBrowserPath = @"Software\";
            // Uses the same path as SetBrowserFeatureControlKey, so both settings land in the same
            // registry view.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FBrowserPath + @"Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_USE_LEGACY_JSCRIPT\",
                RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue(applicationName, (uint)useLegacyJScriptEngine, RegistryValueKind.DWord);
            }
        }

        public void SetBrowserEmulationValue(BrowserEmulationType browserEmulationType, string applicationName)
        {
            // The enum's numeric value is the DWORD that is stored, so enum members must keep
            // their exact numbers.
            this.SetBrowserFeatureControlKey("FEATURE_BROWSER_EMULATION", applicationName, (uint)browserEmulationType);
        }

        public void SetToaCategories(string version)
        {
            // Each entry is comma-separated hex bytes. The array order decides the number in each
            // "Category N" value name.
            string[] categories = new string[15] {"46,00,65,00,64,00,65,00,72,00,61,00,6c,00,20,00,43,00,61,00,73,00,65,00,73,00,00,00",
            "53,00,74,00,61,00,74,00,65,00,20,00,43,00,61,00,73,00,65,00,73,00,00,00",
            "43,00,61,00,73,00,65,00,73,00,00,00",
            "46,00,65,00,64,00,65,00,72,00,61,00,6c,00,20,00,53,00,74,00,61,00,74,00,75,00,74,00,65,00,73,00,00,00",
            "53,00,74,00,61,00,74,00,65,00,20,00,53,00,74,00,61,00,74,00,75,00,74,00,65,00,73,00,00,00",
            "53,00,74,00,61,00,74,00,75,00,74,00,65,00,73,00,00,00",
            "46,00,65,00,64,00,65,00,72,00,61,00,6c,00,20,00,52,00,75,00,6c,00,65,00,73,00,00,00",
            "53,00,74,00,61,00,74,00,65,00,20,00,52,00,75,00,6c,00,65,00,73,00,00,00",
            "52,00,75,00,6c,00,65,00,73,00,00,00",
            "46,00,65,00,64,00,65,00,72,00,61,00,6c,00,20,00,52,00,65,00,67,00,75,00,6c,00,61,00,74,00,69,00,6f,00,6e,00,73,00,00,00",
            "53,00,74,00,61,00,74,00,65,00,20,00,52,00,65,00,67,00,75,00,6c,00,61,00,74,00,69,00,6f,00,6e,00,73,00,00,00",
            "52,00,65,00,67,00,75,00,6c,00,61,00,74,00,69,00,6f,00,6e,00,73,00,00,00",
            "4f,00,74,00,68,00,65,00,72,00,20,00,41,00,75,00,74,00,68,00,6f,00,72,00,69,00,74,00,69,00,65,00,73,00,00,00",
            "41,00,64,00,6d,00,69,00,6e,00,69,00,73,00,74,00,72,00,61,00,74,00,69,00,76,00,65,00,20,00,52,00,65,00,70,00,6f,00,72,00,74,00,73,00,20,00,26,00,20,00,44,00,65,00,63,00,69,00,73,00,69,00,6f,00,6e,00,73,00,00,00",
            "53,00,65,00,63,00,6f,00,6e,00,64,00,61,00,72,00,79,00,20,00,53,00,6f,00,75,00,72,00,63,00,65,00,73,00,00,00"};

            this.addToaCategories(categories, version);
        }

        private void addToaCategories(string[] Categories, string version)
        {
            try
            {
                // The version is spliced into the Office path, e.g. "14.0" gives
                // SOFTWARE\Microsoft\Office\14.0\Word\Table of Authorities Categories.
                using (RegistryKey toaRegKey = Registry.CurrentUser.CreateSubKey(MS_OFFICE_RELATIVE_PATH + version + WORD_TOA,
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // Category numbering starts at 1, not 0.
                    int i = 1;

                    // If the key could not be created the filter removes every entry, so nothing
                    // is written and no null access happens.
                    foreach (string category in Categories.Where(category => toaRegKey != null))
                    {
                        // Names carry a leading backspace character except for versions 12.0 and
                        // 14.0, where it is trimmed off.
                        var registryName = "\b" + "Category " + i.ToString();

                        if (version == "12.0" || version == "14.0")
                        {
                            toaRegKey.SetValue(registryName.Trim('\b'), hexToBytes(category), RegistryValueKind.Binary);
                        }
                        else
                        {
                            toaRegKey.SetValue(registryName, hexToBytes(category), RegistryValueKind.Binary);
                        }                        
                        i++;
                    }
                }
            }
            catch { }
        }

        private static byte[] hexToBytes(string hex)
        {
            // Example: "0a,ff" becomes "0aff", which yields the bytes {0x0A, 0xFF}.
            hex = hex.Replace(",", ""); //remove the commas
            // An odd number of hex digits drops the final digit, because the length is halved with
            // integer division.
            byte[] byteArray = new byte[hex.Length / 2];
            for (int i = 0; i < byteArray.Length; i++)
            {
                byteArray[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return byteArray;
        }

        //Override the browser limit for script processing for expensive scripts encoountered in Editor when applicable
        public void SetLongRunningScriptLimitForIE()
        {
            try
            {
                //get script limit data, if it exists, save to backup, then set registry to reserved value for DA
                using (RegistryKey stylesKey = Registry.CurrentUser.CreateSubKey(MS_IE_STYLES_RELATIVE_PATH,
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // A missing value reads back as the reserved value, so a missing value and one
                    // already set by this code look the same.
                    object maxScript = stylesKey.GetValue(MAX_SCRIPT_STATEMENTS_NAME, unchecked((int)RESERVED_SCRIPT_LIMIT_FOR_DA));

                    //Back scriptLimit setting up before it's set to the DA reserved value
                    if (!(unchecked((int)RESERVED_SCRIPT_LIMIT_FOR_DA).Equals(maxScript)))
                    {
                        stylesKey.SetValue(MAX_SCRIPT_STATEMENTS_BACKUP_NAME, maxScript, RegistryValueKind.DWord);
                    }

                    // The constant is larger than int.MaxValue, so an unchecked cast is needed to
                    // store its bit pattern as a DWORD.
                    stylesKey.SetValue(MAX_SCRIPT_STATEMENTS_NAME, unchecked((int)RESERVED_SCRIPT_LIMIT_FOR_DA), RegistryValueKind.DWord);
                }
            }
            catch { } //it's ok if we fail to write this.  IE will use default if we can't set registry keys
        }

        //Restore the long running script value in IE back to what it was before DA started
        public void RestoreLongRunningScriptLimitForIE()
        {
            try
            {
                using (RegistryKey stylesKey = Registry.CurrentUser.CreateSubKey(MS_IE_STYLES_RELATIVE_PATH,
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // No backup reads as the reserved value, which sends control to the delete
                    // branch.
                    object maxScript = stylesKey.GetValue(MAX_SCRIPT_STATEMENTS_BACKUP_NAME, unchecked((int)RESERVED_SCRIPT_LIMIT_FOR_DA));

                    if (!(unchecked((int)RESERVED_SCRIPT_LIMIT_FOR_DA).Equals(maxScript)))
                    {
                        //Restore pre-DA limit , clear DA reserved value from backup
                        stylesKey.SetValue(MAX_SCRIPT_STATEMENTS_NAME, maxScript, RegistryValueKind.DWord);
                        // The backup is removed after restoring so a later Set call takes a fresh
                        // backup.
                        stylesKey.DeleteValue(MAX_SCRIPT_STATEMENTS_BACKUP_NAME);
                    }
                    else
                    {
                        //remove the DA limit setting 
                        stylesKey.DeleteValue(MAX_SCRIPT_STATEMENTS_NAME);
                    }
                }
            }
            catch { } //fine if we fail to clean this up
        }

        /// <summary>
        /// Read the user registry to determine if the user has Word's compatibility mode
        /// turned on May need to extend this to check the previous version registry for 
        /// newer versions of word.
        /// </summary>
        public bool IsInCompatibilityMode(string wordVersion)
        {
            // this should return true when in compatibility mode
            using (RegistryKey hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            using (RegistryKey compatDpi = hkcu.OpenSubKey(string.Format(@"Software\Microsoft\Office\{0}\Word\Options", wordVersion)))
            {
                // When the value is missing or undefined, the default is on which is 1.  
                // When missing we would then NOT be in compatibility mode
                // When  0 the compatibility mode is on.  1 is off.
                return compatDpi != null && ((int)(compatDpi.GetValue("RenderForMonitorDpi", 1))) == 0;
            }
        }

        //Some WebBrowser objects inherit IE zone Flash setting based on the user toggling a security pref in the IE browser.
        //This can cause issues with the DA toast Flash ads for some users because their DA settings are then affected.
        //To combat this, disable flash for our apps with a registry key.
        public void AddAdobeDisableKeyForIE(string setBy)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                // The key is created only when absent, so a key that already exists, whoever set
                // it, is left as it is.
                if (!KeyExists(adobeKey, key))
                {
                    using (var regKey = key.CreateSubKey(adobeKey))
                    {
                        //setting these 3 values will disable flash for webbrowser components that inherit IE settings
                        regKey.SetValue("Flags", "00000001", RegistryValueKind.DWord);
                        regKey.SetValue("Version", "*", RegistryValueKind.String);
                        // SetBy records the owner. RemoveAdobeDisableKeyForIE deletes the key only
                        // for a matching owner.
                        regKey.SetValue("SetBy", setBy, RegistryValueKind.String);
                    }
                }
            } 
        }

        public void RemoveAdobeDisableKeyForIE(string setBy)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            using (var regKey = key.OpenSubKey(adobeKey, true))
            {
                if (regKey != null)
                {
                    var setby = regKey.GetValue("SetBy");
                    if (setby != null && setby.Equals(setBy))
                    {
                        // The whole subtree goes, and the false argument means no exception if it
                        // has already vanished.
                        key.DeleteSubKeyTree(adobeKey, false);
                    }
                }
            } 
        }
        //Method to check existence of a particular key.
        private bool KeyExists(string fullKeyPath, RegistryKey registryKey)
        {

            using (var key = registryKey.OpenSubKey(fullKeyPath, true)) //true for writability
            {
                if (key != null)
                { //key exists
                    return true;
                }
                else
                { //key not found
                    return false;
                }
            }
        }
    }
}
