using System;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// An assembly of a product could not be fetched from any of its addresses.
    /// </summary>
    public class AssemblyDownloadError : Exception
    {
        public AssemblyDownloadError(AssemblyName name, string[] downloadUris)
            : base(string.Format("Unable to download assembly {0} from ({1})", name.FullName, string.Join(", ", downloadUris ?? new string[0])))
        {
        }
    }

    /// <summary>
    /// A product package could not be fetched from its feed.
    /// </summary>
    public class PackageDownloadException : Exception
    {
        public PackageDownloadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
