// Stands in for NuGet.ProjectManagement.INuGetProjectContext of NuGet.PackageManagement (not served here).
// Only the members FolderNuGetProject uses.
using NuGet.Packaging;

namespace NuGet.ProjectManagement
{
    /// <summary>
    /// What a project operation needs from its caller: logging and how packages are extracted.
    /// </summary>
    public interface INuGetProjectContext
    {
        void Log(MessageLevel level, string message, params object[] args);

        PackageExtractionContext PackageExtractionContext { get; set; }
    }
}
