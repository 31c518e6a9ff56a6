/*
 * Per-user settings as read/write properties, plus read-only URL values and two methods that
 * return a URL and a folder path.
 */
using System.Collections.Generic;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Per-user settings (implemented by TriadConfig).
    /// </summary>
    public interface ITriadConfig
    {
        bool ShowEnvironmentSetter { get; set; }

        string CurrentEnvironment { get; set; }

        /// <summary>
        /// The dictionary has only a getter, so callers can't replace it. The interface doesn't
        /// stop them from changing its entries, though.
        /// </summary>
        Dictionary<string, string> TriadURLs { get; }

        int Scale { get; set; }

        int Width { get; set; }

        bool OneLog { get; set; }

        bool ResearchMonitor { get; set; }

        string FirmUrl { get; set; }

        string TargetQueryParamName { get; set; }

        string GroupId { get; set; }

        int DummiesNumber { get; set; }

        bool ShowBackgroundSetter { get; set; }

        bool BackgroundMode { get; set; }

        bool WebView2Mode { get; set; }

        bool VisualIndication { get; set; }

        string ConfigureProductCode { get; set; }

        bool OverrideLegacyUrls { get; }

        string DealProofUrl { get; }

        string LegacyDraftingAssistantUrl { get; }

        string LegacyStaticContentUrl { get; }

        string GetCurrentUrl();

        string GetWebView2Folder();
    }
}
