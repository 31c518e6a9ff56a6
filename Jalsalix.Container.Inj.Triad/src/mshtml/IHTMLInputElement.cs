/*
 * MSHTML input element with only select(), which highlights all of the field's text.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F5D2-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLInputElement
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2004)]
		void select();
	}
}
