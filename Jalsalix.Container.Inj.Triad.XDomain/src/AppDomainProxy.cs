/*
 * Manages one named child AppDomain and a registry of named objects for callers in the current
 * domain. The Loader property creates the domain lazily on first access, copies the executing
 * assembly into BasePath and starts a CrossDomainObjectLoader inside the new domain. CreateObject,
 * CreateObjectFromFactoryMethod and CallMethod all forward through that loader, so the first of
 * them creates the domain, and private bin paths must be added before that point. Retrievers
 * registered with AddObject run on every GetObject call. Those registered with
 * AddWindowSingletonObject run once per Word window, and their results stay cached until
 * RemoveWindowObjects drops them.
 */
namespace Jalsalix.Container.Inj.Triad.XDomain
{

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Policy;

    using Jalsalix.Utility;
    using Minerex.Utility;

    using Microsoft.Office.Interop.Word;

    /// <summary>
    /// Produces an object on demand; GetObject calls it on every request for plain names and once
    /// per window for window-singleton names.
    /// </summary>
    public delegate object ObjectRetriever();

    public class AppDomainProxy
    {
        /// <summary>
        /// Persistent logger of this class
        /// </summary>
        private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(AppDomainProxy));

        public string Name { get; private set; }

        public string BasePath { get; private set; }

        /// <summary>
        /// Null until Loader first runs; AddPrivateBinPath checks it to tell whether the domain
        /// already exists.
        /// </summary>
        private AppDomain internalAppDomain = null;

        /// <summary>
        /// Folders joined into the new domain's PrivateBinPath; because this is a set, adding the
        /// same path twice has no effect.
        /// </summary>
        private readonly HashSet<string> binPaths = new HashSet<string>();

        private readonly Dictionary<string, ObjectRetriever> objects = new Dictionary<string, ObjectRetriever>();

        /// <summary>
        /// Keyed by window-singleton name; each inner map holds the cached object created for a
        /// window.
        /// </summary>
        private readonly Dictionary<string, Dictionary<Window, object>> windowObjects = new Dictionary<string, Dictionary<Window, object>>();

        private CrossDomainObjectLoader loader = null;

        public AppDomainProxy(string name, string basepath)
        {
            Name = name;
            BasePath = basepath;
        }

        public CrossDomainObjectLoader Loader
        {
            get
            {
                if (loader == null)
                {
                    // The executing assembly is copied into BasePath, replacing any earlier copy,
                    // so the new domain, whose ApplicationBase is BasePath, can load
                    // CrossDomainObjectLoader from there.
                    string copypath = System.IO.Path.Combine(BasePath, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location));
                    if (System.IO.File.Exists(copypath))
                    {
                        System.IO.File.Delete(copypath);
                    }
                    System.IO.File.Copy(Assembly.GetExecutingAssembly().Location, copypath);

                    Evidence evidence = new Evidence();
                    AppDomainSetup setup = new AppDomainSetup();
                    // Each path is followed by a semicolon, so paths a and b give "a;b;" in the
                    // set's iteration order.
                    setup.PrivateBinPath = binPaths.Aggregate("", (string result, string path) => result + path + ";");
                    setup.ApplicationBase = BasePath; 
                
                    internalAppDomain = AppDomain.CreateDomain(Name, evidence, setup);
                    // Constructs the loader inside the new domain and returns a proxy to it; the
                    // domain itself is the constructor argument, so the loader resolves assemblies
                    // there.
                    loader = internalAppDomain.CreateInstanceAndUnwrap(
                        assemblyName: Assembly.GetExecutingAssembly().FullName,
                        typeName: typeof(CrossDomainObjectLoader).FullName,
                        ignoreCase: false,
                        bindingAttr: BindingFlags.CreateInstance,
                        binder: null,
                        args: new object[] { internalAppDomain },
                        culture: null,
                        activationAttributes: null
                    ) as CrossDomainObjectLoader;
                }

                return loader;
            }
        }

        public void AddPrivateBinPath(string path)
        {
            // Once the domain exists its setup is fixed, so later additions are rejected.
            if (internalAppDomain != null)
            {
                throw new UnauthorizedAccessException("AppDomain PrivateBinPath cannot be modified after creation.");
            }

            binPaths.Add(path);
        }

        public void AddObject(string name, ObjectRetriever obj)
        {
            objects.Add(name, obj);
        }

        /// <summary>
        /// Registers an object that is created automatically not more than once per window.<br/>
        /// Example: an instance of some plugin.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="obj"></param>
        public void AddWindowSingletonObject(string name, ObjectRetriever obj)
        {
            // Both maps are filled; a duplicate name throws at the first Add, before the
            // per-window map is created.
            objects.Add(name, obj);
            windowObjects.Add(name, new Dictionary<Window, object>());
        }

        public void RemoveWindowObjects(Window wnd)
        {
            // Matching here uses the window key's equality, not Hwnd; each cached object for the
            // window is disposed and dropped, so the next GetObject for that window creates a
            // fresh one.
            foreach (Dictionary<Window, object> objdict in windowObjects.Values.Where(x => x.ContainsKey(wnd)))
            {
                object obj = objdict[wnd];
                DisposeObject(obj);
                objdict.Remove(wnd);
            }
        }

        /// <summary>
        /// Creates an object of the given type inside the domain.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="typeName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object CreateObject(string assemblyName, string typeName, params object[] parameters)
        {
            return Loader.CreateObject(assemblyName, typeName, parameters);
        }
        public object CreateObjectFromFactoryMethod(string assemblyName, string typeName, string methodName, params object[] parameters)
        {
            return Loader.CreateObjectViaFactory(assemblyName, typeName, methodName, parameters);
        }

        public object CallMethod(string name, string typename, string methodName, BindingFlags bindingFlags, params object[] parameters)
        {
            return Loader.CallMethod(name, typename, methodName, bindingFlags, parameters);
        }

        /// <summary>
        /// Returns object by its name from the domain, if there are some registered.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetObject(string name, Window wnd = null)
        {
            if (windowObjects.ContainsKey(name))
            {
                Dictionary<Window, object> objs = windowObjects[name];
                // Without an explicit window, the active window obtained from JalsalixLocator
                // becomes the cache key.
                Window window = wnd ?? JalsalixLocator.Get<ActiveWindow>().Invoke();
                int windowFoundObjQty = 0;
                if (wnd != null && objs.Count > 0)
                {
                    try
                    {
                        // Counts cached entries whose window has the same Hwnd as the requested
                        // one; entries with a null key are skipped through the null-conditional.
                        windowFoundObjQty = objs.Where(c => c.Key?.Hwnd == wnd.Hwnd).Count();
                    }
                    catch
                    {
                        /*!
                        * Priority is given to correct indication of a selected window in a cross-domain
                        * case, so windows are compared by their handles rather than by references.
                        */
                    }
                }

                // A window matched by handle returns its cached object even when this Window
                // instance differs from the stored key.
                if (wnd != null && windowFoundObjQty > 0)
                {
                    foreach (var c in objs)
                    {
                        if (c.Key.Hwnd == wnd.Hwnd)
                        {
                            return objs[c.Key];
                        }
                    }
                }
                else if (!objs.ContainsKey(window))
                {
                    // Otherwise the object is created once for the key window and cached, so later
                    // calls with the same key get that instance from the final lookup.
                    if (objects.ContainsKey(name))
                    {
                        objs.Add(window, objects[name]());
                    }
                    else
                    {
                        throw new Exception("No ObjectRetriever is specified for " + name);
                    }
                }

                return objs[window];
            }
            else if (objects.ContainsKey(name))
            {
                // Plain names are not cached: the retriever runs on every call.
                return objects[name]();
            }

            return null;
        }

        /// <summary>
        /// Unloads current App Domain
        /// </summary>
        public void Unload()
        {
            try
            {
                s_logger.LogInfo("Unload", "Try to unload AppDomain: " + Name);
                
                // Failures are only logged, never rethrown, so callers cannot tell from the call
                // whether the domain was unloaded.
                AppDomain.Unload(internalAppDomain);
                
                s_logger.LogInfo("Unload", "AppDomain is successfully unloaded: " + Name);
            }
            catch (CannotUnloadAppDomainException e)
            {
                s_logger.LogError("Unload", e.Message);
                s_logger.LogError("Unload", e.InnerException);
                s_logger.LogError("Unload", e.StackTrace);
            }
            catch (Exception ex) 
            {
                s_logger.LogFatal("Unload", "Failed to unload AppDomain: " + Name, null, ex);
            }

        }

        /// <summary>
        /// Tries to dispose object (typically, in current AppDomain)
        /// if this object is IDisposable
        /// and if there is user object with this name.
        /// </summary>
        /// <param name="name"></param>
        public void DisposeObject(string name)
        {
            if (windowObjects.ContainsKey(name))
            {
                // Cached per-window objects are disposed but remain in the cache.
                foreach (object obj in windowObjects[name].Values)
                {
                    DisposeObject(obj);
                }
            }
            else if (objects.ContainsKey(name))
            {
                // For a plain name the retriever is invoked to get the object to dispose, so what
                // is disposed depends on whether the retriever returns a shared instance or a new
                // one.
                object obj = objects[name]();
                DisposeObject(obj);
            }
        }

        private void DisposeObject(object obj)
        {
            try
            {
                // Objects that do not implement IDisposable are left alone; exceptions from
                // Dispose are logged and swallowed so one failing object does not stop the
                // caller's loop.
                if (obj is IDisposable)
                {
                    (obj as IDisposable).Dispose();
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().LogError("AppdomainProxy.DisposeObject", ex);
            }
        }
    }
}
