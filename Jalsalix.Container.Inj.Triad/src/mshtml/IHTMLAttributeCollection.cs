/*
 * Minimal MSHTML attribute collection, as returned by a DOM node's attributes property. item looks
 * up one attribute by a name or index passed by reference as a VARIANT and returns it as
 * IDispatch, castable to IHTMLDOMAttribute. foreach works through GetEnumerator.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace mshtml
{
	[ComImport, TypeIdentifier, Guid("3050F4C3-98B5-11CF-BB82-00AA00BDCE0B"), DefaultMember("item")]
	public interface IHTMLAttributeCollection : IEnumerable
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object item([Optional, MarshalAs(UnmanagedType.Struct), In] ref object name);

		/// <summary>
		/// DispId -4 is the standard enumerator id. The custom marshaler wraps the COM IEnumVARIANT
		/// as a .NET IEnumerator so that foreach can walk the attributes.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	}
}
