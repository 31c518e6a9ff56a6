namespace Jalsalix.Utility
{
    /// <summary>
    /// Windows display-scaling capabilities (implemented by OSVersionService).
    /// </summary>
    public interface IOSVersionService
    {
        bool SupportPerMonitorV2 { get; }

        bool SupportPerMonitorV1 { get; }

        bool SupportMixedHosting { get; }
    }
}
