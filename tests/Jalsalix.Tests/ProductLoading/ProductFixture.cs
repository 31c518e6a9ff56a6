/*
 * Builds, once for the ProductLoading test collection, everything the product tests run against.
 * This includes a global SimpleInjector container registered with JalsalixLocator, a per-window
 * container registered with WindowLocator, a new Word document window, and a folder feed holding a
 * package of the DocumentShim product. The constructor then creates an injector for that window
 * and asks page script's Triad to load a manifest pointing at the feed, waiting on LoadCallback
 * until the load reports back. Script reaches objects by member name through IReflect, and the
 * remaining classes are hosts and sinks that record or ignore what they receive. Dispose unloads
 * the product domains and deletes the feed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Jalsalix.Container;
using Jalsalix.Container.Inj;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.XDomain;
using Jalsalix.Interop;
using Jalsalix.Utility;
using Jalsalix.Utility.Dpi;
using Microsoft.Office.Interop.Word;
using Minerex.Utility;
using NuGet.Packaging;
using NuGet.Versioning;
using SimpleInjector;
using Xunit;

namespace Jalsalix.Tests.ProductLoading
{
    /// <summary>
    /// The services as the add-in's start-up registers them, a stand-in Word window, a folder feed
    /// holding the DocumentShim product package and that product loaded once through page script's
    /// Triad.LoadManifest.
    /// </summary>
    public sealed class ProductFixture : IDisposable
    {
        public const string PackageId = "Jalsalix.DocumentShim.Word";
        /// <summary>
        /// A new GUID per fixture, substituted into the manifest and used to look the product up in
        /// every test.
        /// </summary>
        public readonly string ProductId = Guid.NewGuid().ToString("D");
        public readonly Application App = new ApplicationClass();
        public readonly Window Window;
        public readonly WindowLocator WindowLocator = new WindowLocator();
        public readonly IInjector Injector;
        public readonly ScriptFunction LoadCallback = new ScriptFunction();
        /// <summary>
        /// A unique feed folder under the temp path; Dispose removes it.
        /// </summary>
        public readonly string Feed = Path.Combine(Path.GetTempPath(), "jx-feed-" + Guid.NewGuid().ToString("N"));
        public readonly string ManifestJson;
        private readonly IObjectLibrary library;

        public ProductFixture()
        {
            App.Documents.Add();
            Window = App.ActiveWindow;

            var container = new SimpleInjector.Container();
            // Lets concrete types without a registration resolve, and turns off verification on
            // first resolve.
            container.Options.ResolveUnregisteredConcreteTypes = true;
            container.Options.EnableAutoVerification = false;
            Jalsalix.Utility.Bootstrapper.RegisterServices(container);
            Jalsalix.Container.Inj.Bootstrapper.RegisterServices(container);
            // The Triad registrations receive the application through a delegate.
            Jalsalix.Container.Inj.Triad.Bootstrapper.RegisterServices(container, () => App);
            // The tests read the HostOperationsDouble instance back through JalsalixLocator to
            // check LastUrl.
            container.RegisterInstance<IHostOperations>(new HostOperationsDouble());
            container.RegisterInstance<IDockable>(new DockableDouble());
            container.RegisterInstance<IClientHostOperations>(new ClientHostDouble());
            // ActiveWindow and CurrentWindowLocator are registered as delegates returning this
            // fixture's window and window locator.
            container.RegisterInstance<ActiveWindow>(() => Window);
            container.RegisterInstance<CurrentWindowLocator>(() => WindowLocator);
            // From here on, JalsalixLocator.Get resolves from this container, which the window
            // container below relies on.
            JalsalixLocator.RegisterContainer(container);
            library = container.GetInstance<IObjectLibrary>();

            // The window's own container, as JalsalixMicrosoftAddin.Bootstrap builds it (the DPI services
            // as singletons, which WSFHostImposter, a singleton, needs under SimpleInjector 5).
            var windowContainer = new SimpleInjector.Container();
            windowContainer.Options.EnableAutoVerification = false;
            // Shared services are registered as the instances already held by the global
            // container, so both containers hand out the same objects.
            windowContainer.RegisterInstance(JalsalixLocator.Get<ITriadConfig>());
            windowContainer.RegisterInstance(JalsalixLocator.Get<IDockable>());
            windowContainer.RegisterInstance(JalsalixLocator.Get<IObjectLibrary>());
            windowContainer.RegisterInstance(JalsalixLocator.Get<IProductsCacher>());
            windowContainer.RegisterInstance(JalsalixLocator.Get<IFeaturesStorage>());
            windowContainer.RegisterInstance(JalsalixLocator.Get<IDpiFormLauncher>());
            windowContainer.RegisterSingleton<WSFLegacyFeatureController>();
            windowContainer.RegisterSingleton<WSFHostImposter>();
            windowContainer.RegisterSingleton<WindowRibbonWorker>();
            windowContainer.RegisterSingleton<IDpiService, DpiService>();
            windowContainer.RegisterSingleton<IOSVersionService, OSVersionService>();
            WindowLocator.RegisterContainer(windowContainer);

            // The package must exist in the feed before LoadManifest reads the feed path from the
            // manifest.
            PackProduct();
            // The target version is set before loading; ProductLoadingTests later expects the
            // current version to read 1.0.
            JalsalixLocator.Get<VersionManager>().SetTargetProductVersion(ProductId, "1.0");
            // The {feed} placeholder gets its backslashes doubled because the path lands inside a
            // JSON string.
            ManifestJson = File.ReadAllText(DataFile("DocumentShimProduct.manifest.json"))
                .Replace("{productId}", ProductId).Replace("{feed}", Feed.Replace("\\", "\\\\"));

            // IntPtr.Zero: this injector has no pane window.
            Injector = JalsalixLocator.Get<IInjectorFactory>().Create(App, Window, new Feature { Id = ProductId }, JalsalixLocator.Get<IDockable>(), null, IntPtr.Zero, WindowLocator);
            Script.Call(Script.Get(Injector, "Triad"), "LoadManifest", "DSH", ManifestJson, LoadCallback);
            // Waits at most two minutes; on timeout the constructor carries on and the test that
            // checks LoadCallback.Done sees it unset.
            LoadCallback.Done.Wait(TimeSpan.FromMinutes(2));
        }

        public void Dispose()
        {
            // The product domains are unloaded before the process ends.
            library.UnloadDomains();
            // Deletes the feed folder and every package in it recursively.
            Directory.Delete(Feed, true);
        }

        public static string DataFile(string name)
        {
            // Resolves a name inside the ProductLoading folder under the test run's base
            // directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductLoading", name);
        }

        /// <summary>
        /// Packs the product assembly with the assemblies it needs from the build output and its
        /// package config into the folder feed.
        /// </summary>
        private void PackProduct()
        {
            Directory.CreateDirectory(Feed);
            // A package left in the binary cache by an earlier run would be used instead of this one.
            string cached = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD", "BinaryCache", PackageId + ".1.0.0");
            if (Directory.Exists(cached))
            {
                Directory.Delete(cached, true);
            }

            string bin = AppDomain.CurrentDomain.BaseDirectory;
            var builder = new PackageBuilder { Id = PackageId, Version = new NuGetVersion("1.0.0"), Description = "The DocumentShim product." };
            builder.Authors.Add("Jalsalix");
            // Walks references depth-first from the product assembly. Each DLL found in the build
            // output is added once and its references are pushed, while references with no DLL
            // there are skipped.
            var pending = new Stack<string>(new[] { PackageId });
            var packed = new HashSet<string>();
            while (pending.Count > 0)
            {
                string path = Path.Combine(bin, pending.Pop() + ".dll");
                // HashSet.Add returns false for a path already packed, which also ends reference
                // cycles.
                if (!File.Exists(path) || !packed.Add(path))
                {
                    continue;
                }

                builder.Files.Add(new PhysicalPackageFile { SourcePath = path, TargetPath = "lib/net48/" + Path.GetFileName(path) });
                // Assembly.LoadFrom loads each packed assembly into the test domain only to read
                // its references.
                foreach (var reference in Assembly.LoadFrom(path).GetReferencedAssemblies())
                {
                    pending.Push(reference.Name);
                }
            }

            // The data files the packed assemblies read beside themselves (logging, cite lists).
            foreach (var data in Directory.GetFiles(bin, "*.dat").Concat(new[] { Path.Combine(bin, "log4net.config"), Path.Combine(bin, PackageId + ".json") }))
            {
                // Data files go to the package root rather than lib/net48.
                builder.Files.Add(new PhysicalPackageFile { SourcePath = data, TargetPath = Path.GetFileName(data) });
            }

            // Named PackageId.1.0.0.nupkg, the same id.version.nupkg form that Pack in
            // NuGetClientTests writes.
            using (var stream = File.Create(Path.Combine(Feed, PackageId + ".1.0.0.nupkg")))
            {
                builder.Save(stream);
            }
        }
    }

    /// <summary>
    /// Ties ProductFixture to the ProductLoading collection, so xUnit creates one fixture for all
    /// test classes in that collection and does not run them in parallel.
    /// </summary>
    [CollectionDefinition("ProductLoading")]
    public class ProductLoadingCollection : ICollectionFixture<ProductFixture>
    {
    }

    /// <summary>
    /// Reaches objects as a script engine does: through IReflect.InvokeMember.
    /// </summary>
    public static class Script
    {
        public static object Get(object target, string name)
        {
            // The cast requires target to implement IReflect; an object that does not throws
            // InvalidCastException.
            return ((IReflect)target).InvokeMember(name, BindingFlags.GetProperty, null, target, new object[0], null, null, null);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Arguments are passed as given, with no binder, modifiers or culture.
            return ((IReflect)target).InvokeMember(name, BindingFlags.InvokeMethod, null, target, args, null, null, null);
        }
    }

    /// <summary>
    /// A page-script function as the host receives it: invoked through its call(thisArg, ...).
    /// </summary>
    public class ScriptFunction
    {
        /// <summary>
        /// Incremented with Interlocked because the host may call back on a thread other than the
        /// test's.
        /// </summary>
        public int Calls;
        /// <summary>
        /// Set on the first call and never reset, so it only shows that at least one call happened.
        /// </summary>
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);

        public void call(object thisArg)
        {
            Interlocked.Increment(ref Calls);
            Done.Set();
        }
    }

    /// <summary>
    /// Deriving from MarshalByRefObject lets the product's domain call back into this object across
    /// the domain boundary, which is how LastUrl is filled from there.
    /// </summary>
    public class HostOperationsDouble : MarshalByRefObject, IHostOperations
    {
        public string LastUrl;

        /// <summary>
        /// Records only the URL and returns null.
        /// </summary>
        public object ShowBrowserDialog(object docShim, string title, string url, bool isModal, bool topMost, string openArguments)
        {
            LastUrl = url;
            return null;
        }

        public void OpenBrowserWindow(string url)
        {
        }
    }

    public class ClientHostDouble : IClientHostOperations
    {
        public void RegisterSynchronousSink(object sink) { }
        public void RegisterAsynchronousSink(object sink) { }
        public void AsyncOperationSuccess(string operationName, string operationGuid, object result) { }
        public void AsyncOperationFailure(string operationName, string operationGuid, object result) { }
        public void SignOnCompleteNotify(string wsfCallbackContext) { }
    }

    public class DockableDouble : IDockable
    {
        public void DockApplication(string identifier = null) { }
        public void HideContainer() { }
        public void OpenFeatureInContainer(string returnUrl, string feature) { }
        public void SetContainerInFocus() { }
        public void SpawnApplication(bool docked = true) { }
        public void UndockApplication(string identifier = null) { }
        public void ToggleActiveSideBar(bool showJalsalixSidebar) { }
        public void ToggleSideBar(Window window, bool show) { }
        /// <summary>
        /// Always reports the sidebar as hidden.
        /// </summary>
        public bool GetSideBarVisibility(object taskPane) => false;
    }
}
