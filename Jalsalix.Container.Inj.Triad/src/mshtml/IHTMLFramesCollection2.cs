/*
 * Frames collection of a window. length counts the frames. item, the default member, takes an
 * index or a frame name by reference and returns that frame's window object.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace mshtml
{
	[ComImport, Guid("332C4426-26CB-11D0-B483-00C04FD90119"), DefaultMember("item"), TypeIdentifier]
	public interface IHTMLFramesCollection2
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object item([In, MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);

		[DispId(1001)]
		int length
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1001)]
			get;
		}
	}
}
