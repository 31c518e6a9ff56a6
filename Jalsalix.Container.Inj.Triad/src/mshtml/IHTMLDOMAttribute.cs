/*
 * One DOM attribute, as found in an IHTMLAttributeCollection. nodeValue reads or writes its value
 * as a VARIANT, so it may hold a string, a number or null.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport, Guid("3050F4B0-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
	public interface IHTMLDOMAttribute
	{
		[DispId(1002)]
		object nodeValue
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1002)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1002)]
			[param: In, MarshalAs(UnmanagedType.Struct)]
			set;
		}

		/// <summary>
		/// True when the attribute was actually set rather than defaulted. Older IE attribute
		/// collections list every possible attribute, so filtering on this flag keeps only real
		/// ones.
		/// </summary>
		[DispId(1001)]
		bool specified
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1001)]
			get;
		}
	}
}
