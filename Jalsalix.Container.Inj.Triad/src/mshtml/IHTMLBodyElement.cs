/*
 * MSHTML body element reduced to createTextRange. It returns an IHTMLTxtRange spanning the body's
 * text, which can then be read, replaced or selected.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F1D8-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLBodyElement
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2013)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IHTMLTxtRange createTextRange();
	}
}
