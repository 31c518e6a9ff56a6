/*
 * Subset of the MSHTML document interface, derived from IHTMLDocument. It gives the body, the
 * focused element, the current selection and the frames collection, and execCommand runs editing
 * commands on the document. The DispIds tie each member to the document's dispatch table, so they
 * must match MSHTML's values.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), TypeIdentifier]
	public interface IHTMLDocument2 : IHTMLDocument
	{
		[DispId(1004)]
		IHTMLElement body
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1004)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The element that has focus, which may be an input or text area whose select() can then
		/// be called.
		/// </summary>
		[DispId(1005)]
		IHTMLElement activeElement
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1005)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The user's current selection; its createRange gives a range to read or act on.
		/// </summary>
		[DispId(1017)]
		IHTMLSelectionObject selection
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1017)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(1019)]
		FramesCollection frames
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1019)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// showUI defaults to false and value is optional, so a call can pass just the command
		/// name. The bool result says whether the command ran.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1065)]
		bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [Optional, DefaultParameterValue(false), In] bool showUI, [Optional, MarshalAs(UnmanagedType.Struct), In] object value);
	}
}
