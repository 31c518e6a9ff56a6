/*
 * Keeps one AppDomainProxy per product id, plus a global table of named object retrievers shared
 * by all products. Manifest processing calls the add and create methods to download assemblies and
 * files through the file store, to extend a domain's private bin path, and to register named
 * objects or factories inside the product's domain. Constructor arguments are built from a
 * name-to-flag map into literal strings, COM IUnknown pointers for "App" and "Wnd", or other named
 * objects, and the pointers are released once the creation or call finishes. GetObject searches
 * the product's domain before the global table, and the unload methods dispose a fixed set of
 * named objects before unloading each domain and removing it from the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using Jalsalix.Utility;
using System.Reflection;
using Minerex.Utility;
using Jalsalix.Container.Inj.Triad.XDomain;
using Microsoft.Office.Interop.Word;

namespace Jalsalix.Container.Inj.Triad {
	public class ObjectLibrary : IObjectLibrary, ILibraryInitializer {
		private IFileStore store;
		/// <summary>
		/// Keyed by product id. Entries are created by the two-argument GetDomainProxy and removed
		/// only by the unload methods.
		/// </summary>
		private ConcurrentDictionary<string, AppDomainProxy> domains;
		/// <summary>
		/// Global retrievers keyed by name. Dictionary.Add throws ArgumentException if the same
		/// name is registered twice.
		/// </summary>
		private readonly Dictionary<string, ObjectRetriever> objects;
		private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(ObjectLibrary));

		public ObjectLibrary(IFileStore store) {
			domains = new ConcurrentDictionary<string, AppDomainProxy>();
			objects = new Dictionary<string, ObjectRetriever>();
			this.store = store;
		}

		/// <summary>
		/// Creates the proxy on first request, rooted at the store path for that version. Later
		/// calls for the same id return the existing proxy, and the version argument is then
		/// ignored.
		/// </summary>
		private AppDomainProxy GetDomainProxy(string productVersion, string productId) {
			return domains.GetOrAdd(productId, (key) => {
				var path = store.GetRootPath(productVersion, key);
				return new AppDomainProxy(key, path);
			});
		}

		/// <summary>
		/// Lookup only: returns null when the product has no domain, and never creates one.
		/// </summary>
		private AppDomainProxy GetDomainProxy(string productId) {
			AppDomainProxy d;
			domains.TryGetValue(productId, out d);
			return d;
		}

		public void AddAssembly(string productVersion, string assemblyName, string productId, params string[] downloadUri) {
			var name = new AssemblyName(assemblyName);
			AddAssembly(productVersion, name, productId, downloadUri);
		}

		/// <summary>
		/// The domain is created before the download, so a failed download still leaves an empty
		/// domain registered for the product.
		/// </summary>
		public void AddAssembly(string productVersion, AssemblyName name, string productId, params string[] downloadUris) {

			var domain = GetDomainProxy(productVersion, productId);
			store.StoreFile(productId, name, productVersion, new FileRetriever(downloadUris), false, (success, path) => {
				if (!success) {
					throw new AssemblyDownloadError(name, downloadUris);
				}
				// Adding the stored file's folder to the private bin path lets the product domain
				// resolve the assembly.
				domain.AddPrivateBinPath(path);
			});
		}

		/// <summary>
		/// Passes null where AddVersionedFile passes a version string; otherwise the two methods
		/// are identical.
		/// </summary>
		public void AddFile(string productVersion, string filename, string productId, params string[] downloadUris) {
			store.StoreFile(productId, filename, productVersion, new FileRetriever(downloadUris), false, null,
				(success, path) => {
					if (!success) {
						throw new FileDownloadError(filename, downloadUris);
					}
				});
		}

		public void AddVersionedFile(string productVersion, string filename, string productId, string version, params string[] downloadUris) {
			store.StoreFile(productId, filename, productVersion, new FileRetriever(downloadUris), false, version,
				(success, path) => {
					if (!success) {
						throw new FileDownloadError(filename, downloadUris);
					}
				});
		}

		public void AddGlobalInitializerObjectReference(object obj, string name) {
			objects.Add(name, () => obj);
		}

		public void AddGlobalObjectRetriever(ObjectRetriever retriever, string name) {
			objects.Add(name, retriever);
		}

		/// <summary>
		/// This can create the product's domain as a side effect.
		/// </summary>
		public void AddInitializerObjectReference(object obj, string name, string productVersion, string productId) {
			GetDomainProxy(productVersion, productId).AddObject(name, () => obj);
		}

		/// <summary>
		/// Each map entry yields one argument. A false flag passes the key string itself, while a
		/// true flag resolves the key to an object. For example, an entry "Mode" set to false
		/// yields the string "Mode" as that argument.
		/// </summary>
		private object[] ConvertStringParamsToObjects(string productId, Dictionary<string, bool> callparams, out List<object> wrappedObjects) {
			var parameters = new List<object>();
			wrappedObjects = new List<object>();
			if (callparams != null) {
				foreach (var kv in callparams) {
					var key = kv.Key;
					// if the JavaScript object key is strongly typed the bool will be false indicating that we can directly pass the value 

					if (!kv.Value) {
						parameters.Add(key);
					} else if (key == "App") {
						// GetIUnknownForObject adds a COM reference, so the pointer is also
						// recorded in wrappedObjects for the caller to release after use.
						var appPointer = Marshal.GetIUnknownForObject(GetObject(key, productId, null));
						wrappedObjects.Add(new ReleasablePtr(appPointer));
						parameters.Add(appPointer);
					} else if (key == "Wnd") {
						// ActiveWindow is resolved from the locator as a delegate and invoked to
						// obtain the current window.
						var activeWindowPointer = Marshal.GetIUnknownForObject(JalsalixLocator.Get<ActiveWindow>()());
						wrappedObjects.Add(new ReleasablePtr(activeWindowPointer));
						parameters.Add(activeWindowPointer);
					} else {
						// Other keys are looked up as named objects; an unknown name yields a null
						// argument.
						parameters.Add(GetObject(key, productId, null));
					}
				}
			}

			return parameters.ToArray();
		}

		/// <summary>
		/// Registration is lazy: arguments are resolved and a new object is created every time the
		/// registered lambda runs. A failure is logged and null is returned.
		/// </summary>
		public void CreateObjectInitializer(string name, string productVersion, string productId, string assemblyName, string typeName, Dictionary<string, bool> callparams) {
			var domainProxy = GetDomainProxy(productVersion, productId);
			domainProxy.AddObject(name, () => {
				List<object> wrappedObjects = null;
				try {
					var parms = ConvertStringParamsToObjects(productId, callparams, out wrappedObjects);
					return domainProxy.CreateObject(assemblyName, typeName, parms);
				} catch (Exception e) {
					logger.LogError("CreateObjectInitializer", $"Failed to create an object: Global Name {name}, Product Id: {productId}, Product Version: {productVersion}, Assembly Name: {assemblyName}, Type Name: {typeName}", callparams, e);
				} finally {
					ReleasePointers(wrappedObjects);
				}
				return null;
			});
		}

		/// <summary>
		/// The object is created once, right away, and the registered lambda always returns that
		/// same instance. Failures are logged and not rethrown, so the name is then left
		/// unregistered.
		/// </summary>
		public void CreateSingletonObjectInitializer(string name, string productVersion, string productId, string assemblyName, string typeName, string ctorMethod, Dictionary<string, bool> callparams) {
			List<object> wrappedObjects = null;
			try {
				var domainProxy = GetDomainProxy(productVersion, productId);
				var parms = ConvertStringParamsToObjects(productId, callparams, out wrappedObjects);
				// An empty ctorMethod means a constructor call; otherwise the named factory method
				// builds the object.
				if (string.IsNullOrEmpty(ctorMethod)) {
					var obj = domainProxy.CreateObject(assemblyName, typeName, parms);
					domainProxy.AddObject(name, () => obj);
				} else {
					var obj = domainProxy.CreateObjectFromFactoryMethod(assemblyName, typeName, ctorMethod, parms);
					domainProxy.AddObject(name, () => obj);
				}
			} catch (Exception e) {
				logger.LogError("CreateSingletonObjectInitializer", $"Failed to create an object: Global Name {name}, Product Id: {productId}, Product Version: {productVersion}, Assembly Name: {assemblyName}, Type Name: {typeName}, Ctor Method: {ctorMethod ?? string.Empty}", callparams, e);
			} finally {
				ReleasePointers(wrappedObjects);
			}
		}

		public void CreateWindowSingletonObjectInitializer(string name, string productVersion, string productId, string assemblyName, string typeName, string ctorMethod, Dictionary<string, bool> callparams) {
			var domainProxy = GetDomainProxy(productVersion, productId);
			// Creation is deferred until the domain proxy invokes this factory, and it follows the
			// same constructor-or-factory choice as the eager singleton.
			domainProxy.AddWindowSingletonObject(name, () => {
				List<object> wrappedObjects = null;
				try {
					var parms = ConvertStringParamsToObjects(productId, callparams, out wrappedObjects);
					object obj;
					if (string.IsNullOrEmpty(ctorMethod)) {
						obj = domainProxy.CreateObject(assemblyName, typeName, parms);
					} else {
						obj = domainProxy.CreateObjectFromFactoryMethod(assemblyName, typeName, ctorMethod, parms);
					}
					return obj;
				} catch (Exception e) {
					logger.LogError("CreateSingletonObjectInitializer", $"Failed to create an object: Global Name {name}, Product Id: {productId}, Product Version: {productVersion}, Assembly Name: {assemblyName}, Type Name: {typeName}, Ctor Method: {ctorMethod ?? string.Empty}", callparams, e);
				} finally {
					ReleasePointers(wrappedObjects);
				}
				return null;
			});
		}

		public void CallTypeMethod(string productVersion, string productId, string assemblyName, string typeName, string method, Dictionary<string, bool> callparams) {
			List<object> wrappedObjects = null;
			try {
				var domainProxy = GetDomainProxy(productVersion, productId);
				var parms = ConvertStringParamsToObjects(productId, callparams, out wrappedObjects);
				// Only public static methods are bound, so method must name a static member of
				// typeName.
				domainProxy.CallMethod(assemblyName, typeName, method, BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, parms);
			} catch (Exception e) {
				logger.LogError("CallTypeMethod", $"Failed to call a method: Global Name {method}, Product Id: {productId}, Product Version: {productVersion}, Assembly Name: {assemblyName}, Type Name: {typeName}", callparams, e);
			} finally {
				ReleasePointers(wrappedObjects);
			}
		}

		/// <summary>
		/// The list is null when a failure happened before argument conversion began, for example
		/// in GetDomainProxy.
		/// </summary>
		private void ReleasePointers(List<object> wrappedObjects) {
			if (wrappedObjects == null) {
				return;
			}

			foreach (var item in wrappedObjects) {
				if (item is IDisposable) {
					(item as IDisposable).Dispose();
				}
			}
		}

		public void DisposeObject(string name, string productId) {
			var domainProxy = GetDomainProxy(productId);
			if (domainProxy != null) {
				domainProxy.DisposeObject(name);
			}
		}

		/// <summary>
		/// If the product has no domain, null is returned without consulting the global table;
		/// otherwise domain objects take precedence over global ones with the same name.
		/// </summary>
		public object GetObject(string name, string productid, Window wnd = null) {
			var domainProxy = GetDomainProxy(productid);
			if (domainProxy == null) {
				return null;
			}

			var obj = domainProxy.GetObject(name, wnd);
			if (obj != null) {
				return obj;
			}

			if (objects.ContainsKey(name)) {
				return objects[name]();
			}

			return null;
		}

		public object GetObject(string name) {
			if (objects.ContainsKey(name)) {
				return objects[name]();
			}

			return null;
		}

		/// <summary>
		/// Unlike the other lookups, a missing domain throws here instead of returning null.
		/// </summary>
		public void SetAppDomainsData(string productId, string name, object data) {
			var domainProxy = GetDomainProxy(productId);
			if (domainProxy != null) {
				domainProxy.Loader.SetDomainData(name, data);
			} else {
				throw new Exception("No domain found for ID: " + productId);
			}
		}

		public void UnloadDomains() {
			var toRemove = new List<string>();

			// Forces a full collection and runs pending finalizers twice around the wait before
			// unloading, but only when at least one domain exists.
			if (domains.Values.Any()) {
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();
			}

			// Removal is deferred to the second loop, so the map is not modified while it is being
			// enumerated. A domain whose unload throws is kept in the map.
			foreach (var domain in domains.Values) {
				try {
					UnloadDomain(domain);
					toRemove.Add(domain.Name);
				} catch (Exception) {
				}

			}

			foreach (var key in toRemove) {
				AppDomainProxy domainProxy;
				domains.TryRemove(key, out domainProxy);
			}
		}

		public void UnloadDomain(string productId) {
			if (domains.ContainsKey(productId)) {
				var domain = domains[productId];
				// If UnloadDomain throws, the TryRemove below is skipped and the entry stays in
				// the map.
				UnloadDomain(domain);
				domains.TryRemove(productId, out domain);
			}
		}

		/// <summary>
		/// Calls RemoveWindowObjects for the window on every loaded domain.
		/// </summary>
		public void RemoveWindowObjects(Window wnd) {
			foreach (var proxy in domains.Values) {
				proxy.RemoveWindowObjects(wnd);
			}
		}

		public bool CheckProductLoaded(string productId) {
			return GetDomainProxy(productId) != null;
		}

		/// <summary>
		/// Takes the first public member matching the name. A method is invoked with no arguments;
		/// a field or property is read; any other member kind yields null.
		/// </summary>
		private object GetObjectViaReflect(object parent, string name) {
			var members = parent.GetType().GetMember(name);
			if (members.Length > 0) {
				var member = members[0];
				if (member.MemberType == MemberTypes.Method) {
					return ((MethodInfo)member).Invoke(parent, null);
				}

				if (member.MemberType == MemberTypes.Field) {
					return ((FieldInfo)member).GetValue(parent);
				}

				if (member.MemberType == MemberTypes.Property) {
					return ((PropertyInfo)member).GetValue(parent);
				}
			}

			return null;
		}

		private void UnloadDomain(AppDomainProxy domain) {
			try {
				// These three named objects are disposed before the domain is unloaded. A failure
				// is logged and rethrown, so callers see the exception.
				domain.DisposeObject("Dealproof");
				domain.DisposeObject("DraftingDataFactory");
				domain.DisposeObject("ParalegalProcessor");
				domain.Unload();
			} catch (Exception e) {
				logger.LogFatal("UnloadDomain", $"Failed to unload domain: {domain.Name}.", null, e);
				throw e;
			}

		}
	}
}
