/*
 * Contract that a manifest processor uses to set up a product's library. It registers plain,
 * versioned and assembly files to fetch from one or more download URIs. It declares objects to
 * build from an assembly and type, through a named constructor or method. It also adds existing
 * objects or ObjectRetrievers under a name, scoped either to a product version and source or
 * globally.
 */
using Jalsalix.Container.Inj.Triad.XDomain;
using System.Collections.Generic;
using System.Reflection;


namespace Jalsalix.Container.Inj.Triad
{
	public interface ILibraryInitializer
	{
		/// <summary>
		/// downloadUri is a params array, so callers may pass several URIs, one, or none.
		/// </summary>
		void AddFile(string productVersion, string filename, string sourceId, params string[] downloadUri);
		/// <summary>
		/// Same as AddFile, but it carries an explicit file version string alongside the product
		/// version.
		/// </summary>
		void AddVersionedFile(string productVersion, string filename, string sourceId, string version, params string[] downloadUri);
		void AddAssembly(string productVersion, string assemblyName, string sourceId, params string[] downloadUri);
		void AddAssembly(string productVersion, AssemblyName name, string sourceId, params string[] downloadUri);
		/// <summary>
		/// callparams maps parameter names to booleans. The interface leaves their meaning to the
		/// implementation.
		/// </summary>
		void CreateSingletonObjectInitializer(string name, string productVersion, string sourceId, string assemblyName, string typeName, string ctorMethod, Dictionary<string, bool> callparams);
		void CallTypeMethod(string productVersion, string productId, string assemblyName, string typeName, string method, Dictionary<string, bool> callparams);

		/// <summary>
		/// Counterpart of CreateSingletonObjectInitializer for window-bound singletons. It matches
		/// IObjectLibrary.GetObject, which takes an optional Word Window.
		/// </summary>
		void CreateWindowSingletonObjectInitializer(string name, string productVersion, string sourceId, string assemblyName, string typeName, string ctorMethod, Dictionary<string, bool> callparams);

		void CreateObjectInitializer(string name, string productVersion, string sourceId, string assemblyName, string typeName, Dictionary<string, bool> callparams);

		void AddInitializerObjectReference(object obj, string name, string productVersion, string sourceId);
		void AddGlobalInitializerObjectReference(object obj, string name);

		void AddGlobalObjectRetriever(ObjectRetriever retriever, string name);
	}
}
