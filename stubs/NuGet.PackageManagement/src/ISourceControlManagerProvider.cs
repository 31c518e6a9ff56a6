// Stands in for NuGet.ProjectManagement.ISourceControlManagerProvider of NuGet.PackageManagement (not served here).
// The callers here only pass it on (NuGetProjectContext returns none); no member of it is called.
namespace NuGet.ProjectManagement
{
    /// <summary>
    /// Gives the source control manager that checks out files a package operation changes.
    /// </summary>
    public interface ISourceControlManagerProvider
    {
    }
}
