using System.Collections.Generic;
using NuGet.Packaging.Core;

namespace Desktop.Triad.Bams;

/// <summary>
/// Outcome of one requested package: whether the sources hold an entry for it, and the packages
/// (it and its dependencies) that are in the install folder after the run.
/// </summary>
internal class InstallResult
{
    public InstallResult(bool hasEntry, IReadOnlyList<PackageIdentity> packages)
    {
        HasEntry = hasEntry;
        Packages = packages;
    }

    public bool HasEntry { get; }

    public IReadOnlyList<PackageIdentity> Packages { get; }
}
