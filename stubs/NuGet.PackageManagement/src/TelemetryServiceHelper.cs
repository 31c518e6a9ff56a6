// Stands in for TelemetryServiceHelper of NuGet.PackageManagement (not served here).
// The callers here only carry it; no member of it is called.
namespace NuGet.ProjectManagement
{
    /// <summary>
    /// Collects telemetry of a package operation.
    /// </summary>
    public class TelemetryServiceHelper
    {
    }
}
