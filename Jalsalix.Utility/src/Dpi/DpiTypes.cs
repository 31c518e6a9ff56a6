using System.Runtime.InteropServices;

namespace Jalsalix.Utility.Dpi
{
    /// <summary>
    /// Win32 DPI_AWARENESS_CONTEXT pseudo-handle values; INVALID stands for a null context.
    /// </summary>
    public enum DPI_AWARENESS_CONTEXT
    {
        DPI_AWARENESS_CONTEXT_INVALID = 0,
        DPI_AWARENESS_CONTEXT_UNAWARE = -1,
        DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = -2,
        DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = -3,
        DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4
    }

    /// <summary>
    /// Win32 DPI_AWARENESS values.
    /// </summary>
    public enum DPI_AWARENESS
    {
        DPI_AWARENESS_INVALID = -1,
        DPI_AWARENESS_UNAWARE = 0,
        DPI_AWARENESS_SYSTEM_AWARE = 1,
        DPI_AWARENESS_PER_MONITOR_AWARE = 2
    }

    /// <summary>
    /// Win32 DPI_HOSTING_BEHAVIOR values.
    /// </summary>
    public enum DPI_HOSTING_BEHAVIOR
    {
        DPI_HOSTING_BEHAVIOR_INVALID = -1,
        DPI_HOSTING_BEHAVIOR_DEFAULT = 0,
        DPI_HOSTING_BEHAVIOR_MIXED = 1
    }

    /// <summary>
    /// Win32 RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
