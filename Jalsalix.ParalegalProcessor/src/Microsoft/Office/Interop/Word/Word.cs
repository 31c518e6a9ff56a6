/*
 * Declares a subset of Word's COM object model: windows, selection, views, zoom, documents, words
 * and ranges, plus three enums. ComImport with TypeIdentifier makes each interface equivalent, by
 * GUID, to Word's own type, so objects Word returns can be cast to these local declarations. Only
 * the members listed here can be called through them. Each DispId must match the identifier in
 * Word's type library, and each enum value must match Word's constant, because both cross the COM
 * boundary as plain numbers.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A Word document window. Caption is the default member, so it is the value read when the
    /// object is used without naming a property.
    /// </summary>
    [ComImport, Guid("00020962-0000-0000-C000-000000000046")]
    [DefaultMember("Caption")]
    [TypeIdentifier]
    public interface Window
    {
        [DispId(2)]
        Document Document { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0)]
        string Caption { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(11)]
        WdWindowState WindowState { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [param: In] set; }
        [DispId(14)]
        View View { [MethodImpl(MethodImplOptions.InternalCall), DispId(14)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Takes screen pixel coordinates and returns a plain IDispatch object, so callers must
        /// cast it to Range themselves, as GetRangeFromPoint's Range return type implies.
        /// </summary>
        [DispId(110)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object RangeFromPoint([In] int x, [In] int y);
        /// <summary>
        /// Writes the screen pixel left, top, width and height of the passed object, typically a
        /// Range, into the four out parameters. It is the inverse direction of RangeFromPoint.
        /// </summary>
        [DispId(112)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, [In, MarshalAs(UnmanagedType.IDispatch)] object obj);
        /// <summary>
        /// The native window handle as an int, the same type as the windowHandle parameter of
        /// UnderlineCitations.
        /// </summary>
        [DispId(39)]
        int Hwnd { [MethodImpl(MethodImplOptions.InternalCall), DispId(39)] get; }
    }

    /// <summary>
    /// Text is the default member and can be set, which replaces the selected text in the document.
    /// </summary>
    [ComImport, Guid("00020975-0000-0000-C000-000000000046")]
    [DefaultMember("Text")]
    [TypeIdentifier]
    public interface Selection
    {
        [DispId(0)]
        string Text { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(400)]
        Microsoft.Office.Interop.Word.Range Range { [MethodImpl(MethodImplOptions.InternalCall), DispId(400)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(126)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool InRange([In, MarshalAs(UnmanagedType.Interface)] Microsoft.Office.Interop.Word.Range Range);
    }
    /// <summary>
    /// The three values mirror Word's own window states and must keep these numbers, since Word
    /// sends and receives them as integers.
    /// </summary>
    [Guid("458C4ACC-B973-3A1A-8E72-F3361D5D9F55")]
    [CompilerGenerated]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdWindowState")]
    public enum WdWindowState
    {
        wdWindowStateNormal = 0,
        wdWindowStateMaximize = 1,
        wdWindowStateMinimize = 2,
    }
    [ComImport, Guid("000209A5-0000-0000-C000-000000000046")]
    [DefaultMember("Type")]
    [TypeIdentifier]
    public interface View
    {
        [DispId(0)]
        WdViewType Type { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In] set; }
        /// <summary>
        /// Percentage is in percent: 100 shows the page at actual size and 150 at one and a half
        /// times.
        /// </summary>
        [DispId(10)]
        Zoom Zoom { [MethodImpl(MethodImplOptions.InternalCall), DispId(10)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    /// <summary>
    /// Numbering starts at 1, so a zero or default value is not one of the named view types.
    /// </summary>
    [Guid("32FB36EF-2E57-345C-98BA-051FB07F8F6C")]
    [CompilerGenerated]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdViewType")]
    public enum WdViewType
    {
        wdNormalView = 1,
        wdOutlineView = 2,
        wdPrintView = 3,
        wdPrintPreview = 4,
        wdMasterView = 5,
        wdWebView = 6,
        wdReadingView = 7,
        wdConflictView = 8,
    }
    [ComImport, Guid("000209A6-0000-0000-C000-000000000046")]
    [DefaultMember("Percentage")]
    [TypeIdentifier]
    public interface Zoom
    {
        [DispId(0)]
        int Percentage { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In] set; }
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface _Document
    {
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(7)]
        Footnotes Footnotes { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(8)]
        Endnotes Endnotes { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(41)]
        Range Content { [MethodImpl(MethodImplOptions.InternalCall), DispId(41)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Both arguments are boxed character positions passed by ref. An omitted argument is sent
        /// as missing, and Word then uses the document's start or end. For example, Start = 0 and
        /// End = 10 gives the first ten characters.
        /// </summary>
        [DispId(2000)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Range Range([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Start, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object End);
    }
    [DefaultMember("Item"), Guid("0002095C-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeIdentifier]
    public interface Words : IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();

        [DispId(3)]
        Range First { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(4)]
        Range Last { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Text is the default member. Start and End are character positions in the story, and the
    /// range covers positions from Start up to, but not including, End.
    /// </summary>
    [DefaultMember("Text"), Guid("0002095E-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeIdentifier]
    public interface Range
    {
        [DispId(0)]
        string Text { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Setting Start or End moves that edge of the range in place rather than creating a new
        /// range.
        /// </summary>
        [DispId(3)]
        int Start { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [param: In] set; }
        [DispId(4)]
        int End { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [param: In] set; }
        [DispId(5)]
        Microsoft.Office.Interop.Word.Font Font { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        [DispId(51)]
        Microsoft.Office.Interop.Word.Words Words { [MethodImpl(MethodImplOptions.InternalCall), DispId(51)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1102)]
        ParagraphFormat ParagraphFormat { [MethodImpl(MethodImplOptions.InternalCall), DispId(1102)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1102)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// The character count of the whole story that contains this range, which is not the same
        /// as End minus Start.
        /// </summary>
        [DispId(152)]
        int StoryLength { [MethodImpl(MethodImplOptions.InternalCall), DispId(152)] get; }
        /// <summary>
        /// Returns true when this range lies entirely within the range passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(126)]
        bool InRange([In, MarshalAs(UnmanagedType.Interface)] Microsoft.Office.Interop.Word.Range Range);
    }

    /// <summary>
    /// These values match Word's line spacing rules and must keep their numbers, as with the other
    /// enums.
    /// </summary>
    [Guid("296716CF-7239-3CD0-B338-23B6BDDC1BCE")]
    [CompilerGenerated]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdLineSpacing")]
    public enum WdLineSpacing
    {
        wdLineSpaceSingle = 0,
        wdLineSpace1pt5 = 1,
        wdLineSpaceDouble = 2,
        wdLineSpaceAtLeast = 3,
        wdLineSpaceExactly = 4,
        wdLineSpaceMultiple = 5,
    }
}
