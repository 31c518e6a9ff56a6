/*
 * Wraps the user32 per-thread and per-window DPI functions behind IDpiService, so callers work
 * with the DPI enums instead of raw handles. Context values cross to Win32 as pseudo-handles built
 * from the enum's own numbers, and handles that come back go through ToContext to become enum
 * values again. The scale factors divide DPI readings that come from the same class's methods, and
 * the two control helpers resize a WinForms control or zoom a browser control by a ratio or
 * percentage the caller supplies.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jalsalix.Utility.Dpi
{
    /// <summary>
    /// The Win32 DPI calls of IDpiService, made through user32.
    /// </summary>
    public class DpiService : IDpiService
    {
        /// <summary>
        /// The enum value is the pseudo-handle itself, so PER_MONITOR_AWARE_V2 goes out as IntPtr
        /// -4. The thread's previous context comes back as a handle and is mapped through
        /// ToContext, so a failed call, which returns a null handle, gives INVALID.
        /// </summary>
        public DPI_AWARENESS_CONTEXT SetThreadAwarenessContext(DPI_AWARENESS_CONTEXT newContext)
        {
            IntPtr previous = NativeMethods.SetThreadDpiAwarenessContext(new IntPtr((int)newContext));
            return ToContext(previous);
        }

        public DPI_AWARENESS GetThreadAwarenessContext()
        {
            // Only the awareness level comes back, and it does not tell V1 per-monitor from V2
            // per-monitor.
            return NativeMethods.GetAwarenessFromDpiAwarenessContext(NativeMethods.GetThreadDpiAwarenessContext());
        }

        public float GetScaleFactor(IntPtr handle)
        {
            // The window's DPI divided by the system DPI: a window at 144 on a 96 system gives
            // 1.5, and 96 on 96 gives 1.
            return GetDpiForWindow(handle) / (float)GetDpiForSystem();
        }

        public DPI_HOSTING_BEHAVIOR GetDpiHostingBehavior()
        {
            return NativeMethods.GetThreadDpiHostingBehavior();
        }

        public DPI_HOSTING_BEHAVIOR SetDpiHostingBehavior(DPI_HOSTING_BEHAVIOR contextSwitchTo)
        {
            return NativeMethods.SetThreadDpiHostingBehavior(contextSwitchTo);
        }

        public DPI_AWARENESS_CONTEXT GetWindowDpiAwareness(IntPtr handle)
        {
            return ToContext(NativeMethods.GetWindowDpiAwarenessContext(handle));
        }

        public DPI_AWARENESS GetAwarenessFromDpiAwarenessContext(DPI_AWARENESS_CONTEXT context)
        {
            return NativeMethods.GetAwarenessFromDpiAwarenessContext(new IntPtr((int)context));
        }

        public int GetDpiForSystem()
        {
            return NativeMethods.GetDpiForSystem();
        }

        public IntPtr GetActiveWindow(IntPtr hwnd)
        {
            return NativeMethods.GetActiveWindow();
        }

        public IntPtr GetParent(IntPtr handle)
        {
            return NativeMethods.GetParent(handle);
        }

        public bool GetWindowRect(IntPtr handle, out RECT rect)
        {
            return NativeMethods.GetWindowRect(handle, out rect);
        }

        public float GetSystemScaleFactor()
        {
            // Measured against the 96 DPI baseline, so a system DPI of 120 gives 1.25 and 144
            // gives 1.5.
            return GetDpiForSystem() / 96f;
        }

        public int GetDpiForWindow(IntPtr handle)
        {
            return (int)NativeMethods.GetDpiForWindow(handle);
        }

        public void DpiScaleControl(Control ctrl, float wRatio, float hRatio)
        {
            // Control.Scale multiplies the control's location and size, and those of its child
            // controls, by the width and height ratios.
            ctrl.Scale(new SizeF(wRatio, hRatio));
        }

        public void EnableNonClientDpiScaling(IntPtr handle)
        {
            NativeMethods.EnableNonClientDpiScaling(handle);
        }

        public void DpiScaleWebBrowserControl(int scale, WebBrowser webBrowser)
        {
            // The browser's ActiveX instance takes the zoom percentage as the optical zoom command.
            object zoom = scale;
            object flags = 0;
            (webBrowser.ActiveXInstance as SHDocVw.InternetExplorer).ExecWB(
                SHDocVw.OLECMDID.OLECMDID_OPTICAL_ZOOM,
                SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER,
                ref zoom, ref flags);
        }

        /// <summary>
        /// A window or thread context is an opaque handle; its awareness names the matching pseudo-handle.
        /// </summary>
        private static DPI_AWARENESS_CONTEXT ToContext(IntPtr context)
        {
            if (context == IntPtr.Zero)
            {
                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_INVALID;
            }

            // This check has to come before the awareness switch, because V1 and V2 per-monitor
            // contexts both report DPI_AWARENESS_PER_MONITOR_AWARE. Without it, a V2 context would
            // be returned as V1.
            if (NativeMethods.AreDpiAwarenessContextsEqual(context, new IntPtr((int)DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2)))
            {
                return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2;
            }

            switch (NativeMethods.GetAwarenessFromDpiAwarenessContext(context))
            {
                case DPI_AWARENESS.DPI_AWARENESS_UNAWARE:
                    return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_UNAWARE;
                case DPI_AWARENESS.DPI_AWARENESS_SYSTEM_AWARE:
                    return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE;
                case DPI_AWARENESS.DPI_AWARENESS_PER_MONITOR_AWARE:
                    return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE;
                // Any other awareness, including DPI_AWARENESS_INVALID, maps to INVALID.
                default:
                    return DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_INVALID;
            }
        }

        /// <summary>
        /// Each entry binds by name to the user32 export of the same name. Contexts and window
        /// handles cross as IntPtr.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

            [DllImport("user32.dll")]
            public static extern IntPtr GetThreadDpiAwarenessContext();

            [DllImport("user32.dll")]
            public static extern IntPtr GetWindowDpiAwarenessContext(IntPtr hwnd);

            [DllImport("user32.dll")]
            public static extern DPI_AWARENESS GetAwarenessFromDpiAwarenessContext(IntPtr value);

            /// <summary>
            /// The result is marshalled as a 4-byte Win32 BOOL.
            /// </summary>
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool AreDpiAwarenessContextsEqual(IntPtr dpiContextA, IntPtr dpiContextB);

            [DllImport("user32.dll")]
            public static extern DPI_HOSTING_BEHAVIOR GetThreadDpiHostingBehavior();

            [DllImport("user32.dll")]
            public static extern DPI_HOSTING_BEHAVIOR SetThreadDpiHostingBehavior(DPI_HOSTING_BEHAVIOR value);

            [DllImport("user32.dll")]
            public static extern int GetDpiForSystem();

            /// <summary>
            /// Declared as uint; GetDpiForWindow casts it to int.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern uint GetDpiForWindow(IntPtr hwnd);

            [DllImport("user32.dll")]
            public static extern IntPtr GetActiveWindow();

            [DllImport("user32.dll")]
            public static extern IntPtr GetParent(IntPtr hWnd);

            /// <summary>
            /// Fills the RECT from DpiTypes, whose sequential layout matches the Win32 RECT.
            /// </summary>
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool EnableNonClientDpiScaling(IntPtr hwnd);
        }
    }
}
