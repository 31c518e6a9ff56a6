/*
 * Minimal MSHTML element. tagName gives the tag, and click() fires a click on the element as if
 * the user had clicked it. children returns an IDispatch, castable to IHTMLElementCollection, over
 * the direct child elements.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLElement
	{
		[DispId(-2147417108)]
		string tagName
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-2147417108)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-2147417079)]
		void click();

		[DispId(-2147417075)]
		object children
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-2147417075)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
	}
}
