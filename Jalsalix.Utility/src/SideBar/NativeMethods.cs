/*
 * Raw user32 imports for walking child windows, finding a window by class and text, and replacing
 * a window's procedure while still calling the old one.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalsalix.Utility.SideBar
{
    /// <summary>
    /// user32 calls used to find and subclass the browser's inner window.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// GWL_WNDPROC is the index of the window-procedure slot that SetWindowLong and
        /// SetWindowLongPtr replace.
        /// </summary>
        public const int GWL_WNDPROC = -4;

        /// <summary>
        /// Return true to keep EnumChildWindows going, or false to stop it.
        /// </summary>
        public delegate bool Callback(IntPtr hwnd, IntPtr lParam);

        /// <summary>
        /// A delegate installed as a window procedure must stay referenced for as long as it is
        /// installed.
        /// </summary>
        public delegate IntPtr Win32WndProc(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hwndParent, Callback lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern IntPtr CallWindowProcW(IntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SetWindowLongPtrW is exported only by 64-bit user32, so 32-bit processes need
        /// SetWindowLong32 instead.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        public static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        public static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
