/*
 * Builds a directory file store and an object library over it, then registers both in the given
 * SimpleInjector container along with the ribbon, manifest, background product and sign-in
 * services. Before it is registered, the library gets two global object retrievers, named "App"
 * and "HostOps".
 */
namespace Jalsalix.Container.Inj.Triad
{
    using SimpleInjector;
    using Minerex.Utility;
    using Jalsalix.Container.Inj.Triad.Injection;
    using Jalsalix.Container.Inj.Triad.XDomain;
    using Jalsalix.Interop;

    public static class Bootstrapper
    {
        public static void RegisterServices(Container container, ObjectRetriever appRetriever)
        {
            // file store
            DirectoryFileStore fileStore = new DirectoryFileStore();

            // object library
            ObjectLibrary objectLibrary = new ObjectLibrary(fileStore);
            objectLibrary.AddGlobalObjectRetriever(appRetriever, "App");
            // The lambda puts off looking up IHostOperations until the retriever is invoked,
            // instead of doing it here during registration.
            objectLibrary.AddGlobalObjectRetriever(new ObjectRetriever(() => JalsalixLocator.Get<IHostOperations>()), "HostOps");

            // file store
            container.RegisterInstance<IFileStore>(fileStore);

            // register services
            container.RegisterInstance<IObjectLibrary>(objectLibrary);
            // The same ObjectLibrary instance is returned for both IObjectLibrary and
            // ILibraryInitializer.
            container.RegisterInstance<ILibraryInitializer>(objectLibrary);
            container.RegisterInstance<IInjectorFactory>(new TriadInjectorFactory());
            container.RegisterSingleton<GlobalRibbonWorker>();
            container.RegisterSingleton<ManifestStorage>();
            container.Register<IManifestLoader, ManifestLoader>();
            container.RegisterSingleton<BackgroundProduct>();
            // Resolved by the add-in when it signs on in the background.
            container.Register<ProductAuthManager>();
        }
    }
}
