using System;

namespace Jalsalix.Utility.Dpi
{
    /// <summary>
    /// Chooses DPI awareness contexts from the host (implemented by DpiContextProvider).
    /// </summary>
    public interface IDpiContextProvider
    {
        DPI_AWARENESS_CONTEXT BestForChild { get; }

        DPI_AWARENESS_CONTEXT BestForTopLevel { get; }

        DPI_AWARENESS_CONTEXT BestForThread { get; }

        void CalculateAwarenessContext(string wordVersion, IntPtr wordWindow);
    }
}
