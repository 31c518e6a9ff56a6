/*
 * Contract for everything the shim does to the open word-processor document: bookmarks, ranges and
 * selections, text formatting, table of authorities (TOA) building, paragraphs, footnotes and
 * endnotes, hyperlinks and flag images, and file-level actions. Positions are passed as
 * JalsalixRange values or start and end offsets; location and index default to Chunk.Location.Body
 * and 1. ITableOfAuthoritiesManager adds, lists and removes TOA tags.
 */
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentObjects;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using Jalsalix.DocumentShim.TableOfAuthority;
using Jalsalix.DocumentShim.TextFormatting;

namespace Jalsalix.DocumentShim
{
    /// <summary>
    /// Receives only an event name; it returns nothing.
    /// </summary>
    public delegate void ViewerEventDelegate(string eventName);

    public interface IDomOperations
    {
        bool PrintHiddenText { get; set; }
        /// <summary>
        /// ShowHiddenText and ShowAll are nullable, so null is a valid third state; PrintHiddenText
        /// is a plain bool.
        /// </summary>
        bool? ShowHiddenText { get; set; }
        bool? ShowAll { get; set; }
        bool TrackRevisions { get; set; }
        void SendText(string textToSend);
        void Paste(JalsalixPasteFormat pasteFormat, bool clearClipboard);
        bool BookmarkExists(string bookmarkId);
        /// <summary>
        /// Location and index defaults match those of GetRange.
        /// </summary>
        void AddBookmark(string bookmarkId, JalsalixRange jalsalixRange, Chunk.Location location = Chunk.Location.Body, int index = 1);
        void ReplaceContentControlRangeWithBookmark(string startTag, string endTag, string bookmarkId);
        void UpdateRange(JalsalixRange jalsalixRange);
        void SelectBookmark(String bookmarkId);
        void SelectBookmarks(string bm1, string bm2);
        void ClearBookmarkSelection();
        void RemoveBookmark(string bookmarkId);
        void DeleteBookmarksByPrefix(string bookmarkPrefix);
        int GetPageCount { get; }
        JalsalixBookmark GetBookmark(string bookmarkName);
        /// <summary>
        /// legacy defaults to false.
        /// </summary>
        IEnumerable<JalsalixBookmark> GetBookmarksByPrefix(string bookmarkPrefix, bool legacy = false);
        IEnumerable<JalsalixBookmark> GetBookmarksInRange(JalsalixRange range);
        JalsalixRange GetRange(int start, int end, Chunk.Location location = Chunk.Location.Body, int index = 1);
        /// <summary>
        /// The only member here that exposes a Word interop Range, so any caller of it depends on
        /// Word interop.
        /// </summary>
        Microsoft.Office.Interop.Word.Range GetWordRange(WordChunk wordChunk, int offset, int length, Chunk.Location location, int index);
        /// <summary>
        /// First of three subrange overloads; flags default to false and bookmarkId to an empty
        /// string.
        /// </summary>
        JalsalixRange GetSubrangeByOffsetAndLength(JalsalixRange range, int offset, int length, bool adjustmentForTablesNeeded = false, bool includeFormatting = false, string bookmarkId = "");
        /// <summary>
        /// Adds newOffset, jumpStart, expectedResult and windowSize, which default to 0 or an empty
        /// string.
        /// </summary>
        JalsalixRange newGetSubrangeByOffsetAndLength(JalsalixRange range,
                                                  int offset,
                                                  int length,
                                                  bool adjustmentForTablesNeeded = false,
                                                  int newOffset = 0,
                                                int jumpStart = 0,
                                                string expectedResult = "",
                                                int windowSize = 0,
                                                  bool includeFormatting = false,
                                                  string bookmarkId= "");
        /// <summary>
        /// Takes a WordChunk in place of a range and also accepts a cancellation token.
        /// </summary>
        WordChunk GetSubrangeByOffsetAndLength(WordChunk chunk, int offset,
            int length, bool adjustmentForTablesNeeded = false, int newOffset = 0, int jumpStart = 0, string expectedResult = "", int windowSize = 0, 
            CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// preserveBold defaults to false.
        /// </summary>
        void ResetRangeFormatting(JalsalixRange rangeToUpdate, bool preserveBold = false);
        void SetRangeFont(JalsalixRange rangeToUpdate);
        void SetRangeTextFormatting(JalsalixRange rangeToUpdate);
        /// <summary>
        /// Same as the overload above but also takes a single FormattingToken.
        /// </summary>
        void SetRangeTextFormatting(JalsalixRange rangeToUpdate, FormattingToken token);
        void TypeParagraph();
        /// <summary>
        /// Takes a direction as an untyped object; the parameterless CollapseSelection is declared
        /// further down.
        /// </summary>
        void CollapseSelection(object direction);
        void SelectRange(JalsalixRange selectRange);
        /// <summary>
        /// includeParentContentControl defaults to false.
        /// </summary>
        JalsalixRange GetRangeForSelection(bool includeParentContentControl = false);

        /// <summary>
        /// The Toa returned here is the model that the category, entry, update, reorder and
        /// page-link members below take as input.
        /// </summary>
        Toa GetTableOfAuthorities();
        Dictionary<string, int> GetTableOfAuthoritiesCategories(Toa toa);

        /// <summary>
        /// The category is passed as an int, matching the values in the dictionary from
        /// GetTableOfAuthoritiesCategories.
        /// </summary>
        JalsalixRange AddToaEntry(JalsalixRange targetRange, string shortText, string longText, int category, Toa toa);
        JalsalixRange AddTableOfAuthorities(JalsalixRange targetRange, Toa toaModel);
        JalsalixRange UpdateTableOfAuthorities(Toa toa, JalsalixRange jalsalixRange);
        JalsalixRange AdjustTableOfAuthorities(JalsalixRange jalsalixRange);
        List<ToaCategory> MapCategoriesFromWordProcessor(List<ToaCategory> categories);
        void ReorderTableOfAuthorities(Toa toa);
        void InsertLinksToPageNumbersInTableOfAuthorities(Toa toa);

        JalsalixRange GetBody();
        IEnumerable<JalsalixContentControl> GetContentControls();
        void TypeText(string txt);
        void InsertNewPage();
        IEnumerable<JalsalixField> GetFields();

        void RemoveField(JalsalixField jalsalixField);
        /// <summary>
        /// Footnotes and endnotes are included by default; a null start or end bookmark leaves that
        /// side unbounded.
        /// </summary>
        IEnumerable<JalsalixParagraph> GetParagraphsForDocument(bool includeFootnotesEndnotes = true, string startBkmk = null, string endBkmk = null);
        void UpdateParagraph(JalsalixParagraph paragraph);
        /// <summary>
        /// Returns WordParagraph items and takes a cancellation token for the walk.
        /// </summary>
        IEnumerable<WordParagraph> GetWordParagraphsForDocument(CancellationToken token);
        IEnumerable<JalsalixRange> GetFootnotes(string startBkmkText = null, string endBkmkText = null);
        IEnumerable<JalsalixRange> GetEndnotes(string startBkmkText = null, string endBkmkText = null);
        IEnumerable<JalsalixRange> GetTableOfContents();
        IEnumerable<JalsalixLink> GetTextHyperLinksFromDoc();
        IEnumerable<JalsalixLink> GetTextHyperLinksByRegEx(string regEx);
        /// <summary>
        /// Returns a List, while the hyperlink manager's version returns an IEnumerable.
        /// </summary>
        List<JalsalixRange> DeleteTextHyperLinksByRegEx(string regEx, bool keepUnderline = false);
        JalsalixRange DeleteTextHyperLinksByRange(JalsalixRange jalsalixRange);
        JalsalixRange DeleteLinkedImagesByRange(JalsalixRange jalsalixRange);
        /// <summary>
        /// keepUnderline defaults to true when inserting and to false in the delete methods.
        /// </summary>
        void InsertLink(JalsalixRange range, string url, bool keepUnderline = true);
        void InsertLinks(IEnumerable<JalsalixLink> links);
        void InsertLinkedImage(string bookmark, string imageUrl, string linkUrl, string tooltip);
        /// <summary>
        /// Same signatures and defaults as the two flag methods on IHyperlinkManager.
        /// </summary>
        Task InsertMultipleFlagsAndALink(IEnumerable<FlagsLinkData> flagsLinkData, bool insertSpaceAfterFlag, 
            bool keepUnderline, bool useNewUKFlags = false);
        Task InsertFlagsAndLinks(IEnumerable<FlagLinkPair> flagLinkPairs, bool insertSpaceAfterFlag, bool keepUnderline = true, bool useNewUKFlags = false);
        void DeleteParagraph(JalsalixParagraph jalsalixParagraph);
        JalsalixParagraphs GetParagraphsForRange(JalsalixRange jalsalixRange, Chunk.Location location = Chunk.Location.Body);
        void SetCursorAfterParagraph(int paragraphIndex);
        JalsalixRange SelectText(string textToFind, JalsalixRange jalsalixRangeToSearch = null);
        void CollapseSelection();

        /// <summary>
        /// otherNonLinkedImages defaults to null.
        /// </summary>
        IEnumerable<LinkedImage> GetLinkedImagesByRegEx(string regEx,
                                                        string imageFilePath,
                                                        List<string> otherNonLinkedImages = null);
        IEnumerable<FlagLinkPair> GetLinkedImagesAndMatchWithTextLinks(IEnumerable<JalsalixLink> links, string imageRegEx, string imageFilePath, List<string> otherNonLinkedImages);
        void DeleteLinkedImagesByRegEx(string regEx,
                                       string imageFilePath,
                                       List<string> otherNonLinkedImagesToDelete = null);
        void DeleteNonLinkedImages(List<string> images);
        void DeleteLegacyLinks(string regEx, bool keepUnderline = false);
        void DeleteLegacyFlags(string regEx, string imageFilePath);
        void RefreshDocumentDisplay();
        void ToggleRevealCodes();
        /// <summary>
        /// Paired with HideEmptyToolbarIfViewingPaneIsVisible below.
        /// </summary>
        void ShowEmptyToolbarIfViewingPaneIsVisible();
        void HideEmptyToolbarIfViewingPaneIsVisible();
        string GetDocumentFilePath();
        long GetDocumentFileSize();
        string GetDocumentContentBase64String();
        int ShowSaveAsDialog();
        void Save();
        /// <summary>
        /// asUnsaved defaults to false.
        /// </summary>
        void OpenDocument(string docPath, bool visible, bool readOnly, bool asUnsaved = false);
        bool IsDocumentSaved();
        /// <summary>
        /// Documents are addressed by number; SwitchDoc takes a number of the kind GetCurrentDocNum
        /// returns.
        /// </summary>
        int GetNumOpenDocs();
        int GetCurrentDocNum();
        void SwitchDoc(int docNumToSwitchTo);
        void SetToaCategories(string[] categories);
        /// <summary>
        /// Each tuple holds a field as an untyped object with its range; that object is what
        /// DeleteField takes.
        /// </summary>
        List<Tuple<object, JalsalixRange>> GetToaFieldsAndRanges(string startBookmark = null, string endBookmark = null);
        void DeleteField(object field);
        /// <summary>
        /// startIndex and endIndex are positions within the given field range.
        /// </summary>
        string GetFormattedText(int startIndex, int endIndex, JalsalixRange field);
        IEnumerable<FormattingStep> GetFormattingSteps(int startIndex, int endIndex, JalsalixRange field);
        void RemoveFields(List<string> bookmarks, string type);
        void RemoveNewlineBeforeRange(JalsalixRange jalsalixRange);
        void RefreshShowTextOptions();
    }

    /// <summary>
    /// Contract for adding a TOA with an optional bookmark, reading TOA tags between two bookmarks,
    /// and removing all tags or only a given list.
    /// </summary>
    public interface ITableOfAuthoritiesManager
    {
        JalsalixRange Add(Toa toa, JalsalixRange toaRange, JalsalixBookmark jalsalixBookmark = null);
        void Remove();
        void RemoveSpecificToaTags(List<ToaTag> toaTags);
        void RemoveToaTags();
        List<ToaTag> GetToaTags(string startBookmark, string endBookmark);
        ToaTag CreateJalsalixTATagObject(JalsalixRange field);
    }
}
