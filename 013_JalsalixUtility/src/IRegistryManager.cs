namespace Jalsalix.Utility
{
    /// <summary>
    /// Registry settings for the embedded browser and Word (implemented by RegistryManager).
    /// </summary>
    public interface IRegistryManager
    {
        void SetLegacyJavascriptEngine(UseLegacyJavaScriptEngine useLegacyJScriptEngine, string applicationName);

        void SetBrowserEmulationValue(BrowserEmulationType browserEmulationType, string applicationName);

        void SetToaCategories(string version);

        void SetLongRunningScriptLimitForIE();

        void RestoreLongRunningScriptLimitForIE();

        bool IsInCompatibilityMode(string wordVersion);

        void AddAdobeDisableKeyForIE(string setBy);

        void RemoveAdobeDisableKeyForIE(string setBy);
    }

    /// <summary>
    /// DWORD values of FEATURE_USE_LEGACY_JSCRIPT.
    /// </summary>
    public enum UseLegacyJavaScriptEngine : uint
    {
        No = 0,
        Yes = 1
    }

    /// <summary>
    /// DWORD values of FEATURE_BROWSER_EMULATION.
    /// </summary>
    public enum BrowserEmulationType : uint
    {
        IE7 = 7000,
        IE8 = 8000,
        IE8Standards = 8888,
        IE9 = 9000,
        IE9Standards = 9999,
        IE10 = 10000,
        IE10Standards = 10001,
        IE11 = 11000,
        IE11Edge = 11001
    }
}
