/*
 * Contract for a local file store keyed by product version and id. Files come in through an
 * IFileRetriever and may overwrite existing copies, and the optional Stored callback reports
 * success and the final path. Stored content is read back as resource streams or root paths, and
 * GetStoredFiles lists the stored set as ProductInfo entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;


namespace Jalsalix.Container.Inj.Triad
{
    public interface IFileStore
    {
        string DefaultRoot { get; }

        void StoreFile(string collectionName, AssemblyName name, string productVersion, IFileRetriever retriever, bool overwrite = false, Stored stored = null);
        void StoreFile(string collectionName, string name, string productVersion, IFileRetriever retriever, bool overwrite = false, string fileVersion = null, Stored stored = null);

        Stream GetResourceStreamById(string productId, string productVersion, string resourceId);

        string GetRootPath(string productVersion, string id);

		List<ProductInfo> GetStoredFiles();
	}
}
