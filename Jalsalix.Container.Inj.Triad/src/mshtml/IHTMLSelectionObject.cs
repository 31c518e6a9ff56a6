/*
 * The document's selection. createRange returns an IDispatch that, for a text selection, can be
 * cast to IHTMLTxtRange. type names the selection kind as a string, such as None, Text or Control.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F25A-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLSelectionObject
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1001)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object createRange();

		[DispId(1004)]
		string type
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1004)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
