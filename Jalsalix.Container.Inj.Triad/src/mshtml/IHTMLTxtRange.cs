/*
 * Text range over document content. text reads or replaces the range's plain text, select() makes
 * the range the visible selection, and execCommand runs an editing command on just this range.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F220-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLTxtRange
	{
		[DispId(1004)]
		string text
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1004)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			// Setting text replaces the range's content with plain text, dropping any markup
			// inside it.
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1004)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1024)]
		void select();

		/// <summary>
		/// showUI defaults to false and value is optional. The bool result says whether the command
		/// ran on the range.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1033)]
		bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [Optional, DefaultParameterValue(false)][In] bool showUI, [Optional, MarshalAs(UnmanagedType.Struct), In] object value);
	}
}
