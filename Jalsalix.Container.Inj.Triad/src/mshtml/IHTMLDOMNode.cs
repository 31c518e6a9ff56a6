/*
 * Node view of an MSHTML object. nodeType separates elements from text and other nodes, and
 * nodeName gives the tag or node name. attributes returns an IDispatch that can be cast to
 * IHTMLAttributeCollection to walk the node's attributes.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("3050F5DA-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLDOMNode
    {
        /// <summary>
        /// Follows DOM numbering: 1 for an element, 3 for a text node.
        /// </summary>
        [DispId(-2147417066)]
        int nodeType
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-2147417066)]
            get;
        }

        [DispId(-2147417062)]
        object attributes
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-2147417062)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(-2147417038)]
        string nodeName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-2147417038)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
