/*
 * Registers the utility layer's services in a SimpleInjector container. Before that, it makes sure
 * the calling thread has a Windows Forms synchronization context, so the registered TaskScheduler
 * posts work back to that thread. It must be called on the UI thread before the container is used.
 * Most services are singletons, while IntroMessage and EnvironmentHelper use the container's plain
 * Register.
 */
using SimpleInjector;
using System.Threading;
using System.Threading.Tasks;

namespace Jalsalix.Utility
{
    using Jalsalix.Utility.Dpi;

    public static class Bootstrapper
    {
        public static void RegisterServices(Container container)
        {
            // Without a context, FromCurrentSynchronizationContext below would throw
            // InvalidOperationException. A context that already exists is kept as is.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            }

            // Captured once at registration, so every consumer of TaskScheduler schedules onto the
            // thread that called RegisterServices.
            container.RegisterInstance<TaskScheduler>(
                TaskScheduler.FromCurrentSynchronizationContext());

            container.RegisterSingleton<ITriadConfig, TriadConfig>();
            container.RegisterSingleton<IFeaturesStorage, FeaturesStorage>();
            container.RegisterSingleton<IProductsCacher, ProductsCacher>();
            container.RegisterSingleton<StateManager>();
            container.RegisterSingleton<VersionManager>();
            container.RegisterSingleton<LoggerJS>();
            container.RegisterSingleton<IDpiFormLauncher, DpiFormLauncher>();
            container.RegisterSingleton<IRegistryManager, RegistryManager>();
            container.RegisterSingleton<IDpiService, DpiService>();
            container.RegisterSingleton<IOSVersionService, OSVersionService>();
            container.RegisterSingleton<IDpiContextProvider, DpiContextProvider>();
            container.RegisterSingleton<IMemoryProtectionParser, MemoryProtectionParser>();
            container.RegisterSingleton<IProductManifest, ProductManifest>();
            // Resolved from the locator by SideBar, DpiAwareForm and the injector factory (Jalsalix.Container.Inj.Triad).
            container.RegisterSingleton<SideBar.ISideBarAttributes, SideBar.SideBarAttributes>();
            // Register with no lifestyle uses the container's default lifestyle, so these two are
            // not forced to be shared like the singletons above.
            container.Register<IntroMessage>();
            container.Register<EnvironmentHelper>();
        }
    }
}
