/*
 * Builds the script-facing injector tree that web pages running in a Word window use to reach
 * native services. Each Create variant first gathers shared services, mostly from the static
 * JalsalixLocator and partly from the windowLocator argument. It then makes a base Injector and
 * wraps it in a TriadInjector. That wrapper forwards the IInjector members to the base and holds a
 * tree of named InjectoidObject, InjectoidMethod and field-like lambda children. The window-based
 * Create and CreateWebView expose almost the same names, but CreateWebView places RibbonWorker,
 * GlobalRibbonWorker, ProductAuthManager and VersionManager at the top level behind lambdas and
 * lists more LegacyScriptable methods. The two-argument Create gives only Triad.LogJS.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Web;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Utility;
using Jalsalix.NuGetClient;
using Jalsalix.Interop;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// Factory for creating IInjector
    /// </summary>
    public class TriadInjectorFactory : IInjectorFactory
    {
        /// <summary>
        /// Creates Injector struct and Triad Object pair
        /// </summary>
        /// <param name="application">Word.Application</param>
        /// <param name="window">Word.Window</param>
        /// <param name="feature">Feature</param>
        /// <param name="dockable">IDockable</param>
        /// <param name="docOpenEventSetter">IDocOpenEventSetter</param>
        /// <param name="handle">Window Handle</param>
        /// <returns>IInjector</returns>
        public IInjector Create(object application, object window, Feature feature, IDockable dockable, IDocOpenEventSetter docOpenEventSetter, IntPtr handle, WindowLocator windowLocator, string identifier = null)
        {
            // Both Create overloads for windows build their objects once here; the lambdas below
            // capture them, so every page call reuses the same instances.
            WindowRibbonWorker ribbonWorker = windowLocator.Get<WindowRibbonWorker>();
            // The client host, configuration, intro message and version manager come from the
            // static JalsalixLocator, while the ribbon worker, legacy controller and host imposter
            // come from the windowLocator argument; both sets are fetched once, before any child
            // is built.
            IClientHostOperations globalClientHost = JalsalixLocator.Get<IClientHostOperations>();
            // The same legacyController reference backs the LegacyScriptable object,
            // Triad.InvokeLegacyFeature and RegisterLegacyActivator, and the host callback
            // methods. A callback registered through one of these names is therefore held by the
            // same object the others call into.
            var legacyController = windowLocator.Get<WSFLegacyFeatureController>();
            // The one wsfHost instance serves as the target of
            // LegacyScriptable.ActivateLegacyOptions, as the host object, as the locator object
            // and as the target of the top-level DoInjection method.
            var wsfHost = windowLocator.Get<WSFHostImposter>();
            // Unlike the services around it, the parser is newly constructed here, so each
            // injector built by this method has its own ManifestParser behind Triad.LoadManifest.
            var manifestParser = new ManifestParser();
            // The config object is captured by the SSO lambda, which copies FirmUrl,
            // TargetQueryParamName and GroupId into a new anonymous object each time it runs. The
            // values therefore follow the config object's state when read, not at creation;
            // TargetQueryParamName appears to scripts as PistonParamName.
            var config = JalsalixLocator.Get<ITriadConfig>();
            // The intro message object is exposed unchanged as Triad.IntroConfiguration.
            var introConfig = JalsalixLocator.Get<IntroMessage>();
            // In this variant the version manager is placed directly as Triad.VersionManager, so
            // every page sees this one instance.
            var versionManager = JalsalixLocator.Get<VersionManager>();
            // The injector starts with no document shim and no processor; those are supplied
            // lazily through the children below.
            var injector = new Injector(null, null, dockable, docOpenEventSetter, globalClientHost, handle, feature, identifier: identifier);
            // The TriadInjector constructor adds its own GetLoadedAssembly method on top of the
            // children passed here. That method resolves objects by key and ribbon product,
            // falling back to the legacy type-name table.
            return new TriadInjector(
                injector,

                new InjectoidForeignMethodAsField(
                    "DocumentShim", 
                    null, 
                    () => 
                    {
                        // Resolved on every access, so a product switch on the ribbon changes
                        // which DocumentShim a page gets.
                        var productId = windowLocator.Get<WindowRibbonWorker>().CurrentProductId;
                        // When no product is selected on the ribbon, the feature's own id is used,
                        // so the lookup always has a product key.
                        if (string.IsNullOrEmpty(productId))
                        {
                            // For example, if CurrentProductId is null or an empty string, the
                            // lookup uses feature.Id. Any non-empty product id, even one unknown
                            // to the object library, is passed through as it is.
                            productId = feature.Id;
                        }
                        // The window argument is cast to the Word interop type; passing any other
                        // object type fails here at access time, not at creation.
                        return JalsalixLocator.Get<IObjectLibrary>().GetObject("DocumentShim", productId, (Microsoft.Office.Interop.Word.Window)window);
                    }),

                new InjectoidForeignMethodAsField(
                    "ParalegalProcessor", 
                    null,
                    () =>
                    {
                        // Same fallback rule as DocumentShim: the ribbon's current product first,
                        // otherwise the feature id.
                        var productId = windowLocator.Get<WindowRibbonWorker>().CurrentProductId;
                        // The check uses IsNullOrEmpty, so a product id of only spaces is not
                        // treated as missing and reaches GetObject unchanged.
                        if (string.IsNullOrEmpty(productId))
                        {
                            // The feature argument is captured by the lambda, so this fallback
                            // uses the feature given when the injector was created, even if the
                            // ribbon later selects another product.
                            productId = feature.Id;
                        }
                        // The window is cast to the Word interop Window type each time this runs,
                        // and the result is whatever the object library returns for the key
                        // "ParalegalProcessor" under the chosen product id.
                        return JalsalixLocator.Get<IObjectLibrary>().GetObject("ParalegalProcessor", productId, (Microsoft.Office.Interop.Word.Window)window);
                    }),

                new InjectoidObject(
                    "LegacyScriptable",
                    legacyController,
                    new InjectoidMethod(
                        "ActivateLegacyOptions",
                        wsfHost)),

                new InjectoidObject(
                    "Triad",
                    new TriadInterface(),
                    new InjectoidMethod(
                        "GetSystemInfo",
                        new TriadSystemInfo()),
                    new InjectoidMethod(
                        "InvokeLegacyFeature",
                        legacyController),
                    new InjectoidMethod(
                        "LoadManifest", manifestParser),
                    new InjectoidMethod(
                        "RegisterLegacyActivator",
                        legacyController),
                    new InjectoidObject(                            
                        "RibbonWorker",
                        ribbonWorker),
                    new InjectoidObject(
                        "GlobalRibbonWorker",
                        JalsalixLocator.Get<GlobalRibbonWorker>()),
                    new InjectoidMethod(                            
                        "SetInitialized",  
                        JalsalixLocator.Get<StateManager>()),
                    new InjectoidObject(                            
                        "ProductAuthManager",  
                        new ProductAuthManager()),
                    new InjectoidMethodAsField(
                        "SSO", 
                        null,
                        () => new
                        {
                            FirmUrl = config.FirmUrl,
                            PistonParamName = config.TargetQueryParamName,
                            GroupId = config.GroupId
                        }),
                    new InjectoidObject(
                        "VersionManager",
                        versionManager),
                    new InjectoidMethod(
                        "LogJS",
                        JalsalixLocator.Get<LoggerJS>()),
                    new InjectoidMethod(
                        "ConfigureFeatureManifest",  
                        JalsalixLocator.Get<BackgroundProduct>()),
                    new InjectoidMethod(
                        "SetSessionStatus",
                        JalsalixLocator.Get<BackgroundProduct>()),                    
                    new InjectoidObject(
                        "Configuration", 
                        config),
                    new InjectoidObject(
                        "IntroConfiguration", 
                        introConfig)),

                new InjectoidObject(
                    "host",
                    wsfHost,
                    new InjectoidMethod(
                        "AddFileWatcherCallBack",
                        new WSFFileWatcher()),
                    new InjectoidMethod(
                        "AddJavaScriptCallbackWithDocId",
                        legacyController, "RegisterLegacyFeature"),
                    new InjectoidMethod(
                        "MakeJavaScriptCallbackWithDocId",
                        legacyController, "InvokeLegacyFeature"),
                    new InjectoidMethod(                            
                        "RemoveFeatureDeactivateCallback",  
                        legacyController),
                    new InjectoidMethod(                            
                        "AddFeatureDeactivateCallback",  
                        legacyController),
                    new InjectoidMethodAsField(
                        "ActiveFeature", 
                        legacyController, "GetActiveFeature")),

                new InjectoidObject(
                    "locator",
                    wsfHost),

                new InjectoidMethod(                            
                    "DoInjection",
                    wsfHost),

                new InjectoidObject(
                    "Utility",
                    JalsalixLocator.Get<EnvironmentHelper>()));
        }

        /// <summary>
        /// Creates Injector struct and Triad Object pair
        /// </summary>
        /// <param name="docShim">DocumentShim Class object</param>
        /// <param name="host">Client Host</param>
        /// <returns>Injector</returns>
        public IInjector Create(object docShim, IClientHostOperations host)
        {
            // This minimal injector carries a given document shim and exposes only Triad.LogJS to
            // the page.
            Injector injector = new Injector(docShim, null, null, null, host, IntPtr.Zero);
            // Here there is no window handle, dockable, document-open setter or feature, and the
            // ribbon product lookups are never set up. The supplied docShim goes straight into the
            // base Injector, and the TriadInjector constructor still adds GetLoadedAssembly, which
            // reads the current window's ribbon product when called.
            return new TriadInjector(
                injector,

                new InjectoidObject(
                    "Triad",
                    new TriadInterface(),
                    new InjectoidMethod(
                        "LogJS",
                        JalsalixLocator.Get<LoggerJS>())));
        }
        /// <summary>
        /// Creates Injector struct and Triad Object pair
        /// </summary>
        /// <param name="application">Word.Application</param>
        /// <param name="window">Word.Window</param>
        /// <param name="feature">Feature</param>
        /// <param name="dockable">IDockable</param>
        /// <param name="docOpenEventSetter">IDocOpenEventSetter</param>
        /// <param name="handle">Window Handle</param>
        /// <returns>IInjector</returns>
        public IInjector CreateWebView(object application, object window, Feature feature,
            IDockable dockable, IDocOpenEventSetter docOpenEventSetter, IntPtr handle, WindowLocator windowLocator, string identifier= null)
        {
            // Unlike Create, no WindowRibbonWorker is fetched up front. The RibbonWorker member
            // below asks windowLocator for it inside a lambda instead.
            IClientHostOperations globalClientHost = JalsalixLocator.Get<IClientHostOperations>();            
            // As in Create, this single legacyController is shared by LegacyScriptable, several
            // Triad methods and the host callback methods. Here LegacyScriptable also exposes ten
            // methods on it, where Create exposes only ActivateLegacyOptions on wsfHost.
            var legacyController = windowLocator.Get<WSFLegacyFeatureController>();
            // wsfHost is captured by the locator lambda below and returned from it on every run,
            // so locator always refers to this same instance. It is also the target of DoInjection
            // and the host object.
            var wsfHost = windowLocator.Get<WSFHostImposter>();
            // Each call to CreateWebView makes its own ManifestParser for Triad.LoadManifest.
            var manifestParser = new ManifestParser();
            // The captured config backs both Triad.Configuration and the SSO lambda, so both
            // reflect the same object.
            var config = JalsalixLocator.Get<ITriadConfig>();
            var introConfig = JalsalixLocator.Get<IntroMessage>();
            // The captured version manager is returned by the top-level VersionManager lambda
            // rather than being attached under Triad as in Create.
            var versionManager = JalsalixLocator.Get<VersionManager>();
            // This web-view variant mirrors Create but exposes more legacy methods and resolves
            // several members lazily.
            var injector = new Injector(null, null, dockable, docOpenEventSetter, globalClientHost, handle, feature, identifier: identifier);

            // Compared with Create, the Triad object here has no RibbonWorker, GlobalRibbonWorker,
            // ProductAuthManager or VersionManager children. Scripts in the web view reach them as
            // top-level names instead.
            return new TriadInjector(
                injector,

                new InjectoidForeignMethodAsField(
                    "DocumentShim", 
                    null, 
                    () => 
                    {
                        // The ribbon worker is fetched from windowLocator inside the lambda, so
                        // the product id is read from its state at the moment of the call.
                        var productId = windowLocator.Get<WindowRibbonWorker>().CurrentProductId;
                        // The same null-or-empty check as in Create means a product selected on
                        // the ribbon always takes precedence over the feature's id.
                        if (string.IsNullOrEmpty(productId))
                        {
                            // feature is the argument captured at creation, not a value read from
                            // the ribbon.
                            productId = feature.Id;
                        }
                        // The cast to the Word interop Window happens inside the lambda, so an
                        // argument of another type only causes an error when DocumentShim is read.
                        return JalsalixLocator.Get<IObjectLibrary>().GetObject("DocumentShim", productId, (Microsoft.Office.Interop.Word.Window)window);
                    }),

                new InjectoidForeignMethodAsField(
                    "ParalegalProcessor", 
                    null,
                    () =>
                    {
                        // This repeats the DocumentShim product selection; a change to the rule
                        // must be made in all four copies across Create and CreateWebView to keep
                        // both objects resolved under the same product.
                        var productId = windowLocator.Get<WindowRibbonWorker>().CurrentProductId;
                        if (string.IsNullOrEmpty(productId))
                        {
                            productId = feature.Id;
                        }
                        // The key "ParalegalProcessor" together with the chosen product id and the
                        // cast window decide which object the library returns.
                        return JalsalixLocator.Get<IObjectLibrary>().GetObject("ParalegalProcessor", productId, (Microsoft.Office.Interop.Word.Window)window);
                    }),

                new InjectoidObject(
                    "LegacyScriptable",
                    legacyController,
                    new InjectoidMethod(
                        "ActivateLegacySubFeatureWithAccessControls",
                        legacyController),
                    new InjectoidMethod(
                        "ActivateLegacyOptions",
                        wsfHost),
                    new InjectoidMethod(
                        "SetStaticContentPath",
                        legacyController),
                    new InjectoidMethod(
                        "ToggleActiveSideBar",
                        legacyController),
                    new InjectoidMethod(
                        "ActivateJalsalixAddin",
                        legacyController),
                    new InjectoidMethod(
                        "GetWestKMServer",
                        legacyController),
                    new InjectoidMethod(
                        "SetWestKMCredentials",
                        legacyController),
                    new InjectoidMethod(
                        "GetRmOneLogStatus",
                        legacyController),
                    new InjectoidMethod(
                        "GetRmOneLogInitUri",
                        legacyController),
                    new InjectoidMethod(
                        "InvokeFeatureDeactivateCallbacks",
                        legacyController)),

                new InjectoidForeignMethodAsField(
                    "RibbonWorker",
                    null, 
                    () => 
                    {
                        // Fetched on each access, so the page always sees the current window's
                        // worker.
                        return windowLocator.Get<WindowRibbonWorker>();
                    }),

                new InjectoidForeignMethodAsField(
                    "GlobalRibbonWorker",
                    null, 
                    () => 
                    {
                        // The global ribbon worker is looked up from JalsalixLocator inside the
                        // lambda rather than captured, so each run returns whatever the locator
                        // holds at that time.
                        return JalsalixLocator.Get<GlobalRibbonWorker>();
                    }),

                new InjectoidForeignMethodAsField(
                    "ProductAuthManager", 
                    null, 
                    () => 
                    { 
                        // A new ProductAuthManager is created on every read, so no state carries
                        // over between accesses.
                        return new ProductAuthManager(); 
                    }),

                new InjectoidForeignMethodAsField(
                    "VersionManager", 
                    null,
                    () => 
                    {
                        // The captured instance is returned, so every read shares the same
                        // VersionManager.
                        return versionManager;
                    }),
                new InjectoidObject(
                    "Triad",
                    new TriadInterface(),
                    new InjectoidMethod(
                        "GetSystemInfo",
                         new TriadSystemInfo()),
                    new InjectoidMethod(
                        "InvokeLegacyFeature",
                        legacyController),
                    new InjectoidMethod(
                        "LoadManifest",
                        manifestParser),
                    new InjectoidMethod(
                        "RegisterLegacyActivator",                        
                        legacyController),
                    new InjectoidMethod(                            
                        "SetInitialized",  
                        JalsalixLocator.Get<StateManager>()),
                    new InjectoidMethodAsField(                            
                        "SSO",  
                        null,
                        () => new
                        {
                            FirmUrl = config.FirmUrl,
                            PistonParamName = config.TargetQueryParamName,
                            GroupId = config.GroupId
                        }),                        
                    new InjectoidMethod(
                        "LogJS",
                        JalsalixLocator.Get<LoggerJS>()),
                    new InjectoidMethod(                            
                        "ConfigureFeatureManifest",  
                        JalsalixLocator.Get<BackgroundProduct>()),
                    new InjectoidObject(                            
                        "Configuration",  
                        config),
                    new InjectoidMethod(
                        "SetSessionStatus",
                        JalsalixLocator.Get<BackgroundProduct>()),
                    new InjectoidObject(
                        "IntroConfiguration", 
                        introConfig)),

                new InjectoidObject(
                    "host",
                    wsfHost,
                    new InjectoidMethod(
                        "AddFileWatcherCallBack",
                        new WSFFileWatcher()),
                    new InjectoidMethod(
                        "AddJavaScriptCallbackWithDocId",
                        legacyController, "RegisterLegacyFeature"),
                    new InjectoidMethod(
                        "MakeJavaScriptCallbackWithDocId",
                        legacyController, "InvokeLegacyFeature"),
                    new InjectoidMethod(                            
                        "RemoveFeatureDeactivateCallback",  
                        legacyController),
                    new InjectoidMethod(                            
                        "AddFeatureDeactivateCallback",  
                        legacyController),
                    new InjectoidMethodAsField(                            
                        "ActiveFeature",  
                        legacyController, "GetActiveFeature")),

                new InjectoidForeignMethodAsField(
                    "locator",
                    wsfHost, 
                    () =>
                    {
                        // The lambda returns the host captured at creation time.
                        return wsfHost;
                    }),

                new InjectoidMethod(                            
                    "DoInjection",
                    wsfHost),

                new InjectoidObject(
                    "Utility",
                    JalsalixLocator.Get<EnvironmentHelper>()));
        }
    }
}
