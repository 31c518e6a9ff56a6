using System.Runtime.InteropServices;

namespace Jalsalix.ParalegalProcessor.LayeredWindowManager.Struct
{
    /// <summary>
    /// A window rectangle in screen pixels, laid out as Win32's RECT.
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
