// Stand-in for the maker's legacy bridge (Minerex.West.JalsalixWsfBridge), which can't be had: the
// interfaces through which the container talks to the legacy (WSF) add-in, as the container's code uses
// them. The container implements them (see Jalsalix.Container.Word.Bootstrapper).
namespace Minerex.West.JalsalixWsfBridge
{
    /// <summary>What every legacy host bridge offers the container.</summary>
    public interface ILegacyInterop
    {
        /// <summary>Tells the legacy add-in that sign-on finished, passing back its callback context.</summary>
        void SignOnCompleteNotify(string callbackContext);
    }

    /// <summary>The legacy Word add-in's side of the bridge.</summary>
    public interface ILegacyWordInterop : ILegacyInterop
    {
        void ActivateToolbarFeature(string featureName, string subFeatureName, string productUrl, bool showLegacyContainer = false);
        void ActivateToolbarFeature(string featureName, string subFeatureName, string subFeatureItemName, string productUrl);
        void ActivateToolbarFeatureWithAccessControls(string featureName, string subFeatureName, string productUrl, string accessControls, bool showLegacyContainer = false);
        void ActivateToolbarFeatureWithAccessControls(string featureName, string subFeatureName, string subFeatureItemName, string productUrl, string accessControls);
        /// <summary>Hands the legacy add-in the object it calls back into the container through.</summary>
        void BootstrapReverseInterop(ILegacyReverseInterop reverseInterop);
        void OptionButtonClick();
        string ReadPreferenceConfigurationValue(string productName, string path, string key);
        string ReadPreferenceConfigurationEncryptedValue(string productName, string path, string key);
        void WritePreferenceConfigurationValue(string productName, string path, string key, string value);
        void WritePreferenceConfigurationEncryptedValue(string productName, string path, string key, string value);
        void ShowSideBar(bool show);
    }

    /// <summary>The container's side, called back by the legacy add-in (no member of it is called in this code).</summary>
    public interface ILegacyReverseInterop
    {
    }
}
