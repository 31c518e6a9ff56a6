/*
 * Exposes to script hosts a bridge that registers activators, feature entry points and
 * feature-deactivate callbacks, then drives them when a ribbon menu item is chosen. Activation
 * turns the menu name into a mapped feature key and calls the activator registered for the current
 * product. That activator gets a page URL and a callback object; when the callback fires, it runs
 * the feature registered under that key and passes it a FeatureInfo. InvokeLegacyFeature records
 * the active feature and runs the previous feature's deactivate callbacks. SetStaticContentPath
 * should run before RegisterLegacyActivator, because the latter publishes the URLs the former
 * sets. WebView2Mode in the config chooses between InvokeDispMethod on JsMethod and
 * WSFJSCallable.Call throughout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Utility;
using Task = System.Threading.Tasks.Task;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// Marked COM-visible so that its public members can be called from a COM client such as a
    /// hosted script engine.
    /// </summary>
    [ComVisible(true)]
    public class WSFLegacyFeatureController
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(WSFLegacyFeatureController));

        private ITriadConfig config;
        private IDockable dockable;
        private WindowRibbonWorker windowRibbonWorker;
        private IObjectLibrary objectLibrary;

        /// <summary>
        /// Payload handed to a feature entry point. As built here, Hidden is always false and
        /// PrevFeatureName is always empty.
        /// </summary>
        public class FeatureInfo
        {
            public string ProductUrl;
            public bool Hidden;
            public string AccessControls;
            public string PrevFeatureName;
            public string FeatureName;
        }

        /// <summary>
        /// Stays null until the first InvokeLegacyFeature call; it is compared there to detect a
        /// switch of feature.
        /// </summary>
        private string currentFeature;
        /// <summary>
        /// Keyed by windowRibbonWorker.CurrentProductId, so each product holds one activator and
        /// registering again replaces it.
        /// </summary>
        private Dictionary<string, WSFJSCallable> activators;
        /// <summary>
        /// Keyed by the "featureName:mappedName" strings that activation builds, so registered
        /// names must use that same form to be found.
        /// </summary>
        private Dictionary<string,WSFJSCallable> featureList;
        /// <summary>
        /// Maps a feature name to its deactivate callbacks, each keyed by the GUID string returned
        /// when it was added.
        /// </summary>
        private Dictionary<string, Dictionary<string, WSFJSCallable>> featureCallbacks;

        public string ActivatingBaseUri { get; private set; }

        /// <summary>
        /// All three stay null until SetStaticContentPath runs.
        /// </summary>
        public string DealproofUrl         { get; private set; }
        public string DraftinAssistantUrl  { get; private set; }
        public string StaticContentUrl     { get; private set; }

        /// <summary>
        /// Turns a menu name (a subfeature name, or "subfeature:item") into the name that feature
        /// registrations use. Many entries map to themselves, yet every menu name still needs an
        /// entry here.
        /// </summary>
        private Dictionary<string, string> featureNameMap = new Dictionary<string, string>()
        {
            {"InsertCitationLinks", "InsertCitationLinks"},
            {"InsertCitationLinksAndFlags", "InsertCitationLinksAndFlags"},
            {"UpdateFlags", "UpdateFlags"},
            {"HideShowCitationLinks", "HideShowCitationLinks"},
            {"RemoveCitationLinks", "RemoveCitationLinks"},
            {"Monitor", "Monitor"},
            {"LaunchAdminTool", "LaunchAdminTool"},
            {"LocalDocsCiteSearch", "LocalDocsCiteSearch"},
            {"OpenOptions", "OpenOptions"},
			{"SampleDocs", "WEST_Drafting_OpenApp"},
			{"WEST_Drafting_LaunchWestlawSearch", "WEST_Drafting_LaunchWestlawSearch"},
            {"Validate Doc Formatting", "WEST_Drafting_ValidateFormatting"},
			{"Locate Authority", "WEST_Drafting_LocateAuthority"},
            {"WEST_Drafting_AuthorityCompiler", "WEST_Drafting_AuthorityCompiler"},
			{"WEST_Drafting_FirmCentral", "WEST_Drafting_FirmCentral"},
			{"WEST_Drafting_Concourse", "WEST_Drafting_Concourse"},
			{"WEST_drafting_OpenWestCheck", "WEST_drafting_OpenWestCheck"},
			{"WEST_Drafting_Help", "WEST_Drafting_Help"},
			{"WEST_Drafting_CiteFormatting", "WEST_Drafting_CiteFormatting"},
            {"Deal Proof", "WEST_drafting_OpenDealProof"},
            {"Case Notebook", "WEST_drafting_OpenCNB"},
            {"WEST_Drafting_PracticalLaw", "WEST_Drafting_PracticalLaw"},

            {"Search Westlaw:Search Briefs", "WEST_Drafting_WLSearchBriefs"},
            {"Search Westlaw:Search Trial Court Documents", "WEST_Drafting_WLSearchMotions"},
            {"Search Westlaw:Search Cases", "WEST_Drafting_WLSearchCases"},
            {"Search Westlaw:Search Statutes", "WEST_Drafting_WLSearchStatutes"},
            {"Search Westlaw:Search KeyRules", "WEST_Drafting_WLSearchKeyRules"},
            {"Search Westlaw:Search with Form Finder", "WEST_Drafting_WLSearchFormfinder"},
            {"Search Westlaw:Search Sample Agreements", "WEST_Drafting_WLSearchModelDocs"},
            {"Search Westlaw:Link to Sample Agreements on WestlawNext", "WEST_Drafting_WLSearchModelDocCategories"},
            {"Search West km:Litigation", "WEST_Drafting_WestKMLitigation"},
            {"Search West km:Transactions", "WEST_Drafting_WestKMTransactional"}
        };

        public WSFLegacyFeatureController(ITriadConfig config, IDockable dockable, WindowRibbonWorker windowRibbonWorker, IObjectLibrary objectLibrary)
        {
            this.config = config;
            this.dockable = dockable;
            this.windowRibbonWorker = windowRibbonWorker;
            this.objectLibrary = objectLibrary;

            featureList = new Dictionary<string, WSFJSCallable>();
            featureCallbacks = new Dictionary<string, Dictionary<string, WSFJSCallable>>();
            activators = new Dictionary<string, WSFJSCallable>();
        }

        /// <summary>
        /// The arguments are stored first. When OverrideLegacyUrls is set, each config URL that is
        /// neither null nor empty replaces its own value independently of the others.
        /// </summary>
        public void SetStaticContentPath(string dealproof, string draftingAssistant, string staticContent)
        {
            DealproofUrl = dealproof;
            DraftinAssistantUrl = draftingAssistant;
            StaticContentUrl = staticContent;
            if (config.OverrideLegacyUrls)
            {
                string dealProofUrl = config.DealProofUrl;
                if (!string.IsNullOrEmpty(dealProofUrl))
                {
                    DealproofUrl = dealProofUrl;
                }

                string draftingAssistantUrl = config.LegacyDraftingAssistantUrl;
                if (!string.IsNullOrEmpty(draftingAssistantUrl))
                {
                    DraftinAssistantUrl = draftingAssistantUrl;
                }

                string staticContentUrl = config.LegacyStaticContentUrl;
                if (!string.IsNullOrEmpty(staticContentUrl))
                {
                    StaticContentUrl = staticContentUrl;
                }
            }
        }

        /// <summary>
        /// Adds or replaces the entry, so the last registration for a name wins.
        /// </summary>
        public void RegisterLegacyFeature(string name, object o, string docId)
        {
            if (!featureList.ContainsKey(name))
            {
                featureList.Add(name, new WSFJSCallable(o));
            }
            else
            {
                featureList[name] = new WSFJSCallable(o);
            }
        }

        /// <summary>
        /// Stores the activator for the current product, then publishes the assistant URL, the
        /// static content URL and the base URI to the object library under that product id. If
        /// SetStaticContentPath has not run, the two URLs published are null.
        /// </summary>
        public void RegisterLegacyActivator(object callable, object method, string activatingUri)
        {
            try
            {
                string productId = windowRibbonWorker.CurrentProductId;
                activators[productId] = new WSFJSCallable(callable, method);

                // The activator is already stored at this point, so a null or relative URI throws
                // here, leaving it registered with nothing published. The error is logged and
                // rethrown.
                Uri activatingBaseUri = new Uri(activatingUri);
                ActivatingBaseUri = activatingBaseUri.GetLeftPart(UriPartial.Authority);
                objectLibrary.SetAppDomainsData(productId, "DA_DraftingAssistantUrl", DraftinAssistantUrl);
                objectLibrary.SetAppDomainsData(productId, "DA_StaticContentUrl", StaticContentUrl);
                objectLibrary.SetAppDomainsData(productId, "DA_URL", ActivatingBaseUri);
            }
            catch (Exception e)
            {
                logger.LogError("RegisterLegacyActivator", e);
                throw e;
            }
        }

        /// <summary>
        /// Calling again with the current name does nothing. Otherwise the previous feature's
        /// deactivate callbacks run before the new name is recorded; on the very first call there
        /// is no previous feature, so the name is just recorded.
        /// </summary>
        public void InvokeLegacyFeature(string name, string docId)
        {
            if (currentFeature == name)
            {
                //do not invoke callbacks if we are in loop
                return;
            }
            else if (currentFeature != null)
            {
                // If a callback throws, the exception leaves this method before currentFeature is
                // updated, so the old feature stays current.
                InvokeFeatureDeactivateCallbacks(currentFeature);
            }

            currentFeature = name;
        }

        /// <summary>
        /// Removing an unknown feature or id does nothing.
        /// </summary>
        public void RemoveFeatureDeactivateCallback(string featureName, string id)
        {
            if(featureCallbacks.ContainsKey(featureName))
            { 
                featureCallbacks[featureName].Remove(id);
            }
        }

        /// <summary>
        /// Creates the inner map on first use. The returned GUID, in hyphenated "D" form, is the
        /// only handle that RemoveFeatureDeactivateCallback accepts.
        /// </summary>
        public string AddFeatureDeactivateCallback(string featureName, object o)
        {
            if (!featureCallbacks.ContainsKey(featureName))
            {
                featureCallbacks.Add(featureName, new Dictionary<string, WSFJSCallable>());
            }
            var id = Guid.NewGuid().ToString("D");
            featureCallbacks[featureName].Add(id, new WSFJSCallable(o));
            return id;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and passes no arguments in either mode.
        /// </summary>
        private void InvokeFeatureDeactivateCallbacks(string featureName)
        {
            if(featureCallbacks.ContainsKey(featureName))
            { 
                // A copy is enumerated, so a callback may add or remove a callback for this same
                // feature; the callbacks present when this started all run.
                foreach(WSFJSCallable callback in new List<WSFJSCallable>(featureCallbacks[featureName].Values))
                {
                    if(config.WebView2Mode)
                    {
                        InvokeMemberHelper.InvokeDispMethod(callback.JsMethod, null, null);
                    }
                    else
                    {
                        callback.Call();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null until InvokeLegacyFeature has been called.
        /// </summary>
        public string GetActiveFeature()
        {
            return currentFeature;
        }

        public void ActivateLegacyFeatureWithAccessControls(string featureName, string subFeatureName, string productUrl, bool hideJalsalixContainer, string accessControls, bool showLegacyContainer = false)
        {
            // An empty item name makes the menu name just subFeatureName.
            ActivateLegacySubFeatureWithAccessControls(featureName, subFeatureName, "", productUrl, hideJalsalixContainer, accessControls);
        }

        /// <summary>
        /// The menu name is built first, for example subfeature "A" with item "B" gives "A:B". With
        /// featureName "F", the key becomes "F:" followed by featureNameMap["A:B"].
        /// </summary>
        public void ActivateLegacySubFeatureWithAccessControls(string featureName, string subFeatureName, string subFeatureItemName, string productUrl, bool hideJalsalixContainer, string accessControls)
        {
            string menuName;
            if (string.IsNullOrEmpty(subFeatureItemName))
            {
                menuName = subFeatureName;
            }
            else
            {
                menuName = $"{subFeatureName}:{subFeatureItemName}";
            }
            // This indexer throws KeyNotFoundException for a menu name with no mapping, before any
            // activator is looked up.
            string featureListItem = $"{featureName}:{ featureNameMap[menuName]}";

            // Activators are keyed by the current product, so nothing happens when no activator
            // was registered for it; a missing key leaves activator null.
            activators.TryGetValue(windowRibbonWorker.CurrentProductId, out WSFJSCallable activator);
            if (activator != null)
            {
                // This one subfeature name hands the activator only DealproofUrl with no callback,
                // so no registered feature entry point is run for it.
                if (subFeatureName == "Deal Proof")
                {
                    if (config.WebView2Mode)
                    {
                        // In WebView2 mode the activator runs on a thread-pool task, so this
                        // method returns first and never sees exceptions raised inside the task.
                        Task.Run(() =>
                        {
                            InvokeMemberHelper.InvokeDispMethod(activator.JsMethod, null, new object[] { DealproofUrl });
                        });
                    }
                    else
                    {
                        activator.Call(DealproofUrl);
                    }
                }
                else
                {
                    if (config.WebView2Mode)
                    {
                        Task.Run(() =>
                        {
                            InvokeMemberHelper.InvokeDispMethod(activator.JsMethod, null, new object[]
                                {DraftinAssistantUrl + "drafting.html",
                                    new InjectoidObject(
                                        "",
                                        new JSCallback(new JSCallback.Callback(() =>
                                        {
                                            // The lookup happens when the activator fires the
                                            // callback, not at activation time, so a feature
                                            // registered in between is still found. A missing key
                                            // makes the callback do nothing.
                                            if (featureList.ContainsKey(featureListItem))
                                            {
                                                WSFJSCallable feature = featureList[featureListItem];
                                                FeatureInfo featureInfo = new FeatureInfo()
                                                {
                                                    ProductUrl = productUrl,
                                                    Hidden = false,
                                                    AccessControls = accessControls,
                                                    PrevFeatureName = "",
                                                    FeatureName = featureListItem
                                                };

                                                // In WebView2 mode the feature receives a JSON
                                                // string with the five fields in declared order,
                                                // such as {"ProductUrl":…,"Hidden":false,…}.
                                                var featureEventItem = JsonConvert.SerializeObject(featureInfo);
                                                // The feature call goes on its own task, so the
                                                // callback returns without waiting for the feature.
                                                Task.Run(() =>
                                               {
                                                   InvokeMemberHelper.InvokeDispMethod(feature.JsMethod, null, new object[] { featureEventItem });
                                               });
                                            }
                                        })),
                                        new List<IInjectoid>().ToArray())});
                        });
                    }
                    else
                    {
                        // Outside WebView2 mode the activator is called synchronously on the
                        // current thread.
                        activator.Call(DraftinAssistantUrl + "drafting.html",
                        new InjectoidObject(
                            "",
                            new JSCallback(new JSCallback.Callback(() =>
                            {
                                if (featureList.ContainsKey(featureListItem))
                                {
                                    WSFJSCallable feature = featureList[featureListItem];
                                    FeatureInfo featureInfo = new FeatureInfo()
                                    {
                                        ProductUrl = productUrl,
                                        Hidden = false,
                                        AccessControls = accessControls,
                                        PrevFeatureName = "",
                                        FeatureName = featureListItem
                                    };

                                    // This path wraps the FeatureInfo object itself in an
                                    // InjectoidObject instead of serializing it to JSON.
                                    var injectObject = new InjectoidObject("", featureInfo, new IInjectoid[] { });
                                    feature.Call(injectObject);
                                }
                            })),
                            new List<IInjectoid>().ToArray())
                        );
                    }


                }
            }
        }

        public bool GetRmOneLogStatus()
        {
            // Returns true when either flag is set.
            return config.OneLog || config.ResearchMonitor;
        }

        public void ToggleActiveSideBar(bool showJalsalixSidebar)
        {
            // Forwards the request unchanged to the dockable window.
            dockable.ToggleActiveSideBar(showJalsalixSidebar);
        }
    }
}
