/*
 * Screen interface exposing deviceXDPI, the display's horizontal pixels per inch; for example, 96
 * at 100% scaling.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F84A-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLScreen2
	{
		[DispId(1011)]
		int deviceXDPI
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1011)]
			get;
		}
	}
}
