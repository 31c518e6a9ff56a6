/*
 * Installs PackageId and its dependency closure into InstallPath. ExecAsync turns the Source
 * values into repositories, and GatherAsync walks the dependencies breadth-first across all of
 * them. The highest gathered version of PackageId becomes the target, and PackageResolver picks
 * one version per id. Each resolved package that InstallPath does not already hold is downloaded
 * through the global packages folder and installed by InstallCommandProject. Each run adds one
 * InstallResult: false with no packages when the target is missing, true with the resolved set
 * otherwise. A failed download throws instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Packaging.Signing;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Resolver;
using NuGet.Versioning;

namespace Desktop.Triad.Bams;

/// <summary>
/// Installs PackageId (at Version, or the latest one the sources hold) with its dependencies from
/// the sources into InstallPath, one "&lt;id&gt;.&lt;version&gt;" folder per package.
/// </summary>
internal class InstallCommand : Command
{
    /// <summary>
    /// Packages are loaded by the .NET Framework 4.8 application, so dependencies are chosen for it.
    /// </summary>
    private static readonly NuGetFramework s_framework = NuGetFramework.Parse("net48");

    public InstallCommand(Context context, Jalsalix.Utility.ILogger logger)
        : base(context, logger)
    {
    }

    public string PackageId { get; set; }

    /// <summary>
    /// Empty for the latest version.
    /// </summary>
    public string Version { get; set; }

    public bool Prerelease { get; set; }

    public string InstallPath { get; set; }

    public List<InstallResult> Results { get; } = new();

    public override async Task ExecAsync(CancellationToken token)
    {
        var configured = Context.SourceProvider.LoadPackageSources().ToList();
        var sources = Source.Select(s => PackageSourceProviderExtensions.ResolveSource(configured, s)).ToList();
        var repositories = sources.Select(s => Repository.Factory.GetCoreV3(s)).ToList();
        // An empty Version means the latest. A value such as "1.2.0" is parsed strictly, so a
        // malformed string throws before any source is queried.
        var version = string.IsNullOrEmpty(Version) ? null : NuGetVersion.Parse(Version);

        using (var cacheContext = new SourceCacheContext())
        {
            var available = await GatherAsync(repositories, version, cacheContext, token);
            // When Version was given, only that target version was gathered, so it is the only
            // candidate. Otherwise the highest wins: from 1.0.0, 1.2.0 and a filtered 2.0.0-beta,
            // the pick is 1.2.0.
            var target = available
                .Where(p => string.Equals(p.Id, PackageId, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.Version)
                .FirstOrDefault();
            if (target == null)
            {
                Logger.LogWarning($"Package '{PackageId} {Version}' is not found in {string.Join(", ", sources.Select(s => s.Source))}.");
                Results.Add(new InstallResult(false, new PackageIdentity[0]));
                return;
            }

            // Lowest takes the lowest version that meets each dependency range. The target is both
            // the required id and the preferred identity, so its chosen version is kept. No
            // existing package references constrain the choice.
            var resolverContext = new PackageResolverContext(
                DependencyBehavior.Lowest,
                new[] { target.Id },
                new[] { target.Id },
                Enumerable.Empty<PackageReference>(),
                new[] { new PackageIdentity(target.Id, target.Version) },
                available,
                sources,
                Logger);
            var packages = new PackageResolver().Resolve(resolverContext, token).ToList();

            var project = new InstallCommandProject(InstallPath, new PackagePathResolver(InstallPath), s_framework, Logger);
            // Identities already in InstallPath are compared with the default comparer, so a
            // differing id case does not cause a reinstall.
            var installed = new HashSet<PackageIdentity>(
                (await project.GetFolderPackagesAsync(token)).Select(r => r.PackageIdentity), PackageIdentityComparer.Default);
            var projectContext = new NuGetProjectContext(Logger)
            {
                PackageExtractionContext = new PackageExtractionContext(PackageSaveMode.Defaultv2, XmlDocFileSaveMode.None,
                    ClientPolicyContext.GetClientPolicy(Context.Settings, Logger), Logger)
            };
            var globalPackagesFolder = SettingsUtility.GetGlobalPackagesFolder(Context.Settings);

            // Packages already installed are skipped here, but they are still listed in the final
            // Results entry.
            foreach (var package in packages.Where(p => !installed.Contains(p)))
            {
                // First cannot fail, because the resolver chose only from available. info.Source
                // is the repository whose entry GatherAsync kept for that identity.
                var info = available.First(p => PackageIdentityComparer.Default.Equals(p, package));
                var downloadResource = await info.Source.GetResourceAsync<DownloadResource>(token);
                using (var download = await downloadResource.GetDownloadResourceResultAsync(
                    package, new PackageDownloadContext(cacheContext), globalPackagesFolder, Logger, token))
                {
                    if (download.Status != DownloadResourceResultStatus.Available)
                    {
                        // Throwing ends the run. Packages installed earlier stay in place, and no
                        // InstallResult is added.
                        throw new InvalidOperationException($"Package '{package}' could not be downloaded from {info.Source.PackageSource.Source}: {download.Status}.");
                    }
                    await project.InstallPackageAsync(package, download, projectContext, token);
                }
            }

            Results.Add(new InstallResult(true, packages));
        }
    }

    /// <summary>
    /// Collects the versions of the package and, transitively, of its dependencies from all
    /// sources: the package at the asked version (any when none is asked), the others at any
    /// version; prerelease versions only with Prerelease or when asked for by version.
    /// </summary>
    private async Task<List<SourcePackageDependencyInfo>> GatherAsync(IList<SourceRepository> repositories,
        NuGetVersion version, SourceCacheContext cacheContext, CancellationToken token)
    {
        // seen holds ids case-insensitively, so each id is queried once however many packages
        // depend on it. available holds identities, so a version listed by several repositories is
        // kept from the first repository only.
        var available = new List<SourcePackageDependencyInfo>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var pending = new Queue<string>();
        pending.Enqueue(PackageId);

        while (pending.Count > 0)
        {
            var id = pending.Dequeue();
            if (!seen.Add(id))
            {
                continue;
            }

            var isTarget = string.Equals(id, PackageId, StringComparison.OrdinalIgnoreCase);
            foreach (var repository in repositories)
            {
                var dependencyInfo = await repository.GetResourceAsync<DependencyInfoResource>(token);
                // This returns the versions of the id that the repository knows, each with its
                // dependencies for net48.
                var infos = await dependencyInfo.ResolvePackages(id, s_framework, cacheContext, Logger, token);
                foreach (var info in infos)
                {
                    // Only the target honours an asked version. For example, with 2.0.0 asked,
                    // only 2.0.0 of the target is kept, even if it is a prerelease. Dependencies
                    // keep any version, and prerelease ones only with Prerelease.
                    var wanted = isTarget && version != null
                        ? info.Version.Equals(version)
                        : Prerelease || !info.Version.IsPrerelease;
                    if (!wanted || available.Any(p => PackageIdentityComparer.Default.Equals(p, info)))
                    {
                        continue;
                    }

                    available.Add(info);
                    // The dependencies of every kept version are queued, not only those of the
                    // newest. This gives the resolver every candidate it may need.
                    foreach (var dependency in info.Dependencies)
                    {
                        pending.Enqueue(dependency.Id);
                    }
                }
            }
        }

        return available;
    }
}
