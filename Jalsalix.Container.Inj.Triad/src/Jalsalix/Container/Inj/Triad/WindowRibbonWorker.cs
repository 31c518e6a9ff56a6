/*
 * Tracks the product chosen on the ribbon and passes it to a script callback registered from the
 * UI, beside a second usage callback that takes no arguments. TriadConfig.WebView2Mode decides how
 * each callback is stored and called: otherwise it is wrapped in a WSFJSCallable and called on the
 * current thread, while in WebView2 mode only the method is kept and is called on a thread-pool
 * task. The current product is held only as an id and is looked up in the features storage
 * whenever it is needed.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// This object receives events from the ribbon toolbar and forwards them
    /// to the UI for further processing.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WindowRibbonWorker
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(WindowRibbonWorker));
        private readonly IFeaturesStorage featuresStorage;
        private dynamic usageCallback;
        private ITriadConfig triadConfig;

        /// <summary>
        /// Looked up from JalsalixLocator on first use and then cached in triadConfig for later
        /// calls.
        /// </summary>
        private ITriadConfig TriadConfig
        {
            get
            {
                if (triadConfig == null)
                {
                    triadConfig = JalsalixLocator.Get<ITriadConfig>();
                }

                return triadConfig;
            }
        }

        /// <summary>
        /// Logs and throws when CurrentProductId is null. Otherwise each read looks the feature up
        /// again by that id.
        /// </summary>
        public Feature CurrentProduct
        {
            get
            {
                CheckCurrentProductIsSet(nameof(CurrentProduct));
                return featuresStorage.GetFeatureById(CurrentProductId);
            }
        }

        public WindowRibbonWorker(IFeaturesStorage featuresProvider)
        {
            this.featuresStorage = featuresProvider;
        }

        public dynamic ProductCallback { get; set; }

        public string CurrentProductId { get; set; }

        public void ResetCurrentProductId()
        {
            CurrentProductId = null;
        }

        private void CheckCurrentProductIsSet(string method)
        {
            if (CurrentProductId == null)
            {
                var error = new Exception($"{nameof(WindowRibbonWorker)}.{method} was called before {nameof(CurrentProduct)} was set.");
                logger.LogError(method, error);
                throw error;
            }
        }

        public void RegisterOnProductClicked(object callable, object method)
        {
            // WebView2's JavaScript Engine cannot handle COM object, so we can't submit the "this" object as the callable argument.
            if (!TriadConfig.WebView2Mode)
            {
                ProductCallback = new WSFJSCallable(callable, method);
                return;
            }

            ProductCallback = method;
        }

        public void SubscribeUsageCallback(object callable, object method)
        {
            // WebView2's JavaScript Engine cannot handle COM object, so we can't submit the "this" object as the callable argument.
            if (!TriadConfig.WebView2Mode)
            {
                usageCallback = new WSFJSCallable(callable, method);
                return;
            }

            usageCallback = method;
        }

        public void ProductClicked(Feature feature, bool startRouting = false)
        {
            CurrentProductId = feature.Id;
            InvokeCallback(feature, startRouting);
        }

        /// <summary>
        /// Fires the callback for the feature with the given product code without changing
        /// CurrentProductId.
        /// </summary>
        public void ReloadProduct(string productCode)
        {
            Feature feature = featuresStorage.GetFeatureByProductCode(productCode);
            InvokeCallback(feature);
        }

        /// <summary>
        /// Selects and fires a product only when storage holds exactly one. With one product, its
        /// id becomes current. With zero, or two or more, nothing changes.
        /// </summary>
        public void InvokeSingleProduct()
        {
            var products = featuresStorage.GetProducts();
            if (products.Count == 1)
            {
                CurrentProductId = products[0].Id;
                InvokeCallback();
                return;
            }
        }

        public void InvokeCallback(Feature product = null, bool startRouting = false)
        {
            // With no product passed, this reads CurrentProduct, so a call with no argument before
            // an id is set throws instead of returning.
            var feature = product ?? CurrentProduct;

            if (ProductCallback != null && feature != null)
            {
                // In WebView2 mode this is sent as JSON shaped
                // {"label":…,"productCode":…,"Id":…,"url":…}, with url taken from the feature's
                // absolute site URI.
                var productObj = new { label = feature.Label, productCode = feature.ProductCode, Id = feature.Id, url = feature.SiteUri.AbsoluteUri };

                if (!TriadConfig.WebView2Mode)
                {
                    ProductCallback.Call(new InjectoidForeignObject("onProductClicked", productObj), startRouting);
                }
                else
                {
                    // The task is not awaited, so this method returns before the callback has run.
                    Task.Run(
                        () =>
                            {
                                string serializedJson = JsonConvert.SerializeObject(productObj);

                                InvokeMemberHelper.InvokeDispMethod(ProductCallback, null, serializedJson, startRouting);
                            });
                }
            }
        }

        public void FireUsageCallback()
        {
            if (usageCallback != null)
            {
                if (!TriadConfig.WebView2Mode)
                {
                    usageCallback.Call();
                }
                else
                {
                    Task.Run(() =>
                    {
                        InvokeMemberHelper.InvokeDispMethod(usageCallback, null);
                    });
                }
            }
        }
    }
}
