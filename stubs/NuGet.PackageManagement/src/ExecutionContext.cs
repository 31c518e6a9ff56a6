// Stands in for NuGet.ProjectManagement.ExecutionContext of NuGet.PackageManagement (not served here).
// The callers here only pass it on (NuGetProjectContext returns none); no member of it is called.
namespace NuGet.ProjectManagement
{
    /// <summary>
    /// Host services available while a package operation runs.
    /// </summary>
    public abstract class ExecutionContext
    {
    }
}
