/*
 * Copies the packages of each local Source feed into Destination, laid out as a global packages
 * folder. Each Source value is matched to a configured package source, and its local packages are
 * listed. Any package Destination already holds is skipped; every other one is added from its
 * package file. One client policy, read once from the settings, is used for every package.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Packaging.Signing;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;

namespace Desktop.Triad.Bams;

/// <summary>
/// Copies every package of the local Source feeds into Destination, laid out as a global packages
/// folder ("&lt;id&gt;/&lt;version&gt;"); packages already there are kept.
/// </summary>
internal class InitCommand : Command
{
    public InitCommand(Context context, Jalsalix.Utility.ILogger logger)
        : base(context, logger)
    {
    }

    public string Destination { get; set; }

    public override async Task ExecAsync(CancellationToken token)
    {
        var configured = Context.SourceProvider.LoadPackageSources().ToList();
        // Read once and reused for every add. It carries the signature verification policy from
        // the settings.
        var clientPolicy = ClientPolicyContext.GetClientPolicy(Context.Settings, Logger);

        foreach (var source in Source)
        {
            var packageSource = PackageSourceProviderExtensions.ResolveSource(configured, source);
            var localPackages = await Repository.Factory.GetCoreV3(packageSource).GetResourceAsync<FindLocalPackagesResource>(token);

            foreach (var package in localPackages.GetPackages(Logger, token))
            {
                // GetPackage returns null when the identity is absent. The reader is only a
                // presence check, so it is disposed straight away.
                using (var existing = GlobalPackagesFolderUtility.GetPackage(package.Identity, Destination))
                {
                    if (existing != null)
                    {
                        Logger.LogDebug($"Package '{package.Identity}' is already in {Destination}.");
                        continue;
                    }
                }

                // The package file is streamed into AddPackageAsync, which extracts it under
                // Destination. The returned result is disposed at once, because only the files it
                // leaves behind matter.
                using (var stream = File.OpenRead(package.Path))
                using (await GlobalPackagesFolderUtility.AddPackageAsync(packageSource.Source, package.Identity, stream,
                    Destination, Guid.Empty, clientPolicy, Logger, token))
                {
                    Logger.LogInformation($"Added package '{package.Identity}' to {Destination}.");
                }
            }
        }
    }
}
