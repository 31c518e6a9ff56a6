/*
 * A folder-based NuGet project that can also list the packages already present under its root as
 * package references for its target framework. It keeps its own copies of the path resolver,
 * framework and logger because the listing needs the resolver's layout setting and reports each
 * package against that framework.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Common;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Protocol;
using NuGet.ProjectManagement;

namespace Desktop.Triad.Bams;

internal class InstallCommandProject : FolderNuGetProject
{
    private readonly NuGetFramework _framework;
    private readonly PackagePathResolver _packagePathResolver;

    private readonly ILogger _logger;

    public InstallCommandProject(
        string root,
        PackagePathResolver packagePathResolver,
        NuGetFramework targetFramework,
        ILogger logger)
        : base(root, packagePathResolver, targetFramework)
    {
        _packagePathResolver = packagePathResolver;
        _framework = targetFramework;
        _logger = logger;
    }


    public Task<IEnumerable<PackageReference>> GetFolderPackagesAsync(CancellationToken token)
    {
        var files = Enumerable.Empty<LocalPackageInfo>();
        // A root folder that does not exist yields an empty list rather than an error.
        if (Directory.Exists(Root))
        {
            // A side-by-side layout puts each package in an id.version folder, as packages.config
            // restores do. Otherwise each package folder is named by its id alone.
            if (_packagePathResolver.UseSideBySidePaths)
            {
                files = LocalFolderUtility.GetPackagesConfigFolderPackages(Root, _logger);
            }
            else
            {
                files = LocalFolderUtility.GetPackagesV2(Root, _logger);
            }
        }

        // Identical identities are collapsed to one. The list is built eagerly, so the work
        // finishes synchronously and is returned as an already-completed task.
        return Task.FromResult(LocalFolderUtility.GetDistinctPackages(files)
            .Select(e => new PackageReference(e.Identity, _framework))
            .ToList()
            .AsEnumerable());
    }
}
