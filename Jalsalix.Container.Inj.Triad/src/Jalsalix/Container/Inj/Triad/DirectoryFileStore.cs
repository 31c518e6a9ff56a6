/*
 * Stores files per product id and version under a per-process folder in local application data,
 * named from the executing assembly's version plus "_PID" and the current process id. The
 * constructor fixes that root first: it clears a leftover folder for the same process id, then
 * renames a waiting "_TEMP" folder into place or creates an empty one. Every other member builds
 * paths from DefaultRoot. The StoreFile overloads write streams supplied by an IFileRetriever into
 * root\collection\version, GetResourceStreamById reads them back with a fallback to the shared
 * plain files cache, and GetStoredFiles lists product folders with their ".vi" entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad
{

    /// <summary>
    /// Store for files.
    /// </summary>
    public class DirectoryFileStore : IFileStore
    {
        /// <summary>
        /// Gets or sets root for the file store.
        /// </summary>
        public string DefaultRoot { get; private set; }


        /// <summary>
        /// Provides all stored files inside file root.
        /// Expect Files to be stored in folders => every folder is a product id
        /// Each product folder contains file named ".ProductId.vi", which contains filename and exported methods separated by '%' sign
        /// </summary>
        /// <returns>Stored products.</returns>
        public List<ProductInfo> GetStoredFiles()
        {
            // Each immediate subfolder of the root is treated as one product, and every product
            // gets the fixed version "1.0.0" whatever folders it holds.
            var subFolders = Directory.GetDirectories(DefaultRoot);
            var products = new List<ProductInfo>();
            // Every '%' becomes " - " for display, so a line "a.dll%Init" is shown as "a.dll -
            // Init".
            Func<string,string> changeSplitter = fileName => fileName.Replace("%", " - ");

            foreach (var folder in subFolders)
            {
                Console.WriteLine(folder);
                var productId = Path.GetFileName(folder);
                var product = new ProductInfo() { ProductId = productId, ProductVersion = "1.0.0" };
                try
                {
                    // The ".vi" file is read from directly inside the product folder, e.g.
                    // "Foo\.Foo.vi". If it is missing or unreadable, the exception is only logged
                    // and Dlls keeps its default.
                    var methods = File.ReadAllLines(Path.Combine(folder, string.Format(".{0}.vi", productId)));
                    for(int i=0; i < methods.Length; i++)
                    {
                        methods[i] = changeSplitter(methods[i]);
                    }
                    product.Dlls = methods;
                }
                catch (Exception ex)
                {
                    Utility.LoggerFactory.GetLogger().LogError("The .vi file was not found for one of the products in " + folder + " directory", ex);
                }

                // The product is listed whether or not its ".vi" file could be read.
                products.Add(product);
            }
            return products;
        }

        /// <summary>
        /// Initialize DirectoryFileStore.
        /// </summary>
        public DirectoryFileStore()
        {
            // This runs before the root is worked out, and any exception it meets is logged and
            // swallowed, so construction goes on.
            CheckDebuggingMode();

            var root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD", Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // IL-6241 causes to fail because product folder is being used - so use TEMP folder
            var tempRoot = root + "_TEMP";

            //store the path where current productId will store the objects
            var finalRoot = root + "_PID" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();

            // A folder for the same process id can only be left from an earlier process. If
            // deleting it fails, the failure is logged and its old contents stay.
            if (Directory.Exists(finalRoot))
            {
                try
                {
                    Directory.Delete(finalRoot, true);
                }
                catch (Exception ex)
                {
                    Utility.LoggerFactory.GetLogger().LogError("Cannot delete " + finalRoot + " folder ", ex);
                }
            }

            if (Directory.Exists(tempRoot))
            {
                try
                {
                    // Directory.Move fails when the target still exists or the temp folder is in
                    // use. The catch below then falls back to a fresh, empty root.
                    Directory.Move(tempRoot, finalRoot); // rename TEMP to correct PID - every other app instance has unique PID so there won's be any folder clash.
                }
                catch (Exception ex)
                {
                    Utility.LoggerFactory.GetLogger().LogError(nameof(DirectoryFileStore), "Cannot move " + tempRoot + " to " + finalRoot, ex);

                    if (Directory.Exists(finalRoot))
                    {
                        try
                        {
                            Directory.Delete(finalRoot, true); // delete folder if exists - can happen e.g. PID of app instance was used before but was restarted
                        }
                        catch (Exception e)
                        {
                            Utility.LoggerFactory.GetLogger().LogError("Cannot delete " + finalRoot + " folder ", e);
                        }
                    }

                    // After this point the root exists, either as a folder that could not be
                    // deleted or as a newly created one.
                    if (!Directory.Exists(finalRoot)) // always create new folder. Should not be called.
                    {
                        Directory.CreateDirectory(finalRoot);
                    }
                }
            }
            else if (!Directory.Exists(finalRoot)) // always create new folder. Should not be called.
            {
                Directory.CreateDirectory(finalRoot);
            }
            // DefaultRoot is set only here, so all paths used by other members depend on the
            // constructor having finished.
            DefaultRoot = finalRoot;
        }

        /// <summary>
        /// Get root path for file store.
        /// </summary>
        /// <param name="productVersion">Product version</param>
        /// <param name="id">Product Id</param>
        public string GetRootPath(string productVersion, string id)
        {
            // The product folder is created on demand, so callers get a path that exists unless
            // creation throws.
            string productPath = Path.Combine(this.DefaultRoot, id, productVersion);

            if (!Directory.Exists(productPath))
            {
                Directory.CreateDirectory(productPath);
            }

            return productPath;
        }

        private void CheckDebuggingMode()
        {
            try
            {
                // IsDebuggingMode returns a nullable value. Configs are restored and the mode file
                // is removed only when it has no value; true or false leave things untouched.
                if (!Utility.DebuggingModeHelper.IsDebuggingMode().HasValue)
                {
                    Utility.DebuggingModeHelper.RestoreConfigs(true);
                    Utility.DebuggingModeHelper.RemoveDebuggingModeFile();
                }
            }
            catch (Exception e)
            {
                Utility.LoggerFactory.GetLogger().LogError("Exception when restoring settings", e);
            }
        }

        /// <summary>
        /// Looks in root\product\version first, then in the shared
        /// LocalApplicationData\TRIAD\PlainFilesCache that is not split by version. Returns null
        /// when neither copy exists. The caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream GetResourceStreamById(string productId, string productVersion, string resourceId)
        {
            string productPath = Path.Combine(this.DefaultRoot, productId, productVersion);

            if (!Directory.Exists(productPath))
            {
                Directory.CreateDirectory(productPath);
            }

            string resourcePath = Path.Combine(productPath, resourceId);

            // The id is checked before any file is read, so an id such as "..\x" that resolves
            // above the product folder throws ArgumentException.
            if (!IsInsideFolder(productPath, resourcePath))
            {
                throw new ArgumentException("Resource id points outside of the product folder: " + resourceId);
            }

            if (File.Exists(resourcePath) == false)
            {
                string cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TRIAD", "PlainFilesCache");
                string cachedResourcePath = Path.Combine(cacheFolder, resourceId);

                if (!IsInsideFolder(cacheFolder, cachedResourcePath))
                {
                    throw new ArgumentException("Resource id points outside of the plain files cache: " + resourceId);
                }

                if (File.Exists(cachedResourcePath) == false)
                {
                    return null;
                }

                // The cached file is copied into the product folder without overwrite, so later
                // calls for the same id find it there directly.
                File.Copy(cachedResourcePath, resourcePath);
            }

            // FileMode.Open without an access argument opens the file for read and write, and
            // other handles may only read while it is open.
            return new FileStream(resourcePath, FileMode.Open);
        }

        /// <summary>
        /// Stores an assembly as name.Name plus ".dll"; for example, name "Foo" becomes
        /// root\collection\version\Foo.dll.
        /// </summary>
        public void StoreFile(string collectionName, AssemblyName name, string productVersion, IFileRetriever retriever, bool overwrite = false, Stored stored = null)
        {
            var productPath = Path.Combine(this.DefaultRoot, collectionName, productVersion);

            if (!Directory.Exists(productPath))
            {
                Directory.CreateDirectory(productPath);
            }

            var filename = Path.Combine(productPath, name.Name + ".dll");
            if (!IsInsideFolder(productPath, filename))
            {
                throw new ArgumentException("File name points outside of the product folder: " + name.Name);
            }
            // With overwrite false and the file already present, the retriever is not called and
            // stored reports success at once with the existing path.
            if (overwrite || !this.FileExists(filename))
            {
                // The callback may run later; stored, when given, is called from inside it.
                retriever.Retrieve((success, stream) =>
                {
                    if (success)
                    {
                        // Existence is checked again inside the callback because the file may have
                        // appeared after the earlier check. An existing file is truncated;
                        // otherwise CreateNew makes it.
                        using (FileStream s = File.Open(filename, FileExists(filename) ? FileMode.Truncate : FileMode.CreateNew, FileAccess.Write))
                        {
                            // The retrieved stream is disposed here, so ownership passes from the
                            // retriever to this callback. CopyTo reads from the stream's current
                            // position.
                            using (stream)
                            {
                                stream.CopyTo(s);
                            }
                        }

                        // The callback runs once the target FileStream is disposed, so the file is
                        // written and closed by then.
                        stored?.Invoke(true, filename);
                    }
                    else
                    {
                        stored?.Invoke(false, filename);
                    }
                });
                return;
            }

            stored?.Invoke(true, filename);
        }

        private bool FileExists(string file)
        {
            return File.Exists(file);
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads lines of the form "file%version" from the collection's ".vi" file in the version
        /// folder. Returns true on the first line whose two parts both match exactly and
        /// case-sensitively. OpenOrCreate creates an empty file when none exists, which gives
        /// false; a line with no '%' makes arr[1] throw.
        /// </summary>
        private bool FileVersionCurrent(string collectionName, string productVersion, string file, string version)
        {
            using (var s = File.Open(Path.Combine(this.DefaultRoot, collectionName, productVersion, "." + collectionName + ".vi"), FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                StreamReader sr = new StreamReader(s);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] arr = line.Split('%');
                    if (arr[0].Equals(file) && arr[1].Equals(version))
                    {
                        sr.Close();
                        return true;
                    }
                }
                sr.Close();
            }

            return false;
        }

        /// <summary>
        /// Writes version info into version file for specific collection
        /// </summary>
        /// <param name="versionFileName">Version file path.</param>
        /// <param name="name">File name.</param>
        /// <param name="fileVersion">File version.</param>
        private void WriteVersionInfo(string versionFileName, string name, string fileVersion)
        {
            // Lines are collected into a dictionary keyed by file name, so for a repeated name the
            // later line wins. Example: lines "a.dll%1.0" and "b.dll%2.0" with a call for a.dll
            // and 1.1 become "a.dll%1.1" and "b.dll%2.0".
            using (var s = File.Open(versionFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                StreamReader sr = new StreamReader(s);

                string line;
                var versionInfo = new Dictionary<string, string>();
                while ((line = sr.ReadLine()) != null)
                {
                    string[] arr = line.Split('%');
                    versionInfo[arr[0]] = arr[1];
                }

                versionInfo[name] = fileVersion;

                // The file is emptied and rewritten from the start, so no old trailing bytes stay.
                s.Seek(0, SeekOrigin.Begin);
                s.SetLength(0);

                StreamWriter writer = new StreamWriter(s);
                foreach (var pair in versionInfo)
                {
                    writer.WriteLine(string.Format("{0}%{1}", pair.Key, pair.Value));
                }

                writer.Flush();
                // Closing the writer also closes the underlying stream; the using block then
                // disposes it again, which has no further effect.
                writer.Close();
            }
        }

        public void StoreFile(string collectionName, string name, string productVersion, IFileRetriever retriever, bool overwrite = false, string fileVersion = "", Stored stored = null)
        {
            // A null fileVersion is normalized to an empty string.
            if(fileVersion == null)
            {
                fileVersion = "";
            }

            var productPath = Path.Combine(this.DefaultRoot, collectionName, productVersion);

            if (!Directory.Exists(productPath))
            {
                Directory.CreateDirectory(productPath);
            }

            // Percent escapes are decoded after combining, so "docs%20a.txt" becomes "docs a.txt".
            // The check below runs on the decoded path, so encoded dots or separators are judged
            // after decoding.
            var filename = System.Uri.UnescapeDataString(Path.Combine(productPath, name));

            if (!IsInsideFolder(productPath, filename))
            {
                throw new ArgumentException("File name points outside of the product folder: " + name);
            }

            // The name may hold subfolders, e.g. "res/img/a.png" creates res\img under the product
            // folder before writing.
            var fileDirectoryName = Path.GetDirectoryName(filename);
            if(!Directory.Exists(fileDirectoryName))
            {
                Directory.CreateDirectory(fileDirectoryName);
            }

            // The flow matches the assembly overload: the retriever is called only when overwrite
            // is set or the file is absent, and stored learns the outcome.
            if (overwrite || !this.FileExists(filename))
            {
                retriever.Retrieve((success, stream) =>
                {
                    if (success)
                    {
                        using (FileStream s = File.Open(filename, FileExists(filename) ? FileMode.Truncate : FileMode.CreateNew, FileAccess.Write))
                        {
                            using (stream)
                            {
                                stream.CopyTo(s);
                            }
                        }
                        stored?.Invoke(true, filename);
                    }
                    else
                    {
                        stored?.Invoke(false, filename);
                    }
                });

                return;
            }

            stored?.Invoke(true, filename);
        }
    }
}
