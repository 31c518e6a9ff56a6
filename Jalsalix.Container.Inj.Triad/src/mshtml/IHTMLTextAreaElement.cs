/*
 * MSHTML text area reduced to select(), which highlights its whole content.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F2AA-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLTextAreaElement
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(7005)]
		void select();
	}
}
