/*
 * Reads diagnostic information from the Windows registry and returns it as text. Two lookups each
 * read one named value from a fixed key under the local machine hive, and each returns an empty
 * string when the key or value is absent. The feature control report builds on a private walker.
 * The walker writes a key's name, then each chosen subkey with its values, and is called once per
 * hive and once per registry view. The shared default list decides which subkeys are included
 * unless all features are requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalsalix.Debugger
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Returns the stored Version value as text, or an empty string when either the key or the
        /// value does not exist.
        /// </summary>
        public static string GetTriadVersion()
        {
            var value = new StringBuilder();
            // On a 64-bit system the WOW6432Node prefix is used, so the lookup reads the 32-bit
            // registry view rather than the native one.
            var registryPortion = (Environment.Is64BitOperatingSystem) ? @"Software\WOW6432Node\" : @"Software\";
            var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey($"{registryPortion}\\Minerex Calleria\\TRIAD");
            if (registryKey != null)
            {
                var version = registryKey.GetValue("Version");
                if (version != null)
                {
                    value.Append(version);
                }
            }
            return value.ToString();
        }

        public static string GetTriadManifestPath()
        {
            var value = new StringBuilder();
            var registryPortion = (Environment.Is64BitOperatingSystem) ? @"Software\WOW6432Node\" : @"Software\";
            var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey($"{registryPortion}Microsoft\\Office\\Word\\Addins\\MinerexCalleriaDesktopFramework.Word");
            if (registryKey != null)
            {
                // Returns the Manifest value, or an empty string when the key or value is missing.
                var path = registryKey.GetValue("Manifest");
                if (path != null)
                {
                    value.Append(path);
                }
            }
            return value.ToString();
        }

        public static string GetBrowserFeatureControl(bool allFeatures = false)
        {
            var value = new StringBuilder();
            // The current user hive is reported first, then local machine, both in the native
            // view; AppendLine keeps the two blocks on separate lines.
            value.AppendLine(RegistryHelper.GetFeatureControls(string.Format("Software\\{0}", featureControlPath), true, allFeatures));
            value.Append(RegistryHelper.GetFeatureControls(string.Format("Software\\{0}", featureControlPath), false, allFeatures));
            // Only 64-bit systems have the separate WOW6432Node view, so its two reports are
            // appended after a blank separator line.
            if (Environment.Is64BitOperatingSystem)
            {
                value.AppendLine();
                value.AppendLine(RegistryHelper.GetFeatureControls(string.Format("Software\\WOW6432Node\\{0}", featureControlPath), true, allFeatures));
                value.Append(RegistryHelper.GetFeatureControls(string.Format("Software\\WOW6432Node\\{0}", featureControlPath), false, allFeatures));
            }
            return value.ToString();
        }

        /// <summary>
        /// Gets the feature controls.
        /// </summary>
        /// <param name="regPath">The reg path.</param>
        /// <param name="currentUser">if set to <c>true</c> [current user].</param>
        /// <param name="allFeatures">if set to <c>true</c> [all features].</param>
        /// <returns></returns>
        private static string GetFeatureControls(string regPath, bool currentUser = true, bool allFeatures = false)
        {
            var value = new StringBuilder();
            if (!string.IsNullOrEmpty(regPath))
            {
                // The currentUser flag selects the current user hive or the local machine hive; a
                // missing key leaves the result empty.
                var registryKey = (currentUser) ? Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath) : Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
                if (registryKey != null)
                {
                    value.AppendLine(registryKey.Name);
                    var subkeys = registryKey.GetSubKeyNames();
                    if (subkeys != null)
                    {
                        foreach (var key in subkeys)
                        {
                            // Subkey names are upper-cased before matching, so a subkey named
                            // feature_browser_emulation matches the FEATURE_BROWSER_EMULATION
                            // entry; allFeatures bypasses the filter entirely.
                            if (allFeatures || RegistryHelper.FeatureControlsDefault.Contains(key.ToUpper()))
                            {
                                value.AppendLine();
                                value.AppendLine(key);
                                var subKey = registryKey.OpenSubKey(key);
                                if (subKey != null)
                                {
                                    var valueNames = subKey.GetValueNames();
                                    if (valueNames != null)
                                    {
                                        foreach (var valueName in valueNames)
                                        {
                                            value.Append(valueName);
                                            // Each value is written as its name followed by ": "
                                            // and the data converted with ToString.
                                            var data = subKey.GetValue(valueName);
                                            if (data != null)
                                            {
                                                value.Append(": ");
                                                value.AppendLine(data.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// Relative path that GetBrowserFeatureControl joins under Software or
        /// Software\WOW6432Node.
        /// </summary>
        private const string featureControlPath = @"Microsoft\Internet Explorer\MAIN\FeatureControl";

        /// <summary>
        /// Uppercase names of the subkeys reported when allFeatures is false; matching against them
        /// depends on the upper-casing done in GetFeatureControls.
        /// </summary>
        public static readonly IList<string> FeatureControlsDefault = new List<string>(new string[]
        {
            "FEATURE_BROWSER_EMULATION",
            "FEATURE_USE_LEGACY_JSCRIPT",
            "FEATURE_USE_WINDOWEDSELECTCONTROL",
            "FEATURE_PROTOCOL_LOCKDOWN",
            "FEATURE_LOCALMACHINE_LOCKDOWN",
            "FEATURE_INTERNET_SHELL_FOLDERS",
            "FEATURE_OBJECT_CACHING"
        });
    }
}
