// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the interfaces, named as Word's and
// declared as COM interfaces ([ComImport]) so that callers compile as against Word's interop assembly
// (optional "ref object" arguments may be left out or passed by value). The Guids only satisfy
// [ComImport]; they are this stand-in's own. The in-memory implementation is in the *Class files.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("0A1E0001-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface _Application
    {
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
        Documents Documents { get; }
        Windows Windows { get; }
        Selection Selection { get; }
        Options Options { get; }
        Dialogs Dialogs { get; }
        bool ScreenUpdating { get; set; }
        bool Visible { get; set; }
        string Caption { get; set; }
        MsoLanguageID Language { get; }
        string Name { get; }
        string Version { get; }
        string Build { get; }
        float InchesToPoints(float Inches);
    }

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);

    /// <summary>Word's application events; the stand-in raises them as documents open, close and activate.</summary>
    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
    }

    [ComImport, Guid("0A1E0002-57A1-4C1B-9E6D-3B2A1C0D9E8F"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application, ApplicationEvents4_Event { }

    [ComImport, Guid("0A1E0003-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Name")]
    public interface _Document
    {
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        bool Saved { get; set; }
        bool TrackRevisions { get; set; }
        Application Application { get; }
        Window ActiveWindow { get; }
        Windows Windows { get; }
        Range Content { get; }
        Paragraphs Paragraphs { get; }
        Bookmarks Bookmarks { get; }
        Hyperlinks Hyperlinks { get; }
        Fields Fields { get; }
        Footnotes Footnotes { get; }
        Endnotes Endnotes { get; }
        ContentControls ContentControls { get; }
        InlineShapes InlineShapes { get; }
        TablesOfContents TablesOfContents { get; }
        TablesOfAuthorities TablesOfAuthorities { get; }
        TablesOfAuthoritiesCategories TablesOfAuthoritiesCategories { get; }
        Sections Sections { get; }
        StoryRanges StoryRanges { get; }
        /// <summary>Office's DocumentProperties collection, late bound as in Word (Item, Add, Count).</summary>
        object CustomDocumentProperties { get; }
        Range Range([Optional] ref object Start, [Optional] ref object End);
        void Activate();
        void Save();
        /// <summary>
        /// Word's SaveAs2 takes many more optional arguments after FileName, such as FileFormat and
        /// passwords; this stub declares only FileName, so a caller that passes any of the others
        /// does not compile against it.
        /// </summary>
        void SaveAs2([Optional] ref object FileName);
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
        int ComputeStatistics(WdStatistic Statistic, [Optional] ref object IncludeFootnotesAndEndnotes);
        void Repaginate();
        bool Undo([Optional] ref object Times);
    }

    [ComImport, Guid("0A1E0004-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Document : _Document { }

    [ComImport, Guid("0A1E0005-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document this[object Index] { get; }
        Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
            [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
            [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate,
            [Optional] ref object Format, [Optional] ref object Encoding, [Optional] ref object Visible,
            [Optional] ref object OpenAndRepair, [Optional] ref object DocumentDirection, [Optional] ref object NoEncodingDialog,
            [Optional] ref object XMLTransform);
        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible);
    }

    [ComImport, Guid("0A1E0006-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Window
    {
        Document Document { get; }
        Application Application { get; }
        int Hwnd { get; }
        int Index { get; }
        View View { get; }
        Pane ActivePane { get; }
        Selection Selection { get; }
        bool Visible { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        /// <summary>Screen rectangle, in pixels, of the range or shape passed as obj.</summary>
        void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj);
        void SetFocus();
        void Activate();
        void Close([Optional] ref object SaveChanges, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("0A1E0007-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Windows : IEnumerable
    {
        int Count { get; }
        Window this[object Index] { get; }
    }

    [ComImport, Guid("0A1E0008-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Type")]
    public interface View
    {
        WdViewType Type { get; set; }
        Zoom Zoom { get; }
        bool ShowAll { get; set; }
        bool ShowHiddenText { get; set; }
        bool ShowFieldCodes { get; set; }
        bool ReadingLayout { get; set; }
    }

    [ComImport, Guid("0A1E0009-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Percentage")]
    public interface Zoom
    {
        int Percentage { get; set; }
    }

    [ComImport, Guid("0A1E000A-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Pane
    {
        View View { get; }
        Pages Pages { get; }
        Selection Selection { get; }
        Document Document { get; }
    }

    [ComImport, Guid("0A1E000B-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Pages : IEnumerable
    {
        int Count { get; }
        Page this[int Index] { get; }
    }

    [ComImport, Guid("0A1E000C-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Page
    {
        Rectangles Rectangles { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
    }

    [ComImport, Guid("0A1E000D-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Rectangles : IEnumerable
    {
        int Count { get; }
        Rectangle this[int Index] { get; }
    }

    [ComImport, Guid("0A1E000E-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Rectangle
    {
        WdRectangleType RectangleType { get; }
        Range Range { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
    }

    [ComImport, Guid("0A1E000F-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Options
    {
        bool PrintHiddenText { get; set; }
    }

    [ComImport, Guid("0A1E0010-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Dialogs : IEnumerable
    {
        int Count { get; }
        Dialog this[WdWordDialog Index] { get; }
    }

    [ComImport, Guid("0A1E0011-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Dialog
    {
        int Type { get; }
        /// <summary>-1 for OK, 0 for Close, -2 for Cancel, as Word's built-in dialogs return.</summary>
        int Show([Optional] ref object TimeOut);
    }

    [ComImport, Guid("0A1E0012-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Text")]
    public interface Range
    {
        string Text { get; set; }
        int Start { get; set; }
        int End { get; set; }
        Range Duplicate { get; }
        Document Document { get; }
        WdStoryType StoryType { get; }
        /// <summary>Length of the whole story that holds the range.</summary>
        int StoryLength { get; }
        TextRetrievalMode TextRetrievalMode { get; set; }
        Font Font { get; set; }
        int Bold { get; set; }
        int Italic { get; set; }
        WdUnderline Underline { get; set; }
        ParagraphFormat ParagraphFormat { get; set; }
        Characters Characters { get; }
        Words Words { get; }
        Paragraphs Paragraphs { get; }
        Fields Fields { get; }
        Bookmarks Bookmarks { get; }
        Hyperlinks Hyperlinks { get; }
        InlineShapes InlineShapes { get; }
        ContentControls ContentControls { get; }
        ContentControl ParentContentControl { get; }
        Footnotes Footnotes { get; }
        Endnotes Endnotes { get; }
        Find Find { get; }
        /// <summary>Word's Information property; the value's type depends on the kind asked for.</summary>
        dynamic get_Information(WdInformation Type);
        void SetRange(int Start, int End);
        void Collapse([Optional] ref object Direction);
        int Expand([Optional] ref object Unit);
        int MoveEnd([Optional] ref object Unit, [Optional] ref object Count);
        Range Next([Optional] ref object Unit, [Optional] ref object Count);
        Range Previous([Optional] ref object Unit, [Optional] ref object Count);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        void InsertBefore(string Text);
        void InsertAfter(string Text);
        void Select();
        bool InRange(Range Range);
        bool IsEqual(Range Range);
        void Relocate(int Direction);
    }

    [ComImport, Guid("0A1E0013-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Text")]
    public interface Selection
    {
        string Text { get; set; }
        int Start { get; set; }
        int End { get; set; }
        Range Range { get; }
        WdStoryType StoryType { get; }
        Font Font { get; set; }
        Find Find { get; }
        void SetRange(int Start, int End);
        bool InRange(Range Range);
        void Collapse([Optional] ref object Direction);
        void Select();
        int Expand([Optional] ref object Unit);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        void Paste();
        void PasteAndFormat(WdRecoveryType Type);
        void TypeText(string Text);
        void TypeParagraph();
        void InsertNewPage();
    }

    [ComImport, Guid("0A1E0014-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface TextRetrievalMode
    {
        bool IncludeFieldCodes { get; set; }
        bool IncludeHiddenText { get; set; }
    }

    /// <summary>Int members hold 0 (off), -1 (on) or 9999999 (mixed); Size 9999999 and Name "" mean mixed.</summary>
    [ComImport, Guid("0A1E0015-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Font
    {
        string Name { get; set; }
        float Size { get; set; }
        int Bold { get; set; }
        int Italic { get; set; }
        int SmallCaps { get; set; }
        int Hidden { get; set; }
        WdUnderline Underline { get; set; }
        WdColor Color { get; set; }
    }

    [ComImport, Guid("0A1E0016-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface ParagraphFormat
    {
        float LeftIndent { get; set; }
        float RightIndent { get; set; }
        WdLineSpacing LineSpacingRule { get; set; }
        float LineSpacing { get; set; }
        float SpaceAfter { get; set; }
    }

    [ComImport, Guid("0A1E0017-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Characters : IEnumerable
    {
        int Count { get; }
        Range First { get; }
        Range Last { get; }
        Range this[int Index] { get; }
    }

    [ComImport, Guid("0A1E0018-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Words : IEnumerable
    {
        int Count { get; }
        Range First { get; }
        Range Last { get; }
        Range this[int Index] { get; }
    }

    [ComImport, Guid("0A1E0019-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Paragraphs : IEnumerable
    {
        int Count { get; }
        Paragraph First { get; }
        Paragraph Last { get; }
        Paragraph this[int Index] { get; }
        /// <summary>Adds an empty paragraph before Range (at the end of the story when Range is left out).</summary>
        Paragraph Add([Optional] ref object Range);
    }

    [ComImport, Guid("0A1E001A-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Paragraph
    {
        Range Range { get; }
        ParagraphFormat Format { get; set; }
        float LeftIndent { get; set; }
        float RightIndent { get; set; }
        WdLineSpacing LineSpacingRule { get; set; }
        float LineSpacing { get; set; }
        float SpaceAfter { get; set; }
        Paragraph Next([Optional] ref object Count);
        Paragraph Previous([Optional] ref object Count);
    }

    [ComImport, Guid("0A1E001B-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Bookmarks : IEnumerable
    {
        int Count { get; }
        bool ShowHidden { get; set; }
        Bookmark this[object Index] { get; }
        Bookmark Add(string Name, [Optional] ref object Range);
        bool Exists(string Name);
    }

    [ComImport, Guid("0A1E001C-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Name")]
    public interface Bookmark
    {
        string Name { get; }
        Range Range { get; }
        int Start { get; set; }
        int End { get; set; }
        bool Empty { get; }
        WdStoryType StoryType { get; }
        void Select();
        void Delete();
    }

    [ComImport, Guid("0A1E001D-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Fields : IEnumerable
    {
        int Count { get; }
        Field this[int Index] { get; }
        /// <summary>Inserts a field at Range; Text is the code after the keyword when Type is given, else the whole code.</summary>
        Field Add(Range Range, [Optional] ref object Type, [Optional] ref object Text, [Optional] ref object PreserveFormatting);
    }

    [ComImport, Guid("0A1E001E-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Field
    {
        Range Code { get; set; }
        Range Result { get; set; }
        WdFieldType Type { get; }
        int Index { get; }
        void Select();
        void Delete();
    }

    [ComImport, Guid("0A1E001F-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Hyperlinks : IEnumerable
    {
        int Count { get; }
        Hyperlink this[object Index] { get; }
        /// <summary>Turns Anchor (a Range or an InlineShape) into a HYPERLINK field.</summary>
        Hyperlink Add(object Anchor, [Optional] ref object Address, [Optional] ref object SubAddress, [Optional] ref object ScreenTip,
            [Optional] ref object TextToDisplay, [Optional] ref object Target);
    }

    [ComImport, Guid("0A1E0020-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Name")]
    public interface Hyperlink
    {
        string Name { get; }
        /// <summary>The whole HYPERLINK field; its text is the displayed text.</summary>
        Range Range { get; }
        string Address { get; set; }
        string ScreenTip { get; set; }
        string Target { get; set; }
        WdHyperlinkType Type { get; }
        void Delete();
    }

    [ComImport, Guid("0A1E0021-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Footnotes : IEnumerable
    {
        int Count { get; }
        Footnote this[int Index] { get; }
        Footnote Add(Range Range, [Optional] ref object Reference, [Optional] ref object Text);
    }

    [ComImport, Guid("0A1E0022-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Footnote
    {
        /// <summary>The note's text in the footnotes story.</summary>
        Range Range { get; }
        /// <summary>The reference mark in the main text.</summary>
        Range Reference { get; }
        int Index { get; }
        void Delete();
    }

    [ComImport, Guid("0A1E0023-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Endnotes : IEnumerable
    {
        int Count { get; }
        Endnote this[int Index] { get; }
        Endnote Add(Range Range, [Optional] ref object Reference, [Optional] ref object Text);
    }

    [ComImport, Guid("0A1E0024-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Endnote
    {
        Range Range { get; }
        Range Reference { get; }
        int Index { get; }
        void Delete();
    }

    [ComImport, Guid("0A1E0025-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface ContentControls : IEnumerable
    {
        int Count { get; }
        ContentControl this[object Index] { get; }
        ContentControl Add([Optional] WdContentControlType Type, [Optional] ref object Range);
    }

    [ComImport, Guid("0A1E0026-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface ContentControl
    {
        string ID { get; }
        string Tag { get; set; }
        string Title { get; set; }
        Range Range { get; }
        WdContentControlType Type { get; set; }
        WdContentControlLevel Level { get; }
        ContentControl ParentContentControl { get; }
        void Delete(bool DeleteContents = false);
    }

    [ComImport, Guid("0A1E0027-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface InlineShapes : IEnumerable
    {
        int Count { get; }
        InlineShape this[int Index] { get; }
        InlineShape AddPicture(string FileName, [Optional] ref object LinkToFile, [Optional] ref object SaveWithDocument, [Optional] ref object Range);
    }

    [ComImport, Guid("0A1E0028-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface InlineShape
    {
        Range Range { get; }
        /// <summary>The hyperlink on the shape, or null when it has none.</summary>
        Hyperlink Hyperlink { get; }
        /// <summary>Link details of a linked picture, or null when the picture is not linked.</summary>
        LinkFormat LinkFormat { get; }
        string AlternativeText { get; set; }
        string Title { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        void Select();
        void Delete();
    }

    [ComImport, Guid("0A1E0029-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface LinkFormat
    {
        string SourceName { get; }
        string SourcePath { get; }
    }

    [ComImport, Guid("0A1E002A-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface TablesOfContents : IEnumerable
    {
        int Count { get; }
        TableOfContents this[int Index] { get; }
    }

    [ComImport, Guid("0A1E002B-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface TableOfContents
    {
        /// <summary>The table's text (the TOC field's result).</summary>
        Range Range { get; }
        void Delete();
    }

    [ComImport, Guid("0A1E002C-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface TablesOfAuthorities : IEnumerable
    {
        int Count { get; }
        TableOfAuthorities this[int Index] { get; }
        /// <summary>Inserts a TOA field listing the TA entries of Category (0 = all) and builds it.</summary>
        TableOfAuthorities Add(Range Range, [Optional] ref object Category, [Optional] ref object Bookmark, [Optional] ref object Passim,
            [Optional] ref object KeepEntryFormatting);
        /// <summary>Inserts the field { TA \l "LongCitation" \s "ShortCitation" \c Category } at Range.</summary>
        Field MarkCitation(Range Range, string ShortCitation, [Optional] ref object LongCitation, [Optional] ref object LongCitationAutoText,
            [Optional] ref object Category);
    }

    [ComImport, Guid("0A1E002D-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface TableOfAuthorities
    {
        /// <summary>The table's text (the TOA field's result).</summary>
        Range Range { get; }
        int Category { get; set; }
        bool Passim { get; set; }
        bool IncludeCategoryHeader { get; set; }
        WdTabLeader TabLeader { get; set; }
        void Update();
        void Delete();
    }

    [ComImport, Guid("0A1E002E-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface TablesOfAuthoritiesCategories : IEnumerable
    {
        int Count { get; }
        TableOfAuthoritiesCategory this[object Index] { get; }
    }

    [ComImport, Guid("0A1E002F-57A1-4C1B-9E6D-3B2A1C0D9E8F"), DefaultMember("Name")]
    public interface TableOfAuthoritiesCategory
    {
        string Name { get; set; }
        int Index { get; }
    }

    /// <summary>The name some callers use for a category of the table of authorities.</summary>
    [ComImport, Guid("0A1E0030-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface TablesOfAuthoritiesCategory : TableOfAuthoritiesCategory { }

    [ComImport, Guid("0A1E0031-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Sections : IEnumerable
    {
        int Count { get; }
        Section First { get; }
        Section Last { get; }
        Section this[int Index] { get; }
    }

    [ComImport, Guid("0A1E0032-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Section
    {
        Range Range { get; }
        int Index { get; }
        HeadersFooters Headers { get; }
        PageSetup PageSetup { get; set; }
    }

    [ComImport, Guid("0A1E0033-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface HeadersFooters : IEnumerable
    {
        int Count { get; }
        HeaderFooter this[WdHeaderFooterIndex Index] { get; }
    }

    [ComImport, Guid("0A1E0034-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface HeaderFooter
    {
        int Index { get; }
        PageNumbers PageNumbers { get; }
    }

    [ComImport, Guid("0A1E0035-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface PageNumbers
    {
        WdPageNumberStyle NumberStyle { get; set; }
        bool RestartNumberingAtSection { get; set; }
        int StartingNumber { get; set; }
    }

    [ComImport, Guid("0A1E0036-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface PageSetup
    {
        WdSectionStart SectionStart { get; set; }
    }

    [ComImport, Guid("0A1E0037-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface StoryRanges : IEnumerable
    {
        int Count { get; }
        Range this[WdStoryType Index] { get; }
    }

    [ComImport, Guid("0A1E0038-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Find
    {
        string Text { get; set; }
        bool Forward { get; set; }
        WdFindWrap Wrap { get; set; }
        bool Format { get; set; }
        bool MatchCase { get; set; }
        bool Found { get; }
        /// <summary>Formatting to look for; members left at 9999999 (undefined) are not looked at.</summary>
        Font Font { get; set; }
        Replacement Replacement { get; }
        void ClearFormatting();
        bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord,
            [Optional] ref object MatchWildcards, [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms,
            [Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format, [Optional] ref object ReplaceWith,
            [Optional] ref object Replace, [Optional] ref object MatchKashida, [Optional] ref object MatchDiacritics,
            [Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl);
    }

    [ComImport, Guid("0A1E0039-57A1-4C1B-9E6D-3B2A1C0D9E8F")]
    public interface Replacement
    {
        string Text { get; set; }
    }
}
