using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Management;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Detects Word bitness, click-to-run product ids and the highest installed Word version,
    /// reporting them as JSON.
    /// </summary>
    public class EnvironmentHelper
    {
        #region Const variables
        // Office application identifier used in licensing queries
        private const string officeAppId = "0ff1ce15-a989-479d-af46-f275c6370663";
        private readonly Version Win7Version = new Version(6, 1);
        /// <summary>
        /// Keys are registry version numbers as "major.0"; enumeration order decides which major
        /// GetInstalledOfficeVersion and FindHighestSearcherVersion test first.
        /// </summary>
        private Dictionary<string, string> KnownVersions = new Dictionary<string, string>
        {
            {"16.0", "2016"},
            { "15.0", "2013"},
            { "14.0", "2010"},
            { "12.0", "2007"},
            { "11.0", "2003"},
            { "10.0", "2002"},
            { "9.0", "2000"},
            { "8.0", "97"},
            { "7.0", "95"}
        };
        #endregion

        #region Properties
        public bool CheckIfWord64Bit
        {
            get
            {
                try
                {
                    // This reports the bitness of the current process, which matches Word only
                    // while this code runs inside Word's process.
                    return Environment.Is64BitProcess;
                }
                catch (Exception ex)
                {
                    LoggerFactory.GetLogger().LogError("There was a problem in getting word bitness", ex);
                    // A failure is reported as 64-bit.
                    return true; //by default
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns office version in json format
        /// </summary>
        public string GetOfficeVersion()
        {
            var version = new VersionInfo();
            version.WordBitness = CheckIfWord64Bit ? 64 : 32;
            version.ClickToRunIdent = GetOfficeClickAndRunIdent();
            // Must follow the click-to-run lookup, because version 16 is resolved from the
            // ProductReleaseIds text.
            version.WordVersion = FindHighestWordVersion(version.ClickToRunIdent); 

            return JsonConvert.SerializeObject(version);
        }


        /// <summary>
        /// Finds Highest word version using different mehtod. <br />
        /// CurVer -> Object searcher base on SoftwareLicensingProduct or OfficeSoftwareProtectionProduct(for win 7 or lower)
        /// </summary>
        /// <param name="click_and_run_ident"></param>
        /// <returns>returns installed word version</returns>
        private string FindHighestWordVersion(string click_and_run_ident)
        {
            try
            {
                var curVer = GetCurrentVersion();       //gettign installed word version from registry
                var levelRegistryVer = GetInstalledOfficeVersion();
                // The larger of CurVer and the Office registry level wins, e.g. CurVer 15 and a
                // Word key under 16.0 give 16.
                if (levelRegistryVer > curVer)
                    curVer = levelRegistryVer;

                var ctrVersion = GetVersionFromCTR(curVer, click_and_run_ident);

                //this means ctr version is Unkown
                if (ctrVersion.Equals("Unknown"))
                    return FindHighestSearcherVersion(GetOfficeFromObjectSearch());       //else get the installed word version from the licensing products

                return ctrVersion;

            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("There was a problem in FindHighestWordVersion method", ex);
            }

            // Any exception yields an empty version string rather than failing the JSON call.
            return string.Empty;
        }

        /// <summary>
        /// This method returns latest CTR version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="click_and_run_ident"></param>
        /// <returns>returns latest CTR version</returns>
        private string GetVersionFromCTR(int version,  string click_and_run_ident)
        {
            string wordVersion;

            // Zero, the fallback when neither registry lookup succeeds, is not a key, so it ends
            // up as "Unknown".
            if (version < 16)
            {
                // Check for word 95, 97, 2000, 2002, 2003, 2007, 2010
                try
                {
                    wordVersion = KnownVersions[string.Format("{0}.0", version)];                    
                }
                catch (Exception ex)
                {
                    LoggerFactory.GetLogger().LogError("There was a problem in GetVersionFromCTR method", ex);
                    wordVersion = "Unknown";
                }
            }
            else if (version == 16)
            {
                /* This block of code will get version specified under ProductReleaseIDs in registry.
                 * We are checking for O365, 2021, 2019 and 2016 and these will be denoted as 16.0 under version in registry */

                if (click_and_run_ident.Contains("O365"))
                    return "O365";
                if (click_and_run_ident.Contains("2021"))
                    return "2021";
                if (click_and_run_ident.Contains("2019"))
                    return "2019";
                if (click_and_run_ident.Contains("2016"))
                    return "2016";
                if (click_and_run_ident.Contains("WordRetail"))
                    return "2016";
                
                return "Unknown";
            }
            else
            {
                // Majors above 16 are returned as the bare number, e.g. 17 gives "17".
                wordVersion = version.ToString();
            }

            return wordVersion;

        }

        /// <summary>
        /// This methods finds Highest version of Office on the system. <br/>
        /// Highest version -> 2016 then 2013
        /// </summary>
        /// <param name="lst"></param>
        /// <returns>returns word version in string </returns>
        private string FindHighestSearcherVersion(List<string> lst)
        {
            // Checks run newest first so the highest licensed product wins; each is a substring
            // match against every product name.
            if (Check("O365", lst))
                return "O365";
            if (Check("2021", lst))
                return "2021";
            if (Check("2019", lst))
                return "2019";
            if (Check("Office 16", lst))
                return "2016";
            if (Check("Office 15", lst))
                return "2013";

            foreach (var key in KnownVersions.Keys)
            {
                try
                {
                    // Only the major part is searched, e.g. "14.0" searches for "14", which can
                    // match any name containing those digits.
                    if (Check(key.Split('.')[0], lst))
                        return KnownVersions[key];
                }
                catch (Exception ex)
                {
                    LoggerFactory.GetLogger().LogError("There was a problem to find dictionary item in FindHighestSearcherVersion method", ex);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks if there is any Set item which contains same string as version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="vList"></param>
        private bool Check(string version, List<string> vList)
        {
            // Empty names never count as a match; names read as null were stored as the text
            // "Null".
            return !string.IsNullOrEmpty(vList.Where(r => r.Contains(version)).FirstOrDefault());
        }

        /// <summary>
        /// Gets Current version from System registry
        /// </summary>
        private int GetCurrentVersion()
        {
            try
            {
                var strRegistry = Registry.GetValue("HKEY_CLASSES_ROOT\\Word.Application\\CurVer", "", null);
                // CurVer holds a ProgID like "Word.Application.16"; the third dot-separated part
                // is the major version. A missing key throws and falls back to 0.
                return Convert.ToInt32(strRegistry.ToString().Split('.')[2]);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("There was a problem to find CurVer registry value", ex);
            }

            return 0;
        }

        /// <summary>
        /// This method gets the Click and Run identification from registry 
        /// </summary>
        private string GetOfficeClickAndRunIdent()
        {
            string click_and_run_ident = String.Empty;
            try
            {
                // A 32-bit process reads the registry through the 32-bit view, so the 64-bit view
                // is tried explicitly first.
                if (!CheckIfWord64Bit)
                {
                    // Check first if there is a 64 bit version of Word installed
                    // this handles ClickToRun virtualization situations
                    try
                    {
                        var clickToRunKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                            .OpenSubKey("Software\\Microsoft\\Office\\ClickToRun\\Configuration");
                        if (clickToRunKey != null)
                        {
                            // Present if C2R is installed
                            var productReleaseIds = clickToRunKey.GetValue("ProductReleaseIds");

                            if (productReleaseIds != null)
                            {
                                click_and_run_ident = productReleaseIds.ToString();
                            }
                        }
                    }
                    catch
                    {
                        
                    }
                }

                // When the value is absent, ToString on the null result throws and the catch
                // leaves an empty id.
                if (String.IsNullOrEmpty(click_and_run_ident))
                {
                    // Full sub key does not exist on 32-bit Windows, use GetValue directly
                    click_and_run_ident= Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Office\\ClickToRun\\Configuration", "ProductReleaseIds", null).ToString();
                }     
            }
            catch(Exception ex)
            {
                LoggerFactory.GetLogger().LogError("There was a problem to find ClickToRun registry configuration", ex);
            }

            return click_and_run_ident;

        }


        /// <summary>
        /// This method gets the office version based on level in system registry
        /// </summary>
        /// <returns>returns office level as integer</returns>
        private int GetInstalledOfficeVersion()
        {
            foreach (var item in KnownVersions)
            {                
                try
                {
                    string officeKeyPath = String.Format(@"SOFTWARE\Microsoft\Office\{0}", item.Key);
                    string[] subKeyNames;
                    RegistryKey officeKey = Registry.LocalMachine.OpenSubKey(officeKeyPath);
                    subKeyNames = officeKey.GetSubKeyNames();
                    string searchValue = "Word";
                    // Matches a subkey whose name is a substring of "Word", e.g. "Word" itself;
                    // missing keys throw and that version is skipped.
                    bool existsInArray = subKeyNames.Any(searchValue.Contains);

                    if (existsInArray)
                        return Convert.ToInt32(item.Key.Split('.')[0]);
                }
                catch
                {
                }                
            }

            return 0;
        }

        /// <summary>
        /// Wrapper to back js
        /// </summary>
        public string GetOfficeProductNames()
        {
            return JsonConvert.SerializeObject(GetOfficeFromObjectSearch());
        }
        /// <summary>
        /// Loops through object searcher and find all Office installation
        /// </summary>
        private List<string> GetOfficeFromObjectSearch()
        {
            var productsList = new List<string>();

            try
            {
                string className;
                // Windows 7 and older expose Office licensing through a different WMI class.
                // Only major and minor are compared: Windows 7 reports a build number, e.g. 6.1.7601.
                if (new Version(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor) <= Win7Version)
                    className = "OfficeSoftwareProtectionProduct";
                else
                    className = "SoftwareLicensingProduct";

                // Only products with a partial product key, meaning installed keys, are listed.
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Name FROM " + className + " where ApplicationID=\"" + officeAppId + "\" AND PartialProductKey <> NULL AND PartialProductKey <> \"\""))
                {
                    foreach (ManagementObject mo in mos.Get())
                    {
                        productsList.Add(mo.Properties["Name"].Value?.ToString() ?? "Null");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("There was a problem in getting Office product names", ex);
            }           

            return productsList;
        }

    }
}
