/*
 * Collection of MSHTML elements with a length count, item lookup, and foreach enumeration through
 * IEnumerable.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace mshtml
{
	[ComImport, TypeIdentifier, Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B"), DefaultMember("item")]
	public interface IHTMLElementCollection : IEnumerable
	{
		[DispId(1500)]
		int length
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1500)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1500)]
			[param: In]
			set;
		}

		/// <summary>
		/// name takes a numeric index or an id or name string. When a string matches several
		/// elements, index picks one of them; without an index, a sub-collection comes back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object item([Optional, MarshalAs(UnmanagedType.Struct), In] object name, [Optional, MarshalAs(UnmanagedType.Struct), In] object index);
	}
}
