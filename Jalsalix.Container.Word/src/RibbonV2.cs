using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Office.Core;
using Microsoft.Web.WebView2.Core;
using Minerex.Utility;
using Jalsalix.Utility;

namespace Jalsalix.Container.Word
{
    /// <summary>
    /// The add-in's ribbon: a tab with the feature group holding one button per feature (the login
    /// and the products of FeaturesStorage, keyed by their ribbon ids). A click opens the feature in
    /// the active window's task pane.
    /// </summary>
    [ComVisible(true)]
    public class RibbonV2 : IRibbonExtensibility
    {
        public const string TabId = "tabJalsalix";
        public const string GroupId = "grpJalsalix";

        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(RibbonV2));
        private readonly IFeaturesStorage featuresStorage;
        private IRibbonUI ribbon;

        public RibbonV2(IFeaturesStorage featuresStorage)
        {
            this.featuresStorage = featuresStorage;
        }

        /// <summary>
        /// The ribbon XML: the feature group from FeatureGroup.ToRibbonXml with a button per
        /// feature, ordered by SortOrder.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            var section = new Section { Id = "secFeatures", GroupId = GroupId };
            foreach (var feature in featuresStorage.Features.Values.OrderBy(f => f.SortOrder))
            {
                section[feature.RibbonId] = feature;
            }
            var group = new FeatureGroup { Id = GroupId, Label = JalsalixMicrosoftAddin.AddinTitle };
            group[section.Id] = section;

            var buttons = new StringBuilder();
            foreach (var feature in section.Values.OrderBy(f => f.SortOrder))
            {
                buttons.AppendFormat("<button id=\"{0}\" label=\"{1}\" size=\"large\" screentip=\"{2}\" onAction=\"OnAction\" getVisible=\"GetVisibleEnable\" />",
                    SecurityElement.Escape(feature.RibbonId), SecurityElement.Escape(feature.Label), SecurityElement.Escape(feature.ScreenTip ?? feature.Label));
            }
            string groupXml = group.ToRibbonXml();
            groupXml = groupXml.Insert(groupXml.Length - "</group>".Length, buttons.ToString());

            return "<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"Ribbon_Load\"><ribbon><tabs>" +
                   "<tab id=\"" + TabId + "\" label=\"" + SecurityElement.Escape(JalsalixMicrosoftAddin.AddinTitle) + "\">" + groupXml + "</tab>" +
                   "</tabs></ribbon></customUI>";
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        /// <summary>
        /// Rebuilds the ribbon's controls after the features changed.
        /// </summary>
        public void Invalidate()
        {
            ribbon?.Invalidate();
        }

        /// <summary>
        /// Brings the add-in's tab to the front.
        /// </summary>
        public void ActivateTab()
        {
            ribbon?.ActivateTab(TabId);
        }

        /// <summary>
        /// A feature's button shows when the feature is visible; other controls always show.
        /// </summary>
        public bool GetVisibleEnable(IRibbonControl control)
        {
            var feature = featuresStorage.GetFeatureByRibbonId(control.Id);
            return feature == null || feature.Visible;
        }

        /// <summary>
        /// Opens the clicked feature in the active window's pane; the login button opens the login.
        /// </summary>
        public void OnAction(IRibbonControl control)
        {
            logger.LogInfo(nameof(OnAction), "Clicked " + control.Id + ".");
            var feature = featuresStorage.GetFeatureByRibbonId(control.Id);
            if (feature == null)
            {
                logger.LogWarn(nameof(OnAction), "No feature for the ribbon id " + control.Id + ".");
                return;
            }

            Globals.ThisAddIn.ShowJalsalixAddin(feature.SiteUri, feature, JalsalixLocator.Get<IDockable>(), JalsalixLocator.Get<IDocOpenEventSetter>(),
                signOnCompleteCallback: null, showContainer: true, isLogin: control.Id == ThisAddIn.LoginRibbonId)
                .ContinueWith(task => logger.LogError(nameof(OnAction), "Failed to open " + control.Id + ".", null, task.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Whether the WebView2 runtime is installed; false where it can't be found.
        /// </summary>
        public bool IsWebView2VersionInstalled()
        {
            try
            {
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch (Exception ex)
            {
                logger.LogWarn(nameof(IsWebView2VersionInstalled), "The WebView2 runtime was not found.", null, ex);
                return false;
            }
        }
    }
}
