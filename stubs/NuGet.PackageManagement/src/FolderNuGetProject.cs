// Stands in for NuGet.ProjectManagement.FolderNuGetProject of NuGet.PackageManagement (not served here).
// Extraction itself is NuGet.Packaging's PackageExtractor.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;

namespace NuGet.ProjectManagement
{
    /// <summary>
    /// A plain folder that packages are extracted into, laid out by its PackagePathResolver.
    /// </summary>
    public class FolderNuGetProject
    {
        /// <summary>
        /// The target framework is taken for the real signature; a plain folder keeps no framework.
        /// </summary>
        public FolderNuGetProject(string root, PackagePathResolver packagePathResolver, NuGetFramework targetFramework)
        {
            Root = root;
            PackagePathResolver = packagePathResolver;
        }

        public string Root { get; }

        public PackagePathResolver PackagePathResolver { get; }

        /// <summary>
        /// True when the package's .nupkg is already in its folder under Root.
        /// </summary>
        public bool PackageExists(PackageIdentity packageIdentity)
        {
            return !string.IsNullOrEmpty(PackagePathResolver.GetInstalledPackageFilePath(packageIdentity));
        }

        /// <summary>
        /// Extracts the downloaded package into its folder under Root; false when it was there already.
        /// </summary>
        public async Task<bool> InstallPackageAsync(PackageIdentity packageIdentity, DownloadResourceResult downloadResourceResult,
            INuGetProjectContext nuGetProjectContext, CancellationToken token)
        {
            if (PackageExists(packageIdentity))
            {
                nuGetProjectContext.Log(MessageLevel.Warning, "Package '{0}' already exists in folder '{1}'", packageIdentity, Root);
                return false;
            }

            var packageStream = downloadResourceResult.PackageStream;
            packageStream.Seek(0, SeekOrigin.Begin);
            await PackageExtractor.ExtractPackageAsync(downloadResourceResult.PackageSource, packageStream, PackagePathResolver,
                nuGetProjectContext.PackageExtractionContext, token);

            nuGetProjectContext.Log(MessageLevel.Info, "Added package '{0}' to folder '{1}'", packageIdentity, Path.GetFullPath(Root));
            return true;
        }
    }
}
