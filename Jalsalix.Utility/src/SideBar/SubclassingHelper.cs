/*
 * Replaces a window's procedure with a managed one that passes each message to the handler first.
 * Handled messages return zero, and the rest go to the procedure saved by Subclass. Unsubclass
 * puts that procedure back, and calls must alternate, since repeating either one throws.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalsalix.Utility.SideBar
{
	public class SubclassingHelper
	{
		private readonly Func<uint, IntPtr, IntPtr, bool> handler;
		private readonly IntPtr hwnd;

		private IntPtr originWndProc;
		/// <summary>
		/// Held in a field so the garbage collector cannot collect the delegate while the window
		/// still calls its function pointer.
		/// </summary>
		private NativeMethods.Win32WndProc newWndProc;

		public SubclassingHelper(IntPtr hwnd, Func<uint, IntPtr, IntPtr, bool> handler)
		{
			this.hwnd = hwnd;
			this.handler = handler;
		}

		public bool IsSubclassed { get; private set; }

		public void Subclass()
		{
			if (IsSubclassed)
			{
				throw new InvalidOperationException("Multiple attempt to subclass a window.");
			}

			newWndProc = MyWndProc;
			// The returned previous procedure is what unhandled messages are forwarded to and what
			// Unsubclass restores.
			originWndProc = SetWindowLongPtr(hwnd, NativeMethods.GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(newWndProc));
			IsSubclassed = true;
		}

		public void Unsubclass()
		{
			if (!IsSubclassed)
			{
				throw new InvalidOperationException("Multiple attempt to unsubclass a window.");
			}

			SetWindowLongPtr(hwnd, NativeMethods.GWL_WNDPROC, originWndProc);
			IsSubclassed = false;
		}

		private IntPtr MyWndProc(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
		{
			var handled = handler(Msg, wParam, lParam);
			if (handled)
			{
				return IntPtr.Zero;
			}

			return NativeMethods.CallWindowProcW(originWndProc, hWnd, Msg, wParam, lParam);
		}

		private static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr newLong)
		{
			// In a 64-bit process the pointer-sized call is used; otherwise the 32-bit call takes
			// the pointer narrowed to Int32.
			if (IntPtr.Size == 8)
			{
				return NativeMethods.SetWindowLongPtr64(hWnd, nIndex, newLong);
			}

			return new IntPtr(NativeMethods.SetWindowLong32(hWnd, nIndex, newLong.ToInt32()));
		}
	}
}
