/*
 * Local COM interop view of Word's Window interface. TypeIdentifier together with the GUID lets
 * the runtime treat it as equivalent to Word's own type. Only Caption is declared: it is DispId 0
 * and the default member.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Microsoft.Office.Interop.Word
{
	[ComImport, DefaultMember("Caption"), Guid("00020962-0000-0000-C000-000000000046"), TypeIdentifier]
	public interface Window
	{
		[DispId(0)]
		string Caption
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
}
