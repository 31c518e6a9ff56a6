/*
 * Local interop view of Word's document interface, with just Name (the default member) and Undo.
 * TypeIdentifier and the GUID bind it to Word's own type.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport, Guid("0002096B-0000-0000-C000-000000000046"), DefaultMember("Name"), TypeIdentifier]
	public interface _Document
	{
		[DispId(0)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Times is an optional by-ref VARIANT holding how many actions Word should undo. The
		/// result tells whether the undo succeeded.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(116)]
		bool Undo([Optional, MarshalAs(UnmanagedType.Struct)] [In] ref object Times);
	}
}
