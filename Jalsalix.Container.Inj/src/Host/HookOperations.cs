using System;
using System.Runtime.InteropServices;


namespace Jalsalix.Container.Inj.Host
{
    /// <summary>
    /// A message hook on the thread of a dialog: keyboard messages meant for the dialog's windows
    /// are translated and dispatched to them before the word processor's message loop sees them, so
    /// its accelerators do not take the dialog's keys.
    /// </summary>
    public class HookOperations
    {
        private const int WH_GETMESSAGE = 3;
        private const int HC_ACTION = 0;
        private const int PM_REMOVE = 1;
        private const int WM_NULL = 0x0000;
        private const int WM_KEYFIRST = 0x0100;
        private const int WM_KEYLAST = 0x0109;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public int ptX;
            public int ptY;
        }

        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref MSG lpmsg);

        private HookProc hookProc;
        private IntPtr dialogHandle;
        private int hookId;

        /// <summary>
        /// Installs the hook on the thread that owns the dialog window; returns the hook id, 0 when
        /// the hook could not be set.
        /// </summary>
        public int InstallHook(IntPtr dialogHandle)
        {
            this.dialogHandle = dialogHandle;
            // The delegate is kept in a field so it is not collected while the hook is set.
            hookProc = GetMessageProc;
            hookId = SetWindowsHookEx(WH_GETMESSAGE, hookProc, IntPtr.Zero, GetWindowThreadProcessId(dialogHandle, IntPtr.Zero));
            return hookId;
        }

        public bool RemoveHook(int hookId)
        {
            return UnhookWindowsHookEx(hookId);
        }

        private IntPtr GetMessageProc(int code, IntPtr wParam, IntPtr lParam)
        {
            if (code == HC_ACTION && wParam.ToInt32() == PM_REMOVE)
            {
                MSG msg = (MSG)Marshal.PtrToStructure(lParam, typeof(MSG));
                if (msg.message >= WM_KEYFIRST && msg.message <= WM_KEYLAST && (msg.hwnd == dialogHandle || IsChild(dialogHandle, msg.hwnd)))
                {
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);
                    // The message was handled here; the loop that fetched it gets an empty one.
                    msg.message = WM_NULL;
                    Marshal.StructureToPtr(msg, lParam, false);
                }
            }

            return CallNextHookEx(hookId, code, wParam, lParam);
        }
    }
}
