using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Jalsalix.NuGetClient;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    using System.Collections;

    using Microsoft.Win32;

    using ManifestModels;

    /// <summary>
    /// Content parser. Creates ILibrary based on content manifest. 
    /// </summary>
    public class DefaultManifestParser : IManifestParserProductHelper
    {
        #region Data Members

        /// <summary>
        /// Version manager.
        /// </summary>
        private VersionManager versionManager = Minerex.Utility.JalsalixLocator.Get<VersionManager>();

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(DefaultManifestParser));

        /// <summary>
        /// Root folder for InjectionLibrary. Data will be stored in APPDATA\Local\TRIAD
        /// </summary>
        private const string ROOT_TRIAD = "TRIAD";

        private const string ROOT_TRIAD_BINARY_CACHE = "BinaryCache";

        private const string ROOT_TRIAD_PLAIN_FILE_CACHE = "PlainFilesCache";

        #endregion

        #region Public methods

        /// <summary>
        /// Manifest fetcher.
        /// </summary>
        /// <param name="manifest">Content manifest.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="productId">Product Id.</param>
        /// <param name="library">Library.</param>
        /// <param name="fileStore">File store.</param>
        public void Process(ProductModel manifest, string productVersion, string productId, ILibraryInitializer library, IFileStore fileStore)
        {
            // The manifest is read in a fixed order: resources first, then settings copy, then the
            // target version is marked current. A failure inside LoadResources is logged and
            // rethrown, so a failed load leaves the current version as it was; a failure inside
            // CopySettings is logged and swallowed.
            s_logger.LogInfo(nameof(Process), $"Starting manifest handling. Product id: {productId}.");
            var watch = Stopwatch.StartNew();

            var metadata = manifest.Metadata;

            //load resources from manifest
            LoadResources(metadata, productVersion, productId, library);

            //copy settings
            CopySettings(productId);

            watch.Stop();
            // Runs after the stopwatch stops, so the logged duration covers only resource loading
            // and settings copy.
            versionManager.SetTargetToCurrent(productId);
            s_logger.LogInfo(nameof(Process), $"Manifest handling is completed in {(int)watch.Elapsed.TotalSeconds} sec. Product id: {productId}.");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Get resources assemblies and plain files and add files to library.
        /// </summary>
        /// <param name="metadata">metadata from manifest.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="productId">Product id.</param>
        /// <param name="library">Library.</param>
        private void LoadResources(MetadataModel metadata, string productVersion, string productId, ILibraryInitializer library)
        {
            try
            {
                s_logger.LogInfo(nameof(LoadResources), $"Start loading resources of {productId}.");
                var resources = metadata.Resources;

                // A manifest with no resources list is not an error; nothing is loaded and no
                // cache folder is created.
                if (resources == null)
                {
                    return;
                }
                // Every product shares this binary cache under
                // LocalApplicationData\TRIAD\BinaryCache; packages are unpacked into
                // "<id>.<version>" subfolders here.
                string binaryCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD, ROOT_TRIAD_BINARY_CACHE);

                Directory.CreateDirectory(binaryCachePath);

                foreach (var resourceModel in resources)
                {
                    var type = resourceModel.Type;
                    var source = resourceModel.Url;

                    // One resource without a URL aborts the whole loop, so resources after it are
                    // not loaded either; the outer catch logs and rethrows it.
                    if (string.IsNullOrEmpty(source))
                    {
                        throw new Exception("Resources are specified in manifest, but source is null or empty.");
                    }

                    // The type string must match "NugGetPackage" exactly apart from case; any
                    // other spelling falls through and the resource is silently skipped.
                    if (string.Equals(type, "NugGetPackage", StringComparison.OrdinalIgnoreCase))
                    {
                        string packageId = resourceModel.Id;
                        // The package version comes from the product's target version, not from
                        // the manifest entry, so every package of a product is fetched at the same
                        // version.
                        string packageVersion = NuGetUtils.NormalizeVersion(versionManager.GetTargetProductVersion(productId));

                        // ToArray forces the lazy enumeration here, so download and directory
                        // errors surface before any file is registered.
                        var toLoad = GetFilesToLoad(packageId, packageVersion, source, binaryCachePath).ToArray();

                        foreach (var item in toLoad)
                        {
                            AddFileToLibrary(item, productVersion, productId, library);
                        }

                        // Objects are created only after all package files are registered, so the
                        // config can refer to assemblies from this package.
                        CreateObjects(productId, productVersion, resourceModel.Id, library);
                    }

                    if (string.Equals(type, "PlainFile", StringComparison.OrdinalIgnoreCase))
                    {
                        AddPlainFileToLibrary(resourceModel, productVersion, productId, library);
                    }
                }

                s_logger.LogInfo(nameof(LoadResources), $"Resources loaded successfully for {productId}.");
            }
            catch (Exception ex)
            {
                // Any failure, including AddFileToLibraryException and PackageDownloadException,
                // ends the remaining resources and is logged, then passed on to the caller.
                s_logger.LogError(nameof(LoadResources), $"Failed to load resources for {productId} with eroor:" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Get plain file from file source specified in manifest and add it to library.
        /// </summary>
        /// <param name="resourceModel">Resource model from manifest.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="productId">Product id.</param>
        /// <param name="library">Library.</param>
        private void AddPlainFileToLibrary(ResourceModel resourceModel, string productVersion, string productId, ILibraryInitializer library)
        {
            try
            {
                string binaryCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ROOT_TRIAD, ROOT_TRIAD_PLAIN_FILE_CACHE);

                // The resource id becomes a relative path under the plain files cache; ids such as
                // "..\x" are rejected below.
                var destinationPath = Path.Combine(binaryCachePath, resourceModel.Id);

                if (!IsInsideFolder(binaryCachePath, destinationPath))
                {
                    throw new ArgumentException("Resource id points outside of the plain files cache: " + resourceModel.Id);
                }

                // A cached copy wins: once a file exists in the cache, the manifest URL is no
                // longer used for it.
                if (File.Exists(destinationPath))
                {
                    library.AddFile(productVersion, resourceModel.Id, productId, new string[] { destinationPath });
                    return;
                }

                // On a cache miss the URL is registered first, and the copy below expects the
                // library to have placed the file in the product's file store by the time AddFile
                // returns.
                library.AddFile(productVersion, resourceModel.Id, productId, new string[] { resourceModel.Url });

                {
                    IFileStore store = Minerex.Utility.JalsalixLocator.Get<IFileStore>();

                    string storeRoot = store.GetRootPath(productVersion, productId);
                    string source = Path.Combine(storeRoot, resourceModel.Id);

                    if (!IsInsideFolder(storeRoot, source))
                    {
                        throw new ArgumentException("Resource id points outside of the file store: " + resourceModel.Id);
                    }

                    if (!Directory.Exists(binaryCachePath))
                    {
                        Directory.CreateDirectory(binaryCachePath);
                    }

                    // Overwrites an existing cache entry, so the next start registers the cached
                    // path instead of the URL.
                    File.Copy(source, destinationPath, true);
                }
            }
            catch (Exception ex)
            {
                s_logger.LogFatal(nameof(AddPlainFileToLibrary), "Unable to add plain file " + resourceModel.Name + ":" + resourceModel.Id + ". URL:" + resourceModel.Url, exception: ex);

                // Unlike package files, a failed plain file is rethrown, which stops LoadResources
                // for all later resources.
                throw new AddFileToLibraryException("Unable to add plain file " + resourceModel.Name + ":" + resourceModel.Id + " URL:" + resourceModel.Url, ex);
            }
        }

        /// <summary>
        /// Add file to library.
        /// </summary>
        /// <param name="source">map of source path to destination path</param>
        /// <param name="productVersion">product version</param>
        /// <param name="productId">product Id</param>
        /// <param name="library">library</param>
        private void AddFileToLibrary(Tuple<string, string> source, string productVersion, string productId, ILibraryInitializer library)
        {
            try
            {
                // The trailing separator makes MakeRelativeUri treat the package folder as a
                // directory; without it the folder name itself would be lost. Example: base
                // "C:\c\Pkg.1.0.0\" and file "C:\c\Pkg.1.0.0\x64\a.dll" give "x64/a.dll".
                var baseUri = new Uri(source.Item1 + "\\");
                var fileUri = new Uri(source.Item2);

                // The result uses forward slashes and URI escaping, e.g. a space becomes "%20";
                // non-DLL files are registered under this relative name.
                string destinationPath = baseUri.MakeRelativeUri(fileUri).ToString();

                // For "x64/a.dll" this gives "x64"; for a file at the package root it is empty,
                // which CheckBitness treats as fitting any process.
                string relativePath = Path.GetDirectoryName(destinationPath);

                if (Path.GetExtension(source.Item2).ToLower() == ".dll")
                {
                    // Registration errors for a single file are logged and skipped so the rest of
                    // the package still loads; only errors in path handling above reach the outer
                    // catch.
                    try
                    {
                        // Assemblies are registered by file name without extension, so an x86 and
                        // x64 copy of the same DLL must never both pass this check.
                        if (CheckBitness(relativePath))
                        {
                            library.AddAssembly(productVersion, Path.GetFileNameWithoutExtension(source.Item2), productId, new string[] { source.Item2 });
                        }
                    }
                    catch (Exception ex)
                    {
                        s_logger.LogFatal(nameof(AddFileToLibrary), "Unable to load assembly " + source.Item2 + " to library for the product. Product Id: " + productId + ". Product version: " + productVersion + ".", exception: ex);
                    }
                }
                else
                {
                    try
                    {
                        library.AddFile(productVersion, destinationPath, productId, new string[] { source.Item2 });
                    }
                    catch (Exception ex)
                    {
                        s_logger.LogFatal(nameof(AddFileToLibrary), "Unable to load plain file " + source.Item2 + " to library for the product. Product Id: " + productId + ". Product version: " + productVersion + ".", exception: ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AddFileToLibraryException("Unable to add file at " + source.Item2 + " to library.", ex);
            }
        }

        /// <summary>
        /// Checks path for 86 or 64 directory in path, and checks current environment platform.
        /// </summary>
        /// <param name="relativePath">Path to be checked</param>
        /// <returns>True if the library fits the current process.</returns>
        private bool CheckBitness(string relativePath)
        {
            // Only the immediate folder name counts, and only when it is exactly "x64" or "x86". A
            // deeper path such as "lib/x64" matches neither and is loaded in any process.
            if (!string.IsNullOrEmpty(relativePath))
            {
                switch (relativePath.ToLower())
                {
                    case "x64": //64 bit libraries
                        if (Environment.Is64BitProcess)
                        {
                            return true;
                        }
                        break;
                    case "x86": //32 bit libraries
                        if (!Environment.Is64BitProcess)
                        {
                            return true;
                        }
                        break;
                    default: //"cross" bit libraries
                        return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolve package and get files from package.
        /// </summary>
        /// <param name="packageId">Package id.</param>
        /// <param name="packageVersion">Package version.</param>
        /// <param name="source">Package repository.</param>
        /// <param name="packageInstallPath">Install directory.</param>
        /// <returns>Tuple of file source and destination.</returns>
        private IEnumerable<Tuple<string, string>> GetFilesToLoad(string packageId, string packageVersion, string source, string packageInstallPath)
        {
            var package = ResolvePackage(packageId, packageVersion, source, packageInstallPath);

            // If the client reports no packages, the files are still taken from "<id>.<version>"
            // in the cache, which assumes an earlier run unpacked it there. If that folder is
            // missing, EnumerateFiles throws.
            if (package.Any())
            {
                foreach (var pkg in package)
                {
                    string pkgBasePath = Path.Combine(packageInstallPath, $"{pkg.Id}.{pkg.Version}");

                    // Enumeration is lazy; a missing package folder throws only when the caller
                    // starts iterating.
                    foreach (string file in Directory.EnumerateFiles(pkgBasePath, "*.*", SearchOption.AllDirectories))
                    {
                        if (ExcludeFile(file))
                        {
                            continue;
                        }

                        yield return Tuple.Create(pkgBasePath, file);
                    }
                }
            }
            else
            {
                var pkgBasePath = Path.Combine(packageInstallPath, $"{packageId}.{packageVersion}");

                foreach (string file in Directory.EnumerateFiles(pkgBasePath, "*.*", SearchOption.AllDirectories))
                {
                    if (ExcludeFile(file))
                    {
                        continue;
                    }

                    yield return Tuple.Create(pkgBasePath, file);
                }
            }
        }

        /// <summary>
        /// Resolve package in repository.
        /// </summary>
        /// <param name="packageId">Package id.</param>
        /// <param name="packageVersion">Package version.</param>
        /// <param name="source">Package repository.</param>
        /// <param name="packageInstallPath">Install directory.</param>
        /// <returns>Resolved packages.</returns>
        private IEnumerable<PackageInfo> ResolvePackage(string packageId, string packageVersion, string source, string packageInstallPath)
        {
            try
            {
                s_logger.LogInfo(nameof(ResolvePackage), "Resolve package " + packageId + " " + packageVersion + " from repository " + source);

                var client = new Jalsalix.NuGetClient.NuGetClient();

                //downloading nuget packages
                return client.GetPackage(packageId, packageVersion, source, packageInstallPath, prerelease: false);
            }
            catch (Exception ex)
            {
                s_logger.LogError(nameof(ResolvePackage), "Unable to download package " + packageId + " " + packageVersion + " from repository " + source);

                throw new PackageDownloadException("Unable to download package " + packageId + "." + packageVersion + " from repository " + source + ".", ex);
            }
        }

        /// <summary>
        /// Get product base directory (product base path)
        /// </summary>
        /// <returns>Product base path.</returns>
        private string GetProductBaseDirectory()
        {
            string path = string.Empty;
            RegistryKey localMachineKey = null;

            try
            {
                localMachineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Word\Addins\MinerexCalleriaDesktopFramework.Word\");

                // The value is expected to be a URI or path to the manifest; InitPackages uses its
                // folder.
                path = localMachineKey.GetValue("Manifest").ToString();
            }
            finally
            {
                // The checks run in finally, so if OpenSubKey or GetValue threw, that exception is
                // replaced by the one raised here.
                if (localMachineKey == null)
                {
                    throw new ResolveProductInstallationPathException("Failed to get product location based on the regester key " + @"SOFTWARE\Microsoft\Office\Word\Addins\MinerexCalleriaDesktopFramework.Word\" + ".", null);
                }

                if (string.IsNullOrEmpty(path))
                {
                    throw new ResolveProductInstallationPathException("Failed to get product location due to the value of the key " + @"SOFTWARE\Microsoft\Office\Word\Addins\MinerexCalleriaDesktopFramework.Word\" + " is null or empty.", null);
                }

                if (localMachineKey != null)
                {
                    localMachineKey.Close();
                }
            }
            return path;
        }

        /// <summary>
        /// Initialize product packages.
        /// </summary>
        private void InitPackages()
        {
            try
            {
                var rbapath = GetProductBaseDirectory();

                s_logger.LogInfo(nameof(InitPackages), $"Product base directory is {rbapath}.");

                string packagesDir = System.Uri.UnescapeDataString(Path.Combine(Path.GetDirectoryName(new UriBuilder(rbapath).Path), "nupkg"));

                if (!Directory.Exists(packagesDir))
                {
                    s_logger.LogInfo(nameof(InitPackages), $"No packages found for restore at {packagesDir}.");
                    // A missing nupkg folder means nothing to restore and is not an error.
                    return;
                }

                var client = new Jalsalix.NuGetClient.NuGetClient();

                var rbaPackagesDirectory = client.GetGlobalPackagesFolder();

                if (!Directory.Exists(rbaPackagesDirectory))
                {
                    Directory.CreateDirectory(rbaPackagesDirectory);
                }

                client.InitPackages(packagesDir, rbaPackagesDirectory);
            }
            catch (Exception e)
            {
                s_logger.LogError(nameof(InitPackages), $"Failed to restore packages.", exception: e);
                // Rethrown after logging, unlike LoadResources, so callers must handle restore
                // failures.
                throw;
            }
        }

        /// <summary>
        /// Check if path belongs to the nupkg type.
        /// </summary>
        /// <param name="path">Path to check.</param>
        /// <returns>True for a nupkg file.</returns>
        private bool ExcludeFile(string path)
        {
            // The downloaded .nupkg archive sits in the package folder beside its extracted
            // contents and must not be registered as a product file.
            return Path.GetExtension(path).Equals(".nupkg", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check that a path resolves to a location below the given folder.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling folder with the same prefix from passing,
            // e.g. root "C:\A\Cache" would otherwise accept "C:\A\CacheX\f". GetFullPath resolves
            // ".." before comparing.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Create dependency injection objects from the package config
        /// </summary>
        /// <param name="productId">Product id.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="packageId">Package id.</param>
        /// <param name="library">Library.</param>
        private void CreateObjects(string productId, string productVersion, string packageId, ILibraryInitializer library)
        {
            // The config is looked up in the per-process file store, not in the package folder, as
            // "<packageId>.json" under the product id and version.
            var store = Minerex.Utility.JalsalixLocator.Get<IFileStore>().GetRootPath(productVersion, productId);

            string cfgFile = Path.Combine(store, packageId + ".json");

            if (File.Exists(cfgFile))
            {
                // A config file holding "null" gives a null list, and the foreach then throws into
                // LoadResources' catch.
                var dlls = JsonConvert.DeserializeObject<IEnumerable<PackageConfigModel>>(File.ReadAllText(cfgFile));

                foreach (var dll in dlls)
                {
                    // The type match is case-sensitive; unknown types are logged and skipped, not
                    // treated as errors.
                    switch (dll.Type)
                    {
                        case "method": //singleton method execute (only method without values)
                            library.CallTypeMethod(productVersion, productId, dll.AssemblyName, dll.TypeName, dll.Method, dll.Params);
                            break;
                        case "singleton": //singleton object execute
                            library.CreateSingletonObjectInitializer(dll.Name, productVersion, productId, dll.AssemblyName, dll.TypeName, dll.Method, dll.Params);
                            break;
                        case "object": //object execute
                            library.CreateObjectInitializer(dll.Name, productVersion, productId, dll.AssemblyName, dll.TypeName, dll.Params);
                            break;
                        case "window_singleton":
                            library.CreateWindowSingletonObjectInitializer(dll.Name, productVersion, productId, dll.AssemblyName, dll.TypeName, dll.Method, dll.Params);
                            break;
                        default:
                            s_logger.LogWarn(nameof(CreateObjects), $"Unexpected object type: {dll.Type}");
                            break;
                    }
                }
            }
            else
            {
                s_logger.LogWarn(nameof(CreateObjects), "No DLL config provided for package. Product Id: " + productId + ", Package: " + packageId);
            }
        }

        private void CopySettings(string productId)
        {
            try
            {
                CopySettingsHelper.CopySettings(productId);
            }
            catch(Exception e)
            {
                // A failed settings copy is logged only, so Process still marks the target version
                // as current.
                s_logger.LogError("Exception when copying settings", e);
            }
        }

        #endregion
    }
}
