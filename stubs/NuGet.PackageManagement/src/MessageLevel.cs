// Stands in for NuGet.ProjectManagement.MessageLevel of NuGet.PackageManagement (not served here).
namespace NuGet.ProjectManagement
{
    /// <summary>
    /// Severity of a message that a project operation logs through INuGetProjectContext.Log.
    /// </summary>
    public enum MessageLevel
    {
        Info,
        Warning,
        Debug,
        Error
    }
}
