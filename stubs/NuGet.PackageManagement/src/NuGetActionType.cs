// Stands in for NuGet.ProjectManagement.NuGetActionType of NuGet.PackageManagement (not served here).
// The callers here only carry the value; no member of it is named.
namespace NuGet.ProjectManagement
{
    /// <summary>
    /// Kind of package operation a project context belongs to.
    /// </summary>
    public enum NuGetActionType
    {
    }
}
