/*
 * Registers the Word container's services with a SimpleInjector container. The ribbon, dock
 * handler and document-open handler are singletons, container operations are transient, and one
 * HostOperations object is shared. The legacy Word interop is exposed as a factory delegate that
 * creates one no-op implementation on first call and caches it in a captured local. A
 * Func<ILegacyInterop> registration resolves that same factory, so both interop views hand out the
 * same object.
 */
using SimpleInjector;
using System;
using Minerex.Utility;
using Minerex.West.JalsalixWsfBridge;
using Jalsalix.Container.Inj;
using Jalsalix.Container.Inj.Host;
using Jalsalix.Interop;
using Jalsalix.Utility;

namespace Jalsalix.Container.Word
{
    public static class Bootstrapper
    {
        public static void BootstrapAssembly(SimpleInjector.Container container)
        {
            // Built once here; RegisterInstance makes every resolution of IHostOperations return
            // this exact object.
            HostOperations hostOps = new HostOperations();
            
            container.RegisterSingleton<RibbonV2>();
            container.Register<IContainerOperations, ContainerOperations>();
            container.RegisterInstance<IHostOperations>(hostOps);
            container.RegisterSingleton<IDockable, Dockable>();
            container.RegisterSingleton<IDocOpenEventSetter, DocOpenEventSetter>();

            // Captured by the delegate below, so it outlives this method and is shared by every
            // call to the delegate.
            ILegacyWordInterop wordInterop = null; 
            container.RegisterInstance<Func<ILegacyWordInterop>>(() =>
            {
                // At times the client code (RoamingManager for example) will request this reference even in the rare
                // cases when Login is not clicked first like when there is no network connection.  We make sure
                // that only one instance is stored in the Func so we don't save off multiple versions of the
                // same class in the cache.

                if (wordInterop == null)
                    wordInterop = new EmptyILegacyWordInterop();

                return wordInterop;
            });

            // Resolves the registered Func<ILegacyWordInterop> and returns it as
            // Func<ILegacyInterop>. This relies on Func's covariant result type, so callers of
            // either registration reach the same cached interop. As a singleton, the lookup runs
            // once.
            container.RegisterSingleton<Func<ILegacyInterop>>(() => container.GetInstance<Func<ILegacyWordInterop>>());
        }

        #region Helper classes

        /// <summary>
        /// Every method does nothing and the read methods return an empty string, so early callers
        /// get harmless results instead of a null reference.
        /// </summary>
        private class EmptyILegacyWordInterop : ILegacyWordInterop
        {
            public void ActivateToolbarFeature(string featureName, string subFeatureName, string productUrl, bool showLegacyContainer = false) {}

            public void ActivateToolbarFeature(string featureName, string subFeatureName, string subFeatureItemName, string productUrl) {}

            public void ActivateToolbarFeatureWithAccessControls(string featureName, string subFeatureName, string productUrl, string accessControls, bool showLegacyContainer = false) { }

            public void ActivateToolbarFeatureWithAccessControls(string featureName, string subFeatureName, string subFeatureItemName, string productUrl, string accessControls) { }
            public void BootstrapReverseInterop(ILegacyReverseInterop reverseInterop) { }
            
            public void OptionButtonClick() { }

            /// <summary>
            /// Callers see string.Empty for any preference, never null, whether or not a value was
            /// written.
            /// </summary>
            public string ReadPreferenceConfigurationEncryptedValue(string productName, string path, string key) { return string.Empty; }

            public string ReadPreferenceConfigurationValue(string productName, string path, string key) { return string.Empty; }

            public void ShowSideBar(bool show) { }
            public void SignOnCompleteNotify(string callbackContext) { }

            public void WritePreferenceConfigurationEncryptedValue(string productName, string path, string key, string value) { }

            public void WritePreferenceConfigurationValue(string productName, string path, string key, string value) { }
        }
        #endregion
    }
}
