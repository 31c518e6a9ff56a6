namespace Jalsalix.Utility
{
    /// <summary>
    /// Registry settings for the embedded browser and Word (implemented by RegistryManager).
    /// </summary>
    public interface IRegistryManager
    {
        void SetLongRunningScriptLimitForIE();

        void RestoreLongRunningScriptLimitForIE();

        bool IsInCompatibilityMode(string wordVersion);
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
        IE11 = 11000
    }
}
