using System;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;
using System.Collections.Concurrent;
using Jalsalix.VersionSwitcher.ConfigOperations;
using Jalsalix.VersionSwitcher;
using System.Diagnostics;
using System.Reflection;

namespace Jalsalix.Utility
{
    [ComVisible(true)]
    public class VersionManager
    {
        private ConcurrentDictionary<string, VersionConfig> versionConfigs;

        public VersionManager()
        {
            versionConfigs = new ConcurrentDictionary<string, VersionConfig>();
        }
        public string GetVersion()
        {
            // Reports the file version resource of the assembly holding this class, not that of
            // the host process.
            FileVersionInfo myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return myFileVersionInfo.FileVersion;
        }

        private const string defaultVersion = "0.0.0.0";


        public string GetAvailableWebView2Version()
        {
            string webView2Version = defaultVersion;
            try
            {
                webView2Version = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("VersionManager.GetAvailableBrowserVersion failed", ex);
            }
            return webView2Version;
        }
        public string GetWebView2SdkVersion()
        {
            string webView2SdkVersion = defaultVersion;
            try
            {
                // This is the version of the WebView2 Core assembly as loaded, which can differ
                // from the runtime version reported by the method above.
                webView2SdkVersion = typeof(CoreWebView2Environment).Assembly.GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("VersionManager.GetWebViewSdkVersion failed", ex);
            }
            return webView2SdkVersion;
        }
        public void SetCurrentProductVersion(string productId, string version)
        {
            SetVersion(productId, version, ConfigProperty.Current);
        }

        public string GetCurrentProductVersion(string productId)
        {
            return GetVersion(productId, ConfigProperty.Current);
        }

        public void SetTargetProductVersion(string productId, string version)
        {
            SetVersion(productId, version, ConfigProperty.Target);
        }

        public string GetTargetProductVersion(string productId)
        {
            return GetVersion(productId, ConfigProperty.Target);
        }

        public void SetTargetToCurrent(string productId)
        {
            // Copies the stored Target value into Current for the same product, creating the
            // config first if none exists yet.
            var targetVersion = GetTargetProductVersion(productId);
            SetCurrentProductVersion(productId, targetVersion);
        }

        private void SetVersion(string productId, string version, ConfigProperty prop)
        {
            var versionConfig = GetVersionConfig(productId);
            versionConfig[prop] = version;
        }

        private string GetVersion(string productId, ConfigProperty prop)
        {
            var versionConfig = GetVersionConfig(productId);
            return versionConfig[prop];
        }

        private VersionConfig GetVersionConfig(string productId)
        {
            // GetOrAdd may run the factory more than once when threads race on a new id, but only
            // one VersionConfig is kept and returned to all of them; a null productId makes the
            // dictionary throw.
            return versionConfigs.GetOrAdd(productId, (key) => { return new VersionConfig(key, false, new XConfigOperationsWrapper(), null); });
        }
    }
}
