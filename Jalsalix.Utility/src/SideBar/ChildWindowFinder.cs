/*
 * Finds a window of a given class among the descendants of a window, returning zero when none
 * matches. Find passes a Context object through EnumChildWindows as a GCHandle. FindNext is called
 * for each descendant; it checks that descendant's direct children with FindWindowEx and stops the
 * enumeration at the first match.
 */
using System;

namespace Jalsalix.Utility.SideBar
{
    public static class ChildWindowFinder
    {
        private class Context
        {
            public IntPtr Hwnd { get; set; }

            public string ClassName { get; set; }
        }

        public static IntPtr Find(IntPtr hwnd, string className)
        {
            var context = new Context()
            {
                Hwnd = IntPtr.Zero,
                ClassName = className,
            };

            // The handle lets the native callback reach the managed Context; it is freed even if
            // the enumeration throws.
            var gch = System.Runtime.InteropServices.GCHandle.Alloc(context);
            try
            {
                // Held in a local so the delegate stays alive for the synchronous call.
                NativeMethods.Callback proc = FindNext;
                NativeMethods.EnumChildWindows(hwnd, proc, System.Runtime.InteropServices.GCHandle.ToIntPtr(gch));
            }
            finally
            {
                if (gch.IsAllocated) { gch.Free(); }
            }

            return context.Hwnd;
        }

        private static bool FindNext(IntPtr hwnd, IntPtr param)
        {
            var gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(param);
            var context = gch.Target as Context;
            if (context == null)
            {
                throw new System.InvalidCastException("Failed to get context");
            }

            var target = NativeMethods.FindWindowEx(hwnd, IntPtr.Zero, context.ClassName, null);
            if (target != IntPtr.Zero)
            {
                context.Hwnd = target;
                // Returning false ends the enumeration, so the first match is kept.
                return false;
            }

            return true;
        }
    }
}
