/*
 * A public synchronous facade over the install and init commands. Each NuGetClient loads
 * nuget.config from the application directory once, in its constructor. Every call then builds a
 * new command against that shared Context and blocks until its async execution completes.
 * NuGetUtils separately normalizes version strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Desktop.Triad.Bams;
using NuGet.Configuration;
using NuGet.Versioning;
using Jalsalix.Utility;

namespace Jalsalix.NuGetClient;

public static class NuGetUtils
{
    public static string NormalizeVersion(string version)
    {
        // Throws for strings that NuGetVersion cannot parse. For example, "1.0" normalizes to
        // "1.0.0".
        return new NuGetVersion(version).ToNormalizedString();
    }
}

public class PackageInfo
{
    public string Id { get; set; }
    public string Version { get; set; }
}

public class NuGetClient
{
    private static readonly ILogger s_logger = LoggerFactory.GetLogger(typeof(NuGetClient));
    private readonly Context _context;

    public NuGetClient()
    {
        _context = new Context("nuget.config");
        _context.Init();
    }

    public void InitPackages(string source, string destination)
    {
        // Blocks the calling thread until the work finishes. GetAwaiter().GetResult() rethrows the
        // original exception rather than wrapping it in an AggregateException.
        InitPackagesAsync(source, destination).GetAwaiter().GetResult();
    }

    public IEnumerable<PackageInfo> GetPackage(string id, string version, string source,
        string outputDirectory, bool prerelease = false)
    {
        return GetPackageAsync(id, version, source, outputDirectory, prerelease).GetAwaiter().GetResult();
    }

    public string GetGlobalPackagesFolder()
    {
        // Reads the folder from the settings loaded in the constructor, so changes to the config
        // file after construction are not seen.
        return SettingsUtility.GetGlobalPackagesFolder(_context.Settings);
    }

    private async Task<IEnumerable<PackageInfo>> GetPackageAsync(string id, string version, string source,
        string outputDirectory, bool prerelease)
    {
        var install = new InstallCommand(_context, s_logger)
        {
            PackageId = id,
            Prerelease = prerelease,
            InstallPath = outputDirectory,
            Version = version
        };
        install.Source.Add(source);
        await install.ExecAsync(CancellationToken.None);
        // Only results with HasEntry contribute packages. Each version is reported as originally
        // written, not normalized.
        return install.Results
            .Where(p => p.HasEntry)
            .SelectMany(r => r.Packages)
            .Select(p => new PackageInfo { Id = p.Id, Version = p.Version.OriginalVersion });
    }

    private async Task InitPackagesAsync(string source, string destination)
    {
        // Source = { source } adds to the collection that Command.Source already exposes instead
        // of assigning a new one.
        var cmd = new InitCommand(_context, s_logger)
        {
            Source = { source },
            Destination = destination,
        };
        await cmd.ExecAsync(CancellationToken.None);
    }
}
