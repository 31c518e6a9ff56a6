/*
 * MSHTML window. document gives its IHTMLDocument2, screen its display information, and focus()
 * brings the window forward. item, inherited from the frames collection, reaches child frames by
 * index or name. Casting screen to IHTMLScreen2 gives access to deviceXDPI.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace mshtml
{
	[ComImport, DefaultMember("item"), Guid("332C4427-26CB-11D0-B483-00C04FD90119"), TypeIdentifier]
	public interface IHTMLWindow2 : IHTMLFramesCollection2
	{
		/// <summary>
		/// Redeclared with new, so it hides the inherited item with the same signature and DispId
		/// 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
		[return: MarshalAs(UnmanagedType.Struct)]
		new object item([In, MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);

		[DispId(1151)]
		IHTMLDocument2 document
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1151)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(1156)]
		IHTMLScreen screen
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1156)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1158)]
		void focus();
	}
}
