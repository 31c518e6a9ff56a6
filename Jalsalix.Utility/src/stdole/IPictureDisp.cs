/*
 * Declares the stdole IPictureDisp COM dispatch interface as an embedded, type-equivalent type
 * that exposes only the picture handle.
 */
using System;

namespace stdole {
    [System.Reflection.DefaultMember("Handle")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IPictureDisp {
        /// <summary>
        /// Handle is read through IDispatch at dispatch ID 0, which the DefaultMember attribute
        /// makes the default property.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        int Handle { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [System.Runtime.InteropServices.DispId(0)] get; }
    }
}
