// Stands in for NuGet.ProjectManagement.FileConflictAction of NuGet.PackageManagement (not served here).
namespace NuGet.ProjectManagement
{
    /// <summary>
    /// How a project context answers a file that already exists in the project.
    /// </summary>
    public enum FileConflictAction
    {
        PromptUser
    }
}
