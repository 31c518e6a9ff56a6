using SimpleInjector;
using System.Threading;
using System.Threading.Tasks;

namespace Jalsalix.Utility
{
    using Jalsalix.Utility.Dpi;

    /// <summary>
    /// Registers shared services as singletons; call it once on the UI thread before resolving
    /// anything.
    /// </summary>
    public static class Bootstrapper
    {
        public static void RegisterServices(Container container)
        {
            // A Windows Forms context is installed when none exists so the registered
            // TaskScheduler posts work back to this thread.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            }

            container.RegisterSingle<TaskScheduler>(
                TaskScheduler.FromCurrentSynchronizationContext());

            container.RegisterSingle<ITriadConfig, TriadConfig>();
            container.RegisterSingle<IFeaturesStorage, FeaturesStorage>();
            container.RegisterSingle<IProductsCacher, ProductsCacher>();
            container.RegisterSingle<StateManager>();
            container.RegisterSingle<VersionManager>();
            container.RegisterSingle<LoggerJS>();
            container.RegisterSingle<IDpiFormLauncher, DpiFormLauncher>();
            container.RegisterSingle<IRegistryManager, RegistryManager>();
            container.RegisterSingle<IDpiService, DpiService>();
            container.RegisterSingle<IOSVersionService, OSVersionService>();
            container.RegisterSingle<IDpiContextProvider, DpiContextProvider>();
            container.RegisterSingle<IMemoryProtectionParser, MemoryProtectionParser>();
            container.RegisterSingle<IProductManifest, ProductManifest>();
        }
    }
}
