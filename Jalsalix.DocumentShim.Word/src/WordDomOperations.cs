/*
 * Wraps one open Word document, its window and its Word application behind the IDomOperations
 * interface, turning Word Range objects into JalsalixRange, WordChunk, bookmark, paragraph, field
 * and link models and back again. Model positions are Word character offsets within a story, so a
 * model is turned back into a live range from its offsets, its story and its one-based note index,
 * as getRange does. Text reads go through mapJalsalixRangeFromRange, which turns field codes and
 * hidden text on or off for the read and then leaves the range following the window's view
 * settings. InsertLink caches underline formatting in two static dictionaries keyed by citation
 * bookmark name, and DeleteLink uses them to restore it, so that cache is shared by every
 * instance. The table-of-authorities methods act on the same Word tables: update regenerates them,
 * reorder moves citation paragraphs into the model's order, and page linking maps cited page
 * numbers to bookmarks found through the window's page rectangles.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.TableOfAuthority;
using Jalsalix.DocumentShim.TextFormatting;
using Jalsalix.Utility;
using Bookmark = Microsoft.Office.Interop.Word.Bookmark;
using Clipboard = System.Windows.Forms.Clipboard;
using Font = Microsoft.Office.Interop.Word.Font;
using JalsalixUnderline = Jalsalix.DocumentShim.TextFormatting.JalsalixUnderline;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Jalsalix.DocumentShim.Word
{
    public partial class WordDomOperations : IDomOperations
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(WordDomOperations));
        /// <summary>
        /// Underline formatting runs cached by InsertLink when a link is added without
        /// keepUnderline, keyed by the citation bookmark name found inside the link. DeleteLink
        /// reads an entry to restore those underlines and then removes it. The dictionary is
        /// static, so it is shared by every instance and every document, and
        /// DeleteTextHyperLinksByRegEx empties it when called with keepUnderline.
        /// </summary>
        private static readonly Dictionary<string, List<FormattingStepWithRange>> prevUnderlineFormattingSteps = new Dictionary<string, List<FormattingStepWithRange>>();
        /// <summary>
        /// Underline styles paired by position with the runs cached under the same key in
        /// prevUnderlineFormattingSteps. The two dictionaries are written together in InsertLink,
        /// removed from together in DeleteLink and cleared together in DeleteTextHyperLinksByRegEx,
        /// so their entries stay matched.
        /// </summary>
        private static readonly Dictionary<string, List<JalsalixWordTextFormat>> prevUnderlineTextFormatSteps = new Dictionary<string, List<JalsalixWordTextFormat>>();
        /// <summary>
        /// Leading text of the field code of a table-of-contents page-number field;
        /// getRangeWithoutTocPageNumber compares it with the start of a PAGEREF field's code after
        /// trimming leading whitespace, with a case-sensitive comparison.
        /// </summary>
        public const string TocPageRefCodePrefix = "PAGEREF _Toc";
        private readonly Microsoft.Office.Interop.Word.Application application;
        private readonly Microsoft.Office.Interop.Word.Document document;
       
        private readonly Window window;

        /// <summary>
        /// COM error code that makes the private OpenDocument try the same open again with Word's
        /// open-and-repair option, but only when repair is requested.
        /// </summary>
        private const int WORD_DOCUMENT_CORRUPTED = -2146822496;

        /// <summary>
        /// Reads and writes an option of the Word application, not of this document, so a change
        /// applies to every document open in that Word instance.
        /// </summary>
        public bool PrintHiddenText
        {
            get { return application.Options.PrintHiddenText; }
            set { application.Options.PrintHiddenText = value; }
        }

        /// <summary>
        /// Gives null while the window is in reading layout, where the view's hidden-text flag is
        /// not read.
        /// </summary>
        public bool? ShowHiddenText
        {
            get
            {
                if (window.View.ReadingLayout)
                {
                    return null;
                }
                return window.View.ShowHiddenText;
            }
            // The window view and its active pane view are each written only when that view is not
            // in reading layout, and a null value is written as false.
            set
            {
                if (!window.View.ReadingLayout)
                    window.View.ShowHiddenText = value == null ? false : (bool)value;

                //this is for set the Pane view for when document open but task pane window is not open
                if (!window.ActivePane.View.ReadingLayout)
                    window.ActivePane.View.ShowHiddenText = value == null ? false : (bool)value;
            }
        }

        /// <summary>
        /// Follows the same rules as ShowHiddenText: null while the window is in reading layout,
        /// and a write stores false for null in whichever of the window view and the active pane
        /// view is not in reading layout.
        /// </summary>
        public bool? ShowAll
        {
            get
            {
                if (window.View.ReadingLayout)
                {
                    return null;
                }
                return window.View.ShowAll;
            }
            set
            {
                if (!window.View.ReadingLayout)
                    window.View.ShowAll = value == null ? false : (bool)value;

                //this is for set the Pane view for when document open but task pane window is not open
                if (!window.ActivePane.View.ReadingLayout)
                    window.ActivePane.View.ShowAll = value == null ? false : (bool)value;
            }
        }
        /// <summary>
        /// Turns revision tracking on or off for this document only.
        /// </summary>
        public bool TrackRevisions
        {
            get { return document.TrackRevisions; }
            set { document.TrackRevisions = value; }
        }

        /// <summary>
        /// Window view type used by InsertLinksToPageNumbersInTableOfAuthorities to switch views
        /// and put the original view back; null while the window is in reading layout.
        /// </summary>
        private WdViewType? viewType
        {
            get
            {
                if (window.View.ReadingLayout)
                {
                    return null;
                }
                return window.View.Type;
            }
            // Ignores null and does nothing in reading layout, so writing back a null captured
            // earlier leaves the current view as it is.
            set
            {
                if (!window.View.ReadingLayout && value != null)
                    window.View.Type = (WdViewType)value;
            }
        }

        /// <summary>
        /// Keeps the three Word objects as given, without checking them; every other member reaches
        /// Word through these references. The window supplies the view settings, the page layout
        /// used for page numbering and the selection used by Paste.
        /// </summary>
        public WordDomOperations(Microsoft.Office.Interop.Word.Application application, Microsoft.Office.Interop.Word.Document document, Microsoft.Office.Interop.Word.Window window)
        {
            this.application = application;
            
            this.document = document;
            this.window = window;

        }

        /// <summary>
        /// Deletes the single unit just before the given range when its text is exactly a paragraph
        /// mark, which joins the range's paragraph onto the one before it. Range.Previous() with no
        /// arguments returns the character before the range. For example, with text "ab\rcd" and
        /// the range over "cd", the "\r" is removed and "abcd" remains; any other character, or
        /// none, leaves the document unchanged.
        /// </summary>
        public void RemoveNewlineBeforeRange(JalsalixRange jalsalixRange)
        {
            Microsoft.Office.Interop.Word.Range currentRange = getRange(jalsalixRange);
            if (currentRange != null)
            {
                Microsoft.Office.Interop.Word.Range previousRangeOfCurrent = currentRange.Previous();
                if (previousRangeOfCurrent != null && !string.IsNullOrEmpty(previousRangeOfCurrent.Text) && previousRangeOfCurrent.Text.Equals("\r"))
                {
                    previousRangeOfCurrent.Delete();
                }
            }
        }

        /// <summary>
        /// Makes the document active, then pastes at this window's selection. Plain text asks Word
        /// to paste without the source formatting, and every other format uses a normal paste. The
        /// clipboard is emptied only after the paste, and only when clearClipboard is set.
        /// </summary>
        public void Paste(JalsalixPasteFormat pasteFormat, bool clearClipboard)
        {
            document.Activate();

            if (pasteFormat == JalsalixPasteFormat.PlainText)
            {
                window.Selection.PasteAndFormat(Microsoft.Office.Interop.Word.WdRecoveryType.wdFormatPlainText);
            }
            else
            {
                window.Selection.Paste();
            }

            if (clearClipboard)
            {
                Clipboard.Clear();
            }
        }

        public bool BookmarkExists(string bookmarkId)
        {
            return document.Bookmarks.Exists(bookmarkId);
        }

        /// <summary>
        /// Adds a Word bookmark over the span the model describes in the given story. The range is
        /// rebuilt from the model's offsets and its text read back; when that text differs from the
        /// model's Text, the model's text, formatting and font are first written into the range, so
        /// the bookmark then covers the model's text. Bookmarks.Add errors with the two listed COM
        /// codes are logged as warnings and swallowed; every other exception is logged with the
        /// same context and rethrown.
        /// </summary>
        public void AddBookmark(string bookmarkId, JalsalixRange jalsalixRange, Chunk.Location location = Chunk.Location.Body, int index = 1)
        {
            logger.LogInfo("Jalsalix.DocumentShim.Word.WordDomOperations.AddBookmark", "Start");

            // location and index come from the arguments, not from the model, so the caller's
            // choice of story decides where the offsets are applied.
            Microsoft.Office.Interop.Word.Range bookmarkRange = getRange(jalsalixRange.Start, jalsalixRange.End, location, index);
            JalsalixRange newRange = mapJalsalixRangeFromRange(bookmarkRange, location, index, jalsalixRange.ReferencePosition, false);

            // The comparison is ordinal and case-sensitive, and the text read back excludes field
            // codes and hidden text, since mapJalsalixRangeFromRange is called with fullText
            // false.
            if (!jalsalixRange.Text.Equals(newRange.Text))
            {
                // The rewrite rebuilds its range from the model's own Location and LocationIndex
                // rather than from the location and index arguments, then writes text, bold,
                // italic, underline, small caps and font into it.
                bookmarkRange = updateAndGetRange(jalsalixRange);
            }

            try
            {
                document.Bookmarks.Add(bookmarkId, bookmarkRange);
            }
            catch (Exception ex)
            {
                var strBuildErrData = new StringBuilder();
                // Builds tab-separated context (bookmark name, location, index) followed by the
                // formatted range model; both the warning and the error path log this same text.
                strBuildErrData.AppendFormat(CultureInfo.InvariantCulture, "Non JalsalixRange Parameters (TABBED DATA):\nBookmark ID\tChunk Location\tChunk Location Index\n{0}\t{1}\t{2}\n", bookmarkId, location, index);
                strBuildErrData.Append(JalsalixRange.Format(jalsalixRange));

                bool wasAHandledErrCode = false;
                // The type test is exact, so only a COMException itself is checked against the two
                // codes; any other exception type, including a derived one, takes the rethrow
                // path.
                if (ex.GetType() == typeof(System.Runtime.InteropServices.COMException))
                {
                    if (((System.Runtime.InteropServices.COMException)ex).ErrorCode == -2147467261 ||    // E_POINTER
                        ((System.Runtime.InteropServices.COMException)ex).ErrorCode == -2146823683)      // E_INVALIDARG
                    {
                        logger.LogWarn("Jalsalix.DocumentShim.Word.WordDomOperations.AddBookmark", strBuildErrData.ToString(), ex);
                        wasAHandledErrCode = true;
                    }
                }
                // eat the exception, since we have captured all the necessary information for technical support
                if (!wasAHandledErrCode)
                {
                    logger.LogError("Jalsalix.DocumentShim.Word.WordDomOperations.AddBookmark", strBuildErrData.ToString(), ex);
                    throw;
                }
            }

            logger.LogInfo("Jalsalix.DocumentShim.Word.WordDomOperations.AddBookmark", "Completed");
        }

        /// <summary>
        /// Turns a pair of tagged content controls into a bookmark over the text between them, then
        /// deletes both controls together with their contents. Tags are matched case-insensitively
        /// with the invariant culture, and only the first control found for each tag is used. If
        /// only one of the pair exists, it is deleted with its contents and no bookmark is made; if
        /// neither exists, nothing changes.
        /// </summary>
        public void ReplaceContentControlRangeWithBookmark(string startTag, string endTag, string bookmarkId)
        {
            // The query is lazy, so each FirstOrDefault below walks the document's content
            // controls again from the start.
            var controls = document.ContentControls.OfType<ContentControl>();
            var startContentControl = controls.FirstOrDefault(x => string.Equals(x.Tag, startTag, StringComparison.InvariantCultureIgnoreCase));
            var endContentControl = controls.FirstOrDefault(x => string.Equals(x.Tag, endTag, StringComparison.InvariantCultureIgnoreCase));

            if (startContentControl == null && endContentControl == null)
            {
                return;
            }

            if (startContentControl != null && endContentControl == null)
            {
                logger.LogWarn("Jalsalix.DocumentShim.Word.WordDomOperations.ReplaceContentControlRangeWithBookmark", $"startContentControl != null, endContentControl == null");
                startContentControl.Delete(true);
                return;
            }

            if (startContentControl == null && endContentControl != null)
            {
                logger.LogWarn("Jalsalix.DocumentShim.Word.WordDomOperations.ReplaceContentControlRangeWithBookmark", $"startContentControl == null, endContentControl != null");
                endContentControl.Delete(true);
                return;
            }

            // The bookmark spans from the end of the start control to the start of the end
            // control; for example, controls at 10-15 and 40-45 give a bookmark over 15-40. When
            // the start control ends after the end control begins, no bookmark is made, but both
            // controls are still deleted below.
            if (startContentControl.Range.End <= endContentControl.Range.Start)
            {
                // GetRange is called with its defaults and AddBookmark with its default location,
                // so this bookmark is always placed in the main text story.
                var bookmarkRange = GetRange(startContentControl.Range.End, endContentControl.Range.Start);
                AddBookmark(bookmarkId, bookmarkRange);
            }
            else
            {
                logger.LogWarn("Jalsalix.DocumentShim.Word.WordDomOperations.ReplaceContentControlRangeWithBookmark", $"startContentControl.End is after endContentControl.Start");
            }

            startContentControl.Delete(true);
            endContentControl.Delete(true);
        }

        /// <summary>
        /// Selects an empty range at the very start of the main text, replacing whatever was
        /// highlighted.
        /// </summary>
        public void ClearBookmarkSelection()
        {
            document.Range(0, 0).Select();
        }

        /// <summary>
        /// Selects the main-text span from offset to offset + length; for example, offset 20 and
        /// length 5 select positions 20 to 25. When no model comes back, the whole content is
        /// selected instead.
        /// </summary>
        public void HighlightDocumentUsingOffsetAndLength(int offset, int length)
        {
            JalsalixRange jalsalixRange = GetRange(offset, offset + length);

            (jalsalixRange == null ? document.Content : getRange(jalsalixRange)).Select();
        }

        /// <summary>
        /// Deletes every bookmark whose name starts with the prefix, using a case-sensitive,
        /// culture-sensitive comparison. Matching bookmarks are gathered into a list first so the
        /// deletions do not change the collection while it is being enumerated, and they are then
        /// deleted from last to first. A bookmark that fails to delete is logged with its start and
        /// end, and the loop carries on with the rest.
        /// </summary>
        public void DeleteBookmarksByPrefix(string bookmarkPrefix)
        {

            logger.LogInfo("WordDomOperations.DeleteBookmarksByPrefix_Start", "");
            var allBookmarks = document.Bookmarks;
            var bookmarksToDelete = new List<Bookmark>();
            foreach (Bookmark bookmark in allBookmarks)
            {
                if (bookmark.Name.StartsWith(bookmarkPrefix))
                {
                    bookmarksToDelete.Add(bookmark);
                }
            }
            for (int index = bookmarksToDelete.Count - 1; index >= 0; index--)
            {
                try
                {
                    bookmarksToDelete[index].Delete();
                }
                catch (Exception ex)
                {
                    string strErrData = string.Empty;
                    if (bookmarksToDelete[index] != null)
                        strErrData = "bookmark Range:" + bookmarksToDelete[index].Range.Start.ToString() + ", " + bookmarksToDelete[index].Range.End.ToString();
                    logger.LogError("WordDomOperations.DeleteBookmarksByPrefix", string.Format(CultureInfo.InvariantCulture, "Failed delete bookmark: {0}", strErrData), bookmarksToDelete[index], ex);
                }
            }
            logger.LogInfo("WordDomOperations.DeleteBookmarksByPrefix_End", "");
        }

        int IDomOperations.GetPageCount
        {
            get
            {
                logger.LogInfo("WordDomOperations.GetPageCount", "");
                // The second argument tells Word to count footnote and endnote text as well when
                // computing the number of pages.
                var pageCount = document.ComputeStatistics(WdStatistic.wdStatisticPages, true);

                logger.LogInfo("WordDomOperations.GetPageCount", $"pageCount: {pageCount}");

                return pageCount;
            }
        }

        /// <summary>
        /// Builds a model for each bookmark Word reports for the given range, in the collection's
        /// order; CreateJalsalixBookmark resolves each one's note, page, text and font.
        /// </summary>
        public IEnumerable<JalsalixBookmark> GetBookmarksInRange(JalsalixRange range)
        {
            List<JalsalixBookmark> bookmarks = new List<JalsalixBookmark>();
            var bookmarksInRange = getRange(range).Bookmarks;
            foreach (Bookmark bookmark in bookmarksInRange)
            {
                JalsalixBookmark jalsalixBookmark = CreateJalsalixBookmark(bookmark);
                bookmarks.Add(jalsalixBookmark);
            }
            return bookmarks;
        }


        /// <summary>
        /// Reads a bookmark's font name and size. When the range is mixed, shown as an empty name
        /// or a size at or above wdUndefined, it takes the font of the first character that holds
        /// no field and is not hidden. If no character qualifies, the mixed values read first are
        /// kept.
        /// </summary>
        private void GetFontNameAndSize(Bookmark bookmark, out string fontName, out float fontSize)
        {
            fontName = bookmark.Range.Font.Name;
            fontSize = bookmark.Range.Font.Size;

            if (fontName == "" || fontSize >= (int)WdConstants.wdUndefined)
            {
                bool fontFound = false;

                var rangeChars = bookmark.Range.Characters;

                System.Collections.IEnumerator rangeCharactersEnumerator = rangeChars.GetEnumerator();

                while (!fontFound && rangeCharactersEnumerator.MoveNext())
                {
                    Microsoft.Office.Interop.Word.Range currentRange = (Microsoft.Office.Interop.Word.Range)rangeCharactersEnumerator.Current;


                    if (currentRange.Fields.Count == 0 && currentRange.Font.Hidden == 0)
                    {
                        fontName = currentRange.Font.Name;
                        fontSize = currentRange.Font.Size;
                        fontFound = true;
                    }
                }

            }

        }

        /// <summary>
        /// Maps a Word bookmark to a model. For footnote and endnote stories it finds the owning
        /// note by joining each note's paragraph texts and taking the first note whose text
        /// contains the bookmark's text, so two notes with the same text resolve to the earlier
        /// one. That note supplies LocationIndex and the start of its reference mark; when nothing
        /// matches, the index stays 1. Every other story is reported as the body.
        /// </summary>
        private JalsalixBookmark CreateJalsalixBookmark(Bookmark bookmark)
        {
            Chunk.Location location = Chunk.Location.Body;
            int locationIndex = 1;
            int referencePosition = -1;

            switch (bookmark.StoryType)
            {
                case WdStoryType.wdFootnotesStory:
                    location = Chunk.Location.Footnote;
                    foreach (Footnote footnote in document.Footnotes)
                    {
                        // Each note's text is assembled from its paragraphs so the containment
                        // test sees the whole note, paragraph marks included.
                        if (footnote.Range.Paragraphs != null)
                        {
                            StringBuilder fnText = new StringBuilder();

                            foreach (Paragraph fnotePara in footnote.Range.Paragraphs)
                            {
                                fnText.Append(fnotePara.Range.Text);
                            }

                            string fnTextString = fnText.ToString();

                            // A bookmark whose text is null never matches, so it keeps index 1 and
                            // no reference position.
                            if (bookmark.Range.Text != null && fnTextString.Contains(bookmark.Range.Text))
                            {
                                locationIndex = footnote.Index;
                                referencePosition = footnote.Reference.Start;
                                break;
                            }

                        }

                    }
                    break;
                case WdStoryType.wdEndnotesStory:
                    location = Chunk.Location.Endnote;
                    foreach (Endnote endNote in document.Endnotes)
                    {
                        if (endNote.Range.Paragraphs != null)
                        {
                            StringBuilder enText = new StringBuilder();

                            foreach (Paragraph enPara in endNote.Range.Paragraphs)
                            {
                                enText.Append(enPara.Range.Text);
                            }

                            string enTextString = enText.ToString();

                            if (bookmark.Range.Text != null && enTextString.Contains(bookmark.Range.Text))
                            {
                                locationIndex = endNote.Index;
                                referencePosition = endNote.Reference.Start;
                                break;
                            }
                        }
                    }
                    break;

            }

            // A mixed range reports an empty font name or a size at or above wdUndefined; in that
            // case the first character's font is used instead, so a bookmark over 11 pt and then
            // 12 pt text reports 11 pt.
            var fontName = bookmark.Range.Font.Name == "" ? bookmark.Range.Characters.First.Font.Name : bookmark.Range.Font.Name;
            float fontSize = bookmark.Range.Font.Size >= (int)WdConstants.wdUndefined ? bookmark.Range.Characters.First.Font.Size : bookmark.Range.Font.Size;

            // The page is Word's page number for the end of the bookmark's range.
            var bm = mapJalsalixBookmark(bookmark, location, locationIndex, bookmark.Range.get_Information(WdInformation.wdActiveEndPageNumber), fontName, fontSize);
            // -1 means no owning note was found, so ReferencePosition on the new model is left as
            // mapJalsalixBookmark built it.
            if (referencePosition != -1)
            {
                bm.Range.ReferencePosition = referencePosition;
            }
            return bm;
        }

        /// <summary>
        /// Same mapping as GetBookmarksInRange, but over every bookmark in the document whose name
        /// starts with the prefix, compared case-sensitively.
        /// </summary>
        public IEnumerable<JalsalixBookmark> GetBookmarksByPrefix(string bookmarkPrefix, bool legacy = false)
        {
            List<JalsalixBookmark> bookmarks = new List<JalsalixBookmark>();
            var allBookmarks = document.Bookmarks;
            foreach (Bookmark bookmark in allBookmarks)
            {
                if (bookmark.Name.StartsWith(bookmarkPrefix))
                {
                    JalsalixBookmark jalsalixBookmark = CreateJalsalixBookmark(bookmark);
                    bookmarks.Add(jalsalixBookmark);
                }
            }
            return bookmarks;
        }

        /// <summary>
        /// Forwards to the JalsalixRange overload with the range, offset, length, table adjustment
        /// and bookmark id; formatting is not included in the result.
        /// </summary>
        public JalsalixRange newGetSubrangeByOffsetAndLength(JalsalixRange jalsalixRange, int offset, int length, bool adjustmentForTablesNeeded = false, int newOffset = 0, int jumpStart = 0, string expectedResult = "", int windowSize = 0, bool includeFormatting = false, string bookmarkId = "")
        {
            return GetSubrangeByOffsetAndLength(jalsalixRange, offset, length, adjustmentForTablesNeeded, false, bookmarkId);
        }

        /// <summary>
        /// Narrows a chunk to the characters from offset to offset + length of its text and returns
        /// them as a new chunk in the same story and note. Offsets count characters of the chunk's
        /// text, while the new bounds come from Range.Characters, whose indexes start at 1. The
        /// cancellation token is checked while leading characters are scanned and again inside
        /// mapChunkFromRange.
        /// </summary>
        public WordChunk GetSubrangeByOffsetAndLength(WordChunk chunk, int offset, int length, bool adjustmentForTablesNeeded = false, int newOffset = 0, int jumpStart = 0, string expectedResult = "", int windowSize = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            var chunkRange = chunk.Range;

            // Each '\a' inside the requested span shortens length by one, and each '\a' before
            // offset moves offset back by one; both counts use the original offset. For example,
            // text "ab\a\acd" with offset 4 and length 2 gives offset 2 and length 2, and text
            // "a\ab\ac" with offset 0 and length 5 gives length 3.
            if (adjustmentForTablesNeeded)
            {
                var lengthGroup = chunkRange.Text.Substring(offset, length);
                if (lengthGroup.IndexOf('\a') != -1)
                {
                    length -= lengthGroup.Split('\a').Length - 1;
                }

                var offsetGroup = chunk.Range.Text.Substring(0, offset);
                if (offsetGroup.IndexOf('\a') != -1)
                {
                    offset -= offsetGroup.Split('\a').Length - 1;
                }
            }


            // When the chunk holds content controls, leading characters whose text is empty are
            // counted, and that count shifts both bounds forward. The scan stops at the first
            // character that has text.
            int endTagCharOffset = 0;
            if (chunkRange.ContentControls.Count > 0)
            {
                foreach (Microsoft.Office.Interop.Word.Range rng in chunkRange.Characters)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var rangeText = rng.Text;

                    if (!string.IsNullOrEmpty(rangeText))
                    {
                        break;
                    }
                    endTagCharOffset++;
                }
            }

            // Characters is one-based, so offset 0 reads Characters[1]. For a chunk starting at
            // 100 with offset 3, length 2 and no empty leading characters, start is
            // Characters[4].Start and end is Characters[5].End, which are 103 and 105 when each
            // character is one position wide. A bound that would fall past the chunk's end is set
            // to the chunk's End.
            var start = chunkRange.End >= chunkRange.Start + offset + endTagCharOffset + 1 ? chunkRange.Characters[offset + endTagCharOffset + 1].Start : chunkRange.End;
            var end = chunkRange.End >= chunkRange.Start + offset + length + endTagCharOffset ? chunkRange.Characters[offset + length + endTagCharOffset].End : chunkRange.End;
            Microsoft.Office.Interop.Word.Range wordChunkRange = null;
            // Only the body, footnotes and endnotes are handled here; a note range starts as the
            // whole note for the chunk's one-based index and is then narrowed by setting End and
            // then Start.
            switch (chunk.Location)
            {
                case Chunk.Location.Body:
                    wordChunkRange = document.Range(start, end);
                    break;
                case Chunk.Location.Footnote:
                    wordChunkRange = document.Footnotes[chunk.LocationIndex].Range;
                    wordChunkRange.End = end;
                    wordChunkRange.Start = start;
                    break;
                case Chunk.Location.Endnote:
                    wordChunkRange = document.Endnotes[chunk.LocationIndex].Range;
                    wordChunkRange.End = end;
                    wordChunkRange.Start = start;
                    break;
            }

            return mapChunkFromRange(wordChunkRange, chunk.Location, cancellationToken, chunk.LocationIndex, chunk.ReferencePosition);
        }

        /// <summary>
        /// Same narrowing as the WordChunk overload, for a JalsalixRange. The source range is
        /// rebuilt from Start and End in its story, and the subrange is mapped back with the
        /// original Location, LocationIndex and ReferencePosition and with field codes and hidden
        /// text excluded from its text. With includeFormatting, italic, underline, bold and
        /// small-caps runs are found in the subrange and turned into HTML in FormattedText.
        /// </summary>
        public JalsalixRange GetSubrangeByOffsetAndLength(JalsalixRange jalsalixRange, int offset, int length, bool adjustmentForTablesNeeded = false, bool includeFormatting = false, string bookmarkId = "")
        {
            object start = jalsalixRange.Start;
            object end = jalsalixRange.End;
            Microsoft.Office.Interop.Word.Range wordRange = null;

            switch (jalsalixRange.Location)
            {
                case Chunk.Location.Body:
                    wordRange = document.Range(ref start, ref end);
                    break;
                case Chunk.Location.Footnote:
                    wordRange = document.Footnotes[jalsalixRange.LocationIndex].Range;
                    wordRange.End = jalsalixRange.End;
                    wordRange.Start = jalsalixRange.Start;
                    break;
                case Chunk.Location.Endnote:
                    wordRange = document.Endnotes[jalsalixRange.LocationIndex].Range;
                    wordRange.End = jalsalixRange.End;
                    wordRange.Start = jalsalixRange.Start;
                    break;
            }



            // Field codes and hidden text are switched off on the rebuilt range before its
            // Characters are indexed below.
            setTextRetrievalMode(wordRange, false);

            // The '\a' counts use the model's Text, not the rebuilt range's text; the WordChunk
            // overload shows a worked example of the adjustment.
            if (adjustmentForTablesNeeded)
            {
                var lengthGroup = jalsalixRange.Text.Substring(offset, length);
                if (lengthGroup.IndexOf('\a') != -1)
                {
                    length -= lengthGroup.Split('\a').Length - 1;
                }

                var offsetGroup = jalsalixRange.Text.Substring(0, offset);
                if (offsetGroup.IndexOf('\a') != -1)
                {
                    offset -= offsetGroup.Split('\a').Length - 1;
                }
            }


            int endTagCharOffset = 0;
            if (wordRange.ContentControls.Count > 0)
            {
                foreach (Microsoft.Office.Interop.Word.Range rng in wordRange.Characters)
                {
                    var rangeText = rng.Text;

                    if (!string.IsNullOrEmpty(rangeText))
                    {
                        break;
                    }
                    endTagCharOffset++;
                }
            }

            // Same bound rule as the chunk overload: the start is the one-based character after
            // offset and any empty leading characters, or the range end when that would overrun.
            start = wordRange.End >= wordRange.Start + offset + endTagCharOffset + 1 ? wordRange.Characters[offset + endTagCharOffset + 1].Start : wordRange.End;


            // A request of length 0 at offset 0 with no empty leading characters would index
            // Characters[0]; it is raised to 1 because Word collections start at 1, so the end
            // becomes the first character's end.
            var lengthEndOffset = offset + length + endTagCharOffset;
            if (lengthEndOffset == 0)
                lengthEndOffset = 1;

            end = wordRange.End >= wordRange.Start + offset + length + endTagCharOffset ? wordRange.Characters[lengthEndOffset].End : wordRange.End;
            // Body ranges are moved with SetRange, while note ranges get End and then Start, as in
            // getRange.
            switch (jalsalixRange.Location)
            {
                case Chunk.Location.Body:
                    wordRange.SetRange((int)start, (int)end);
                    break;
                case Chunk.Location.Footnote:
                case Chunk.Location.Endnote:
                    wordRange.End = (int)end;
                    wordRange.Start = (int)start;
                    break;
            }

            JalsalixRange jalsalixSubrange = mapJalsalixRangeFromRange(wordRange, jalsalixRange.Location, jalsalixRange.LocationIndex, jalsalixRange.ReferencePosition, false);
            if (includeFormatting)
            {
                // The formatting search runs on wordRange after mapJalsalixRangeFromRange has set
                // its text retrieval to follow the window view; step positions are relative to
                // this subrange.
                jalsalixSubrange.FormattingSteps = GetFormattingSteps(wordRange);
                TextFormatter tf = new TextFormatter();
                jalsalixSubrange.FormattedText = tf.ConvertToHtml(jalsalixSubrange.FormattingSteps.ToList(), jalsalixSubrange);
            }

            logger.LogDebug("Jalsalix.DocumentShim.Word.WordDomOperations.GetSubrangeByOffsetAndLength", JalsalixRange.Format(jalsalixSubrange));

            return jalsalixSubrange;
        }

        
        /// <summary>
        /// Collects formatting runs in a fixed order: italic, single underline, bold, then small
        /// caps when includeSmallCaps is set. Each group comes from FindRangeFormattingSteps with
        /// the matching HTML token, so the result is grouped by kind rather than sorted by
        /// position. Only wdUnderlineSingle is searched, so text with another underline style
        /// yields no underline step.
        /// </summary>
        private IEnumerable<FormattingStepWithRange> GetFormattingSteps(Microsoft.Office.Interop.Word.Range range, bool includeSmallCaps = true)
        {
            //get formatting steps
            var textFormatter = new TextFormatter();
            List<FormattingStepWithRange> formattingSteps = new List<FormattingStepWithRange>();

            //Italics
            var wordFindFont = new WordFindFont() { Italic = 1 };
            formattingSteps.AddRange(FindRangeFormattingSteps(range, wordFindFont, textFormatter.Tokens[typeof(ItalicHtmlFormattingToken)]));

            //Underline
            wordFindFont = new WordFindFont() { Underline = WdUnderline.wdUnderlineSingle };
            formattingSteps.AddRange(FindRangeFormattingSteps(range, wordFindFont, textFormatter.Tokens[typeof(UnderlineHtmlFormattingToken)]));

            //Bold
            wordFindFont = new WordFindFont() { Bold = 1 };
            formattingSteps.AddRange(FindRangeFormattingSteps(range, wordFindFont, textFormatter.Tokens[typeof(BoldHtmlFormattingToken)]));

            //Small Caps
            if (includeSmallCaps)
            {
                wordFindFont = new WordFindFont() { SmallCaps = 1 };
                formattingSteps.AddRange(FindRangeFormattingSteps(range, wordFindFont, textFormatter.Tokens[typeof(SmallCapsHtmlFormattingToken)]));
            }

            return formattingSteps;

        }

        /// <summary>
        /// Finds runs inside range that carry the requested font attributes, using Word's formatted
        /// Find. Each run becomes a step whose positions count from rangeStart and are clamped at
        /// 0, and whose WordRange is a copy of the run. A run that crosses range.End is cut back to
        /// range.End and ends the search. Screen updating is switched off only for the duration of
        /// each Find call.
        /// </summary>
        private IEnumerable<FormattingStepWithRange> FindRangeFormattingSteps(Microsoft.Office.Interop.Word.Range range, WordFindFont searchForFont, FormattingToken formatToken)
        {
            List<FormattingStepWithRange> rangeFormatting = new List<FormattingStepWithRange>();
            // Positions are measured from just after the last field code in the range. For
            // example, with range.Start 200 and a field code ending at 210, rangeStart is 211, so
            // a run at 215-220 becomes step 4-9 and a run at 205-212 becomes 0-1.
            int rangeStart = range.Start;
            foreach (Field theField in range.Fields)
            {
                if (theField.Code.End + 1 > rangeStart)
                { rangeStart = theField.Code.End + 1; }
            }

            Microsoft.Office.Interop.Word.Range formattedRange = null;


            // The Find runs on a copy collapsed to the range start, so the caller's range is not
            // moved. Only the attributes set in searchForFont are given to Find, and Underline is
            // left out when it is wdUnderlineNone.
            Microsoft.Office.Interop.Word.Range startFound = range.Duplicate;
            if (searchForFont.Italic != null)
                startFound.Find.Font.Italic = (int)searchForFont.Italic;
            if (searchForFont.Bold != null)
                startFound.Find.Font.Bold = (int)searchForFont.Bold;
            if (searchForFont.SmallCaps != null)
                startFound.Find.Font.SmallCaps = (int)searchForFont.SmallCaps;
            if (searchForFont.Underline != WdUnderline.wdUnderlineNone)
                startFound.Find.Font.Underline = searchForFont.Underline;
            object missing = Missing.Value;
            startFound.Collapse(WdCollapseDirection.wdCollapseStart);
            startFound.Find.Forward = true;
            startFound.Find.Format = true;
            startFound.Find.Wrap = WdFindWrap.wdFindStop;
            application.ScreenUpdating = false;
            startFound.Find.Execute(ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
            application.ScreenUpdating = true;
            // The loop ends when Find finds nothing, when a run starts before the range or at or
            // after its end, or when Find returns the same run as the previous pass.
            while (startFound.Find.Found)
            {

                if (formattedRange != null)
                {
                    if (formattedRange.Start == startFound.Start && formattedRange.End == startFound.End)
                    {
                        //If you search for the same formatting appearing in a set of tags that are indepndently formatted(ex. Bold, Bold, Italic, Bold),
                        //then you get into a loop, because the find command returns the same range without moving further in the text.
                        break;
                    }
                }

                // A run starting outside the range stops the search; formatting that begins before
                // range.Start is looked at separately after the loop.
                if (startFound.Start >= range.Start && startFound.Start < range.End)
                {
                    int endPosition = startFound.End;
                    bool endFound = false;
                    // A run that extends past range.End is trimmed with MoveEnd by the negative
                    // difference and recorded, and endFound skips the next Find, so the following
                    // pass sees the same range as formattedRange and stops.
                    if (startFound.End > range.End)
                    {
                        endPosition = range.End;
                        startFound.MoveEnd(WdUnits.wdCharacter, range.End - startFound.End);
                        endFound = true;
                    }
                    int stepStart = startFound.Start - rangeStart;
                    int stepEnd = endPosition - rangeStart;
                    // stepStart and stepEnd can be negative when a run begins inside a field code
                    // area before rangeStart; both are clamped to 0.
                    rangeFormatting.Add(new FormattingStepWithRange() { FormattingToken = formatToken, PositionStart = (stepStart > 0 ? stepStart : 0), PositionEnd = (stepEnd > 0 ? stepEnd : 0), WordRange = startFound.Duplicate });

                    formattedRange = startFound.Duplicate;

                    //Moves startFound range to end of next formatted block, so take no less than one step
                    if (!endFound)
                    {
                        application.ScreenUpdating = false;
                        startFound.Find.Execute(ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                        application.ScreenUpdating = true;
                    }
                }
                else
                {
                    break;
                }


            }


            // Checks the single character just before the range. If it has the format, a backward
            // Find from the range end looks for a run that covers range.Start; when one is found
            // and the range's first character also has the format, a step is added from
            // range.Start to the run's end, clamped to range.End. Its PositionStart is range.Start
            // - rangeStart, which is 0 when the range holds no fields.
            Microsoft.Office.Interop.Word.Range beforeMarksStart = range.Duplicate;
            beforeMarksStart.Start = range.Start - 1;
            beforeMarksStart.End = range.Start;
            if (RangeHasFormat(beforeMarksStart, searchForFont))
            {
                Microsoft.Office.Interop.Word.Range beforeMarksEnd = range.Duplicate;
                beforeMarksEnd.Collapse(WdCollapseDirection.wdCollapseEnd);
                beforeMarksEnd.Find.Forward = false;
                application.ScreenUpdating = false;
                beforeMarksEnd.Find.Execute(ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                application.ScreenUpdating = true;
                if (beforeMarksEnd.Find.Found && beforeMarksEnd.Start <= range.Start && beforeMarksEnd.End > range.Start)
                {
                    Microsoft.Office.Interop.Word.Range firstLetter = range.Duplicate;
                    firstLetter.Start = range.Characters[1].Start;
                    firstLetter.End = range.Characters[1].End;
                    if (RangeHasFormat(firstLetter, searchForFont))
                    {
                        int endPosition = beforeMarksEnd.End;
                        if (beforeMarksEnd.End > range.End)
                        {
                            endPosition = range.End;
                            beforeMarksEnd.MoveEnd(WdUnits.wdCharacter, range.End - beforeMarksEnd.End);
                        }
                        rangeFormatting.Add(new FormattingStepWithRange() { FormattingToken = formatToken, PositionStart = (range.Start - rangeStart), PositionEnd = (endPosition - rangeStart), WordRange = beforeMarksEnd.Duplicate });
                    }
                }
            }

            return rangeFormatting;

        }

        /// <summary>
        /// See if a range has italic, bold, smallcaps, and/or underline
        /// </summary>
        /// <param name="range"></param>
        /// <param name="searchForFont"></param>
        /// <returns></returns>
        private bool RangeHasFormat(Microsoft.Office.Interop.Word.Range range, WordFindFont searchForFont)
        {
            // Each attribute set in searchForFont must agree: a wanted nonzero value needs a
            // nonzero range value, and a wanted 0 needs 0. A mixed range reports wdUndefined,
            // which is nonzero, so it counts as having the format. Underline, unless it is
            // wdUnderlineNone, must be exactly the same style.
            bool hasFormat = true;
            if (searchForFont.Italic != null)
            {
                if ((range.Italic == 0 && (int)searchForFont.Italic != 0) || ((int)searchForFont.Italic == 0 && range.Italic != 0))
                {
                    hasFormat = false;
                }
            }

            if (searchForFont.Bold != null)
            {
                if ((range.Bold == 0 && (int)searchForFont.Bold != 0) || ((int)searchForFont.Bold == 0 && range.Bold != 0))
                {
                    hasFormat = false;
                }
            }

            if (searchForFont.SmallCaps != null)
            {
                if ((range.Font.SmallCaps == 0 && (int)searchForFont.SmallCaps != 0) || ((int)searchForFont.SmallCaps == 0 && range.Font.SmallCaps != 0))
                {
                    hasFormat = false;
                }
            }

            if (searchForFont.Underline != WdUnderline.wdUnderlineNone && searchForFont.Underline != range.Underline)
            {
                hasFormat = false;
            }

            return hasFormat;

        }

        /// <summary>
        /// Builds the Word range for start to end in the given story and maps it with field codes
        /// and hidden text excluded from Text; the model keeps the same location and index.
        /// </summary>
        public JalsalixRange GetRange(int start, int end, Chunk.Location location = Chunk.Location.Body, int index = 1)
        {

            Microsoft.Office.Interop.Word.Range returnedRange = getRange(start, end, location, index);

            return mapJalsalixRangeFromRange(returnedRange, location, index);
        }

        /// <summary>
        /// Narrows the chunk by offset and length, then rebuilds a range over the same start and
        /// end in the given location and index, which may differ from the chunk's own.
        /// </summary>
        public Microsoft.Office.Interop.Word.Range GetWordRange(WordChunk wordChunk, int offset, int length, Chunk.Location location, int index)
        {
            WordChunk chunkRange = GetSubrangeByOffsetAndLength(wordChunk, offset, length);
            return getRange(chunkRange.Range.Start, chunkRange.Range.End, location, index);
        }

        /// <summary>
        /// Rebuilds a live Word range from a model's offsets, story and note index.
        /// </summary>
        private Microsoft.Office.Interop.Word.Range getRange(JalsalixRange jalsalixRange)
        {
            return getRange(jalsalixRange.Start, jalsalixRange.End, jalsalixRange.Location, jalsalixRange.LocationIndex);
        }

        /// <summary>
        /// Offsets are positions within the chosen story. A footnote or endnote range starts as the
        /// whole note with the given one-based index, then End and Start are set; index is used for
        /// notes and tables of contents and ignored for the body. For a table of contents, SetRange
        /// is applied to the table's range and the value returned is the table's Range as read
        /// afterwards. A location not listed returns null.
        /// </summary>
        private Microsoft.Office.Interop.Word.Range getRange(int start, int end, Chunk.Location location, int index)
        {
            Microsoft.Office.Interop.Word.Range returnedRange = null;
            switch (location)
            {
                case Chunk.Location.Body:
                    returnedRange = document.Range(start, end);
                    break;
                case Chunk.Location.Footnote:
                    returnedRange = document.Footnotes[index].Range;
                    returnedRange.End = end;
                    returnedRange.Start = start;
                    break;
                case Chunk.Location.Endnote:
                    returnedRange = document.Endnotes[index].Range;
                    returnedRange.End = end;
                    returnedRange.Start = start;
                    break;
                case Chunk.Location.TOC:
                    var tableOfContents = document.TablesOfContents[index];
                    returnedRange = tableOfContents.Range;
                    returnedRange.SetRange(start, end);
                    returnedRange = tableOfContents.Range;
                    break;
            }

            return returnedRange;
        }

        /// <summary>
        /// Unlike mapJalsalixRangeFromRange, this leaves the range's text retrieval mode as it was.
        /// </summary>
        internal WordChunk mapChunkFromRange(Microsoft.Office.Interop.Word.Range range, Chunk.Location location, CancellationToken cancellationToken, int index = 1, int referencePosition = 0)
        {
            logger.LogInfo("WordDomOperations.mapChunkFromRange_Start", "");
            // In a footnote, an ADVANCE field whose code begins before the range pulls the range
            // start back to one position before the field code, clamped at 0. For example, a range
            // starting at 50 with an ADVANCE code starting at 48 is moved to start at 47. The
            // passed range object itself is changed.
            if (location == Chunk.Location.Footnote && range.Fields != null && range.Fields.Count > 0)
            {
                foreach (Microsoft.Office.Interop.Word.Field field in range.Fields)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (field.Type == WdFieldType.wdFieldAdvance)
                    {
                        var fieldStart = (field.Code.Start - 1) > 0 ? field.Code.Start - 1 : 0;
                        if (fieldStart < range.Start)
                        {
                            range.Start = fieldStart;
                        }
                    }
                }
            }
            // The text is read with whatever retrieval settings the range already has, and a null
            // text becomes an empty string.
            var text = range.Text;

            var outChunk = new WordChunk
            {
                Text = text ?? string.Empty,
                Location = location,
                LocationIndex = index,
                ReferencePosition = referencePosition,
                Range = range
            };
            logger.LogInfo("WordDomOperations.mapChunkFromRange_End", "");
            return outChunk;
        }

        /// <summary>
        /// Converts a Word range into a JalsalixRange snapshot: offsets, text, bold, italic,
        /// underline, small caps, font name, colour and size, story and note index. Text is read
        /// with field codes and hidden text both included when fullText is set and both excluded
        /// otherwise; afterwards the range follows the window's current field-code and hidden-text
        /// view. Content controls, the parent content control and bookmark names are added only
        /// when their flags ask for them.
        /// </summary>
        internal JalsalixRange mapJalsalixRangeFromRange(Microsoft.Office.Interop.Word.Range range, Chunk.Location location, int index = 1, int referencePosition = 0, bool fullText = false, bool includeContentControls = false, bool includeBookmarksIds = false, bool? isEndOfRowMark = default, bool includeParentContentControl = false)
        {
            logger.LogInfo("WordDomOperations.mapJalsalixRangeFromRange_Start", "");
            // Same ADVANCE field adjustment as mapChunkFromRange; the caller's range is moved, so
            // its Start may be earlier after this call.
            if (location == Chunk.Location.Footnote && range.Fields != null && range.Fields.Count > 0)
            {
                foreach (Microsoft.Office.Interop.Word.Field field in range.Fields)
                {
                    if (field.Type == WdFieldType.wdFieldAdvance)
                    {
                        var fieldStart = (field.Code.Start - 1) > 0 ? field.Code.Start - 1 : 0;
                        if (fieldStart < range.Start)
                        {
                            range.Start = fieldStart;
                        }
                    }
                }
            }

            setTextRetrievalMode(range, fullText);
            var text = range.Text;
            var font = range.Font;

            var contentControls = new List<JalsalixRange>();
            JalsalixContentControl parentContentControl = null;

            if (includeContentControls && range.ContentControls.Count > 0)
            {
                // Only plain-text content controls are listed, and each is reduced to its start
                // and end offsets.
                foreach (Microsoft.Office.Interop.Word.Range rng in range.ContentControls.Cast<ContentControl>().Where(c => c.Type == WdContentControlType.wdContentControlText).Select(pc => pc.Range).ToList())
                {
                    contentControls.Add(new JalsalixRange { Start = rng.Start, End = rng.End });
                }
            }
            if (includeParentContentControl && range.ParentContentControl != null)
            {
                parentContentControl = mapJalsalixContentControl(range.ParentContentControl);
            }

            // A mixed attribute reports wdUndefined, which is not 0, so Bold, Italic and SmallCaps
            // read true for a range that is only partly formatted. FontColor holds the numeric
            // Word colour as text.
            var outRange = new JalsalixRange
            {
                Start = range.Start,
                End = range.End,
                Text = text ?? string.Empty,
                Bold = range.Bold != 0,
                Italic = range.Italic != 0,
                Underline = JalsalixModelExtensions.ToJalsalixUnderline(range.Underline),
                SmallCaps = range.Font.SmallCaps != 0,
                FontName = font.Name,
                FontColor = font.Color.ToString(),
                FontSize = font.Size,
                Location = location,
                LocationIndex = index,
                ReferencePosition = referencePosition,
                PlainTextContentControls = contentControls,
                ParentContentControl = parentContentControl,
                IsEndOfRowMark = isEndOfRowMark
            };

            // Hidden bookmarks are shown while the names are read so they are listed too, and the
            // document's ShowHidden setting is put back afterwards. A bookmark whose name cannot
            // be read is logged and skipped.
            if (includeBookmarksIds && range.Bookmarks != null)
            {
                bool showHiddenBookmarks = document.Bookmarks.ShowHidden;
                document.Bookmarks.ShowHidden = true;
                outRange.BookmarkIds = new List<string>();
                foreach (Bookmark bookmark in range.Bookmarks)
                {
                    try
                    {
                        outRange.BookmarkIds.Add(bookmark.Name);
                    }
                    catch (Exception e)
                    {
                        logger.LogError("Exception while getting BookmarkIds from Bookmarks", e);
                    }
                }
                document.Bookmarks.ShowHidden = showHiddenBookmarks;
            }
            // Leaves the range following the window's view settings, not whatever setting it had
            // before this call.
            setTextRetrievalMode(range, getTextRetrievalMode());
            logger.LogInfo("WordDomOperations.mapJalsalixRangeFromRange_End", "");
            return outRange;
        }

        /// <summary>
        /// Builds the bookmark model from the bookmark's own start and end; only Text comes from a
        /// separately mapped range, so it is read with field codes and hidden text excluded.
        /// FontName and FontSize arrive already resolved for mixed ranges.
        /// </summary>
        private JalsalixBookmark mapJalsalixBookmark(Microsoft.Office.Interop.Word.Bookmark wordBm, Chunk.Location location, int locationIndex, int pageNum, string fontName, float fontSize)
        {
            JalsalixRange range = GetRange(wordBm.Range.Start, wordBm.Range.End, location, locationIndex);

            return new JalsalixBookmark
            {
                Id = wordBm.Name,
                Range = new JalsalixRange
                {
                    End = wordBm.Range.End,
                    Location = location,
                    LocationIndex = locationIndex,
                    Page = pageNum,
                    Start = wordBm.Range.Start,
                    Text = range.Text ?? string.Empty,
                    FontName = fontName,
                    FontSize = fontSize,
                    FontColor = wordBm.Range.Font.Color.ToString()
                }
            };
        }

        /// <summary>
        /// Maps a content control with its tag, type, level and a range model whose story and note
        /// index are worked out from the control's own range.
        /// </summary>
        private JalsalixContentControl mapJalsalixContentControl(ContentControl contentControl)
        {
            Microsoft.Office.Interop.Word.Range range = contentControl.Range;

            Chunk.Location location = getLocationFor(range);

            JalsalixContentControl jalsalixContentControl = new JalsalixContentControl
            {
                Tag = contentControl.Tag,
                Type = JalsalixModelExtensions.ToJalsalixEnum(contentControl.Type),
                Level = JalsalixModelExtensions.ToJalsalixEnum(contentControl.Level)
            };

            jalsalixContentControl.Range = mapJalsalixRangeFromRange(range, location, getIndexFor(range, location));

            return jalsalixContentControl;
        }

        /// <summary>
        /// Overwrites the range's text with the model's Text, then applies the model's bold,
        /// italic, underline and small caps, then its font name, colour and size, and returns the
        /// same range object for further use.
        /// </summary>
        private Microsoft.Office.Interop.Word.Range updateAndGetRange(JalsalixRange rangeToUpdate)
        {
            var rangeToBeUpdated = getRange(rangeToUpdate);

            rangeToBeUpdated.Text = rangeToUpdate.Text;
            updateTextFormatting(rangeToUpdate, rangeToBeUpdated);
            updateRangeFont(rangeToUpdate, rangeToBeUpdated);
            return rangeToBeUpdated;
        }

        public void UpdateRange(JalsalixRange rangeToUpdate)
        {
            updateAndGetRange(rangeToUpdate);
        }

        /// <summary>
        /// Writes all three font properties; FontColor is converted from the model's string form
        /// with ToWordColor.
        /// </summary>
        private void updateRangeFont(JalsalixRange rangeToUpdate, Microsoft.Office.Interop.Word.Range range)
        {
            var rangeFont = range.Font;
            rangeFont.Name = rangeToUpdate.FontName;
            rangeFont.Color = rangeToUpdate.FontColor.ToWordColor();
            rangeFont.Size = rangeToUpdate.FontSize;
        }

        /// <summary>
        /// Applies the model's formatting flags to the range. With preserveBold, a range whose Bold
        /// is -1, Word's true value, keeps its bold; otherwise Bold follows the model. A true flag
        /// writes the Formatted() value of the current setting and a false flag writes 0; underline
        /// always takes the model's style.
        /// </summary>
        private void updateTextFormatting(JalsalixRange rangeToUpdate, Microsoft.Office.Interop.Word.Range range, bool preserveBold = false)
        {

            if (range.Bold != -1 || !preserveBold)
            {
                range.Bold = rangeToUpdate.Bold ? range.Bold.Formatted() : 0;
            }
            range.Italic = rangeToUpdate.Italic ? range.Italic.Formatted() : 0;
            range.Underline = rangeToUpdate.Underline.ToWordEnum();
            range.Font.SmallCaps = rangeToUpdate.SmallCaps ? range.Font.SmallCaps.Formatted() : 0;
        }

        /// <summary>
        /// Applies one attribute chosen by the token's type and switches it on; unlike the other
        /// overload, nothing is cleared. For underline, the model's style is written.
        /// </summary>
        private void updateTextFormatting(JalsalixRange rangeToUpdate, Microsoft.Office.Interop.Word.Range range, FormattingToken token)
        {

            if (token is ItalicHtmlFormattingToken)
            {
                range.Italic = range.Italic.Formatted();

            }
            else if (token is UnderlineHtmlFormattingToken)
            {
                range.Underline = rangeToUpdate.Underline.ToWordEnum();

            }
            else if (token is BoldHtmlFormattingToken)
            {
                range.Bold = range.Bold.Formatted();
            }

            else if (token is SmallCapsHtmlFormattingToken)
            {
                range.Font.SmallCaps = range.Font.SmallCaps.Formatted();
            }
        }


        /// <summary>
        /// Clears italic, bold, underline and small caps on the passed model itself, so the caller
        /// sees the change, then writes that to the document. With preserveBold, text whose Bold is
        /// -1 stays bold although the model now says false.
        /// </summary>
        public void ResetRangeFormatting(JalsalixRange rangeToUpdate, bool preserveBold)
        {
            rangeToUpdate.Italic = false;
            rangeToUpdate.Bold = false;
            rangeToUpdate.Underline = 0;
            rangeToUpdate.SmallCaps = false;

            var rangeToBeUpdated = getRange(rangeToUpdate);
            updateTextFormatting(rangeToUpdate, rangeToBeUpdated, preserveBold);
        }

        public void SetRangeFont(JalsalixRange rangeToUpdate)
        {
            var rangeToBeUpdated = getRange(rangeToUpdate);
            updateRangeFont(rangeToUpdate, rangeToBeUpdated);
        }

        public void SetRangeTextFormatting(JalsalixRange rangeToUpdate)
        {
            var rangeToBeUpdated = getRange(rangeToUpdate);
            updateTextFormatting(rangeToUpdate, rangeToBeUpdated);
        }

        public void SetRangeTextFormatting(JalsalixRange rangeToUpdate, FormattingToken token)
        {
            var rangeToBeUpdated = getRange(rangeToUpdate);
            updateTextFormatting(rangeToUpdate, rangeToBeUpdated, token);
        }

        /// <summary>
        /// Uses the application's selection, not this instance's window selection that Paste uses.
        /// </summary>
        private Microsoft.Office.Interop.Word.Selection getSelection()
        {
            return application.Selection;
        }

        public void TypeParagraph()
        {
            getSelection().TypeParagraph();
        }

        public void CollapseSelection(object direction)
        {
            var selection = getSelection();
            selection.Collapse(ref direction);
        }

        public void SelectRange(JalsalixRange selectRange)
        {
            var wordRange = getRange(selectRange);
            wordRange.Select();
        }

        /// <summary>
        /// Maps the range's story: main text is Body, footnotes are Footnote, and every other
        /// story, such as headers or comments, is reported as Endnote.
        /// </summary>
        private Chunk.Location getLocationFor(Microsoft.Office.Interop.Word.Range range)
        {
            logger.LogInfo("WordDomOperations.getLocationFor_Start", $"range.Text:{range.Text}");
            var location = Chunk.Location.Body;
            if (range.StoryType != WdStoryType.wdMainTextStory)
            {
                location = range.StoryType == WdStoryType.wdFootnotesStory
                    ? Chunk.Location.Footnote
                    : Chunk.Location.Endnote;
            }
            logger.LogInfo("WordDomOperations.getLocationFor_End", $"location:{location}");
            return location;
        }

        /// <summary>
        /// Finds the one-based note number holding the range by text containment. When the range's
        /// text is empty, its paragraphs' texts are joined without paragraph marks and trimmed. The
        /// first note whose text contains that text wins, so duplicate text resolves to the earlier
        /// note; body ranges and unmatched ranges give 1.
        /// </summary>
        private int getIndexFor(Microsoft.Office.Interop.Word.Range range, Chunk.Location location)
        {
            logger.LogInfo("WordDomOperations.getIndexFor_Start", $"range:{range.Text}, location: {location}");
            if (location == Chunk.Location.Footnote)
            {
                String rangeText = null;
                if (string.IsNullOrEmpty(range.Text))
                {
                    foreach (Paragraph rangeParagraph in range.Paragraphs)
                    {
                        rangeText += rangeParagraph.Range.Text.Replace("\r", string.Empty);
                    }

                    rangeText = rangeText.Trim();
                }
                else
                {
                    rangeText = range.Text;
                }

                foreach (Footnote footnote in document.Footnotes)
                {
                    if (footnote.Range.Text != null && footnote.Range.Text.Contains(rangeText))
                    {
                        logger.LogInfo("WordDomOperations.getIndexFor", footnote.Index.ToString());
                        return footnote.Index;
                    }
                }
            }
            if (location == Chunk.Location.Endnote)
            {
                String rangeText = null;
                if (string.IsNullOrEmpty(range.Text))
                {
                    foreach (Paragraph rangeParagraph in range.Paragraphs)
                    {
                        rangeText += rangeParagraph.Range.Text.Replace("\r", string.Empty);
                    }

                    rangeText = rangeText.Trim();
                }
                else
                {
                    rangeText = range.Text;
                }

                foreach (Endnote endnote in document.Endnotes)
                {
                    if (endnote.Range.Text.Contains(rangeText))
                    {
                        logger.LogInfo("WordDomOperations.getIndexFor", endnote.Index.ToString());
                        return endnote.Index;
                    }
                }
            }

            logger.LogInfo("WordDomOperations.getIndexFor_End", "1");
            return 1;
        }


        /// <summary>
        /// Maps each category heading to its id; when two categories share a heading, the first
        /// one's id is kept and later ones are ignored.
        /// </summary>
        public Dictionary<string, int> GetTableOfAuthoritiesCategories(Toa toa)
        {
            var categoryDict = new Dictionary<string, int>();
            foreach (var category in toa.Categories)
            {
                if (!categoryDict.ContainsKey(category.Heading))
                {
                    categoryDict.Add(category.Heading, category.CategoryId);
                }
            }

            return categoryDict;
        }

        /// <summary>
        /// Marks a citation at the start of targetRange: the range is collapsed to
        /// targetRange.Start and Word inserts a TA field there with the short citation, long
        /// citation and category number. The field code gets the TOA entry font from the model, and
        /// the code's range is returned with field codes and hidden text included in Text, so the
        /// model shows the code itself.
        /// </summary>
        public JalsalixRange AddToaEntry(JalsalixRange targetRange, string shortText, string longText, int category, Toa toa)
        {

            var range = getRange(targetRange.Start, targetRange.Start, targetRange.Location, targetRange.LocationIndex);


            var tablesOfAuthorities = document.TablesOfAuthorities;
            object longCitation = longText;
            object missingValue = Type.Missing;
            object categoryValue = category;
            var field = tablesOfAuthorities.MarkCitation(range, shortText, ref longCitation, ref missingValue, ref categoryValue);

            field.Code.Font.Name = toa.ToaEntryFont.FontName;
            return mapJalsalixRangeFromRange(field.Code, targetRange.Location, targetRange.LocationIndex, targetRange.ReferencePosition, true);
        }

        /// <summary>
        /// Returns HTML for a slice of a field's range, where startIndex and endIndex are added to
        /// field.Start; for example, field.Start 500 with 3 and 10 gives 503-510. Hidden text is
        /// included while the formatting runs are found. Any exception falls back to the slice's
        /// plain text as Word returns it.
        /// </summary>
        public string GetFormattedText(int startIndex, int endIndex, JalsalixRange field)
        {
            Microsoft.Office.Interop.Word.Range range = null;


            range = getRange(field.Start + startIndex, field.Start + endIndex, field.Location, field.LocationIndex);
            try
            {

                range.TextRetrievalMode.IncludeHiddenText = true;
                var formattingSteps = GetFormattingSteps(range);

                JalsalixRange subrange = mapJalsalixRangeFromRange(range, field.Location, field.LocationIndex, field.ReferencePosition, true);
                subrange.FormattingSteps = formattingSteps;
                TextFormatter tf = new TextFormatter();
                return tf.ConvertToHtml(subrange.FormattingSteps.ToList(), subrange);
            }
            catch { };

            return range.Text;
        }

        /// <summary>
        /// Returns formatting runs for the whole field range from field.Start to field.End, copied
        /// to plain steps without their Word ranges. Any exception gives an empty list.
        /// </summary>
        public IEnumerable<FormattingStep> GetFormattingSteps(int startIndex, int endIndex, JalsalixRange field)
        {
            Microsoft.Office.Interop.Word.Range range = null;


            range = getRange(field.Start, field.End, field.Location, field.LocationIndex);
            try
            {

                var formattingSteps = GetFormattingSteps(range);
                var returnedFormattingSteps = new List<FormattingStep>();
                foreach (var step in formattingSteps)
                {
                    returnedFormattingSteps.Add(new FormattingStep { PositionStart = step.PositionStart, PositionEnd = step.PositionEnd, FormattingToken = step.FormattingToken });
                }
                return returnedFormattingSteps;
            }
            catch { };

            return new List<FormattingStep>();

        }

        /// <summary>
        /// field must be a Word Field object, such as one returned by GetToaFieldsAndRanges;
        /// anything else fails the cast.
        /// </summary>
        public void DeleteField(object field)
        {
            ((Microsoft.Office.Interop.Word.Field)field).Delete();
        }

        /// <summary>
        /// Collects every TA field with its code range, first from endnotes, then footnotes, then
        /// the main document's field collection. When GetRangeBetweenBookmarks returns a range,
        /// notes and fields are taken from that range; otherwise from the whole document. Each
        /// tuple keeps the live Field so DeleteField can remove it later.
        /// </summary>
        public List<Tuple<object, JalsalixRange>> GetToaFieldsAndRanges(string startBookmark = null, string endBookmark = null)
        {
            var rangeBetweenBookmarks = GetRangeBetweenBookmarks(startBookmark, endBookmark);
            var endnotes = rangeBetweenBookmarks == null ? document.Endnotes : rangeBetweenBookmarks.Endnotes;
            var footnotes = rangeBetweenBookmarks == null ? document.Footnotes : rangeBetweenBookmarks.Footnotes;
            var fields = rangeBetweenBookmarks == null ? document.Fields : rangeBetweenBookmarks.Fields;

            var fieldsAndRanges = new List<Tuple<object, JalsalixRange>>();

            foreach (Endnote endnote in endnotes)
            {
                foreach (Microsoft.Office.Interop.Word.Field field in endnote.Range.Fields)
                {
                    if (field.Type == WdFieldType.wdFieldTOAEntry)
                    {
                        // Positions are those of the field code within its note's story, paired
                        // with the note's one-based index.
                        JalsalixRange range = new JalsalixRange
                        {
                            Start = field.Code.Start,
                            End = field.Code.End,
                            LocationIndex = endnote.Index,
                            Location = Chunk.Location.Endnote,
                            Text = field.Code.Text
                        };
                        fieldsAndRanges.Add(new Tuple<object, JalsalixRange>(field, range));
                    }
                }
            }

            foreach (Footnote footnote in footnotes)
            {
                foreach (Microsoft.Office.Interop.Word.Field field in footnote.Range.Fields)
                {
                    if (field.Type == WdFieldType.wdFieldTOAEntry)
                    {
                        JalsalixRange range = new JalsalixRange
                        {
                            Start = field.Code.Start,
                            End = field.Code.End,
                            LocationIndex = footnote.Index,
                            Location = Chunk.Location.Footnote,
                            Text = field.Code.Text
                        };
                        fieldsAndRanges.Add(new Tuple<object, JalsalixRange>(field, range));
                    }
                }
            }

            foreach (Field field in fields)
            {
                if (field.Type == WdFieldType.wdFieldTOAEntry)
                {
                    JalsalixRange range = new JalsalixRange
                    {
                        Start = field.Code.Start,
                        End = field.Code.End,
                        LocationIndex = 1,
                        Location = Chunk.Location.Body,
                        Text = field.Code.Text
                    };
                    fieldsAndRanges.Add(new Tuple<object, JalsalixRange>(field, range));
                }
            }

            return fieldsAndRanges;
        }

        public void SetToaCategories(string[] categories)
        {
            // Replaces Word's list of table-of-authorities category names with the given array.
            document.SetTableOfAuthoritiesCategories(categories);
        }

        /// <summary>
        /// List of ToaCategory containing headings from USER facing toaRoster 
        /// </summary>
        public List<Jalsalix.DocumentShim.TableOfAuthority.ToaCategory> MapCategoriesFromWordProcessor(List<Jalsalix.DocumentShim.TableOfAuthority.ToaCategory> categories)
        {
            // Copies Word's category names into an array in collection order, then sets each model
            // category's Heading from its one-based CategoryId, so CategoryId 3 takes the third
            // name. The list is changed in place and returned. Categories are read through
            // dynamic, so Name is resolved at run time.
            string[] categoryNames = new string[document.TablesOfAuthoritiesCategories.Count];
            int count = 0;
            foreach (dynamic category in document.TablesOfAuthoritiesCategories)
            {
                categoryNames[count++] = category.Name;
            }

            foreach (var category in categories)
            {
                category.Heading = categoryNames[category.CategoryId - 1];
            }

            return categories;
        }
        /// <summary>
        /// When TOA update is needed, it needs to be updated for the whole doc. Not during the live update.
        /// </summary>
        /// <param name="toa">Added or updated TOA entries</param>
        /// <param name="jalsalixRange">specific range of toaRoster section</param>
        /// <returns></returns>
        public JalsalixRange UpdateTableOfAuthorities(Toa toa, JalsalixRange jalsalixRange)
        {
            // Repaginates first, then regenerates every table of authorities from the last to the
            // first, applying the model's tab leader and selecting each table before its update.
            // The returned model is the caller's own, with End moved to the end of the last table.
            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.{nameof(UpdateTableOfAuthorities)}_Start");
            document.Repaginate();
            for (int i = document.TablesOfAuthorities.Count; i > 0; i--)
            {
                var table = document.TablesOfAuthorities[i];
                table.TabLeader = toa.TabLeader.ToWordTabLeader();
                table.Range.Select();
                table.Update();
            }
            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.{nameof(UpdateTableOfAuthorities)}_End");

            return AdjustTableOfAuthorities(jalsalixRange);
        }

        /// <summary>
        /// Moves the model's End to where the document's last table of authorities ends; Start is
        /// unchanged. At least one table of authorities must exist, since the collection is indexed
        /// by its Count.
        /// </summary>
        public JalsalixRange AdjustTableOfAuthorities(JalsalixRange jalsalixRange)
        {
            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.AdjustTableOfAuthorities_Start");
           
            var lastTableOfAuthority = document.TablesOfAuthorities[document.TablesOfAuthorities.Count];
            jalsalixRange.End = lastTableOfAuthority.Range.End;
            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.{nameof(AdjustTableOfAuthorities)}_End", "Completed. New range is being returned");
            return jalsalixRange;
        }

        /// <summary>
        /// Moves citation paragraphs inside each table of authorities so they follow the order of
        /// the model's citations for that table's category. Tables are matched to categories
        /// through the heading-to-id dictionary, and a table with no matching category is left
        /// alone. A queue holds the citation texts, and paragraphs are walked from the top of the
        /// table.
        /// </summary>
        public void ReorderTableOfAuthorities(Toa toa)
        {
            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.{nameof(ReorderTableOfAuthorities)}_Start");

            //Get dictionary with key=toa categoryText and value=category Id
            var categoryDict = GetTableOfAuthoritiesCategories(toa);


            foreach (Microsoft.Office.Interop.Word.TableOfAuthorities table in document.TablesOfAuthorities)
            {

                var toaCategory = toa.Categories.FirstOrDefault(c => categoryDict[c.Heading] == table.Category);
                if (toaCategory != null)
                {
                    // Citation texts are queued in the model's order, including any null entries,
                    // which are taken off the queue and skipped below.
                    var itemQueue = new Queue<string>(toaCategory.Citations.Select(s => s.TOAText));
                    Paragraph currentParagraph = table.Range.Paragraphs.First;

                    while (itemQueue.Count > 0)
                    {
                        // Blank paragraphs, and paragraphs whose text without paragraph marks
                        // equals any category heading ignoring case, are passed over without
                        // taking an item from the queue.
                        if (string.IsNullOrWhiteSpace(currentParagraph.Range.Text) ||
                            toa.Categories.Any(c => string.Equals(c.Heading, currentParagraph.Range.Text.Replace("\r", ""),
                                StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // don't move the headers. just move on to the next item in the list.
                            currentParagraph = currentParagraph.Next();
                            continue;
                        }
                        var itemToFind = itemQueue.Dequeue();
                        if (itemToFind == null)
                        {
                            continue;
                        }

                        // An entry is matched as its trimmed citation text followed by a tab, the
                        // character that separates it from its page numbers; "Cite A" matches a
                        // paragraph "Cite A\t3, 5".
                        itemToFind = itemToFind.Trim();
                        itemToFind = itemToFind + "\t";

                        var currentFoundCiteParagraph = currentParagraph;
                        // Searches forward at most one paragraph more than items left in the
                        // queue. On a match, while the paragraph lies inside a Word table and
                        // within the table of authorities, its text is copied into a new paragraph
                        // added at the previous paragraph's range and the original is deleted. The
                        // paragraph is then moved up with Relocate, the cursor steps back two
                        // paragraphs, and the counter is stepped back so a move does not use up a
                        // search step.
                        for (int tempPara = 0; tempPara <= itemQueue.Count; tempPara++)
                        {
                            if (currentParagraph.Range.Text.Contains(itemToFind))
                            {
                                while (currentParagraph.Range.get_Information(WdInformation.wdWithInTable) &&
                                    currentParagraph.Range.End <= table.Range.End)
                                {
                                    var previousParagraph = currentParagraph.Previous();
                                    document.Paragraphs.Add(previousParagraph.Range).Range.Text = currentParagraph.Range.Text;
                                    currentParagraph.Range.Delete();
                                    currentParagraph = currentParagraph.Previous(2);
                                }
                                currentParagraph.Range.Relocate((int)WdRelocate.wdRelocateUp);
                                currentParagraph = currentParagraph.Previous();
                                currentParagraph = currentParagraph.Previous();
                                --tempPara;
                                // The search stops once the counter falls to 0 or below or the
                                // cursor has moved past the end of the table.
                                if (tempPara <= 0 || currentParagraph.Range.End > table.Range.End) break;
                            }
                            else
                            {
                                // No match here: move to the next paragraph; running past the end
                                // of the table logs an error and returns to the paragraph where
                                // this item's search began.
                                currentParagraph = currentParagraph.Next();
                                if (currentParagraph.Range.End > table.Range.End)
                                {
                                    logger.LogError(
                                        $"Reordering couldn't find a match for: {itemToFind} moving to the next cite",
                                        new System.Exception());
                                    currentParagraph = currentFoundCiteParagraph;
                                    break;
                                }
                            }
                        }

                        // After the search the cursor returns to where it began when there is no
                        // next paragraph inside the table; otherwise it advances one paragraph.
                        if (currentParagraph == null || currentParagraph.Next().Range.End > table.Range.End)
                        {
                            currentParagraph = currentFoundCiteParagraph;
                        }
                        else
                        {
                            if (currentParagraph.Next().Range.End <= table.Range.End)
                            {
                                currentParagraph = currentParagraph.Next();
                            }
                        }
                    }

                }

            }
            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.{nameof(ReorderTableOfAuthorities)}_End", "Completed");
        }

        /// <summary>
        /// Turns each page number in the tables of authorities into a hyperlink to a bookmark at a
        /// citation on that page. Each citation paragraph is matched to a model citation, its page
        /// numbers are split out, and each number mapped to a cited location gets a new bookmark
        /// there and a link using that bookmark as sub-address and the location's text as screen
        /// tip. Any exception ends the work and is logged, not thrown.
        /// </summary>
        public void InsertLinksToPageNumbersInTableOfAuthorities(Toa toa)
        {
            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.{nameof(InsertLinksToPageNumbersInTableOfAuthorities)}_Start");

            // The current view is captured first so the finally block can always restore it, even
            // after an error.
            var originalWindowView = viewType;
            
            try
            {

                //Get dictionary with key=toa categoryText and value=category Id
                var categoryDict = GetTableOfAuthoritiesCategories(toa);


                //Create a dictionary that contains CiteId mapped to first page the id appears on and its ranges
                if (viewType != WdViewType.wdWebView)
                    viewType = WdViewType.wdWebView;
                // The page map is built with the window switched to web view and then to print
                // view, and the original view is put back as soon as the map is built.
                if (viewType != WdViewType.wdPrintView)
                    viewType = WdViewType.wdPrintView;
                // Maps each cite id to the label of the first page where its bookmark appears,
                // together with the bookmark's range.
                var citePages = GetCiteIdPageMap(toa);
                viewType = originalWindowView;
                foreach (Microsoft.Office.Interop.Word.TableOfAuthorities table in document.TablesOfAuthorities)
                {

                    // First, not FirstOrDefault: every table must match a model category,
                    // otherwise an exception ends the whole operation through the catch below.
                    var toaCategory = toa.Categories.First(c => categoryDict[c.Heading] == table.Category);
                    Paragraph currentParagraph = table.Range.Paragraphs.First;
                    // The walk ends when there is no next paragraph or the paragraph runs past the
                    // end of the table.
                    while (currentParagraph != null && currentParagraph.Range.End <= table.Range.End)
                    {
                        if (string.IsNullOrWhiteSpace(currentParagraph.Range.Text) ||
                            toa.Categories.Any(c => string.Equals(c.Heading, currentParagraph.Range.Text.Replace("\r", ""), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            //the paragraph is not a citation so move on to the next paragraph.
                            currentParagraph = currentParagraph.Next();
                            continue;
                        }
                        // The first citation of the category whose trimmed text appears in the
                        // paragraph is used; a matched citation is removed from the model further
                        // down, so a later paragraph cannot match the same one.
                        var citation = toaCategory.Citations.FirstOrDefault(x => currentParagraph.Range.Text.Contains(x.TOAText.Trim()));
                        if (citation != null)
                        {

                            var citeText = citation.TOAText.Trim() + '\t';

                            // Removing the citation text and its tab leaves the page list, which
                            // is split on commas. For example, "Cite A\t3, 5\r" gives "3" and "
                            // 5\r", which trim to "3" and "5".
                            var pages = currentParagraph.Range.Text.Replace(citeText, string.Empty).Split(',');

                            var pageRangeMaps = GetPageCiteInfoMap(citation, citePages);
                            var paraInsertedLinkCharsOffset = 0;
                            foreach (var page in pages)
                            {
                                var pageValue = page.Trim();

                                Tuple<string, string, Microsoft.Office.Interop.Word.Range> pageRangeMap;

                                // A page label with no mapping is skipped, except "passim", which
                                // links to the first mapped page of the citation when there is
                                // one.
                                if (!pageRangeMaps.TryGetValue(pageValue, out pageRangeMap))
                                {
                                    if (pageValue == "passim" && pageRangeMaps.Count > 0)
                                    {
                                        var firstValueIfExists = pageRangeMaps.FirstOrDefault();
                                        pageRangeMap = firstValueIfExists.Value;
                                    }
                                    else
                                    {
                                        logger.LogError($"{nameof(TableOfAuthoritiesManager)}.{nameof(InsertLinksToPageNumbersInTableOfAuthorities)}",
                                            $"Page '{pageValue}' link isn't added for {citeText}");
                                        // no mapping exists to link the pageValue to, so don't insert a link.
                                        continue;
                                    }
                                }


                                // The page number is searched from the index equal to the citation
                                // text's length, and its document position is shifted by
                                // paraInsertedLinkCharsOffset, the extra length added by links
                                // already inserted into this paragraph.
                                var startingIndex = currentParagraph.Range.Text.IndexOf(pageValue, citeText.Length);
                                var citationRange = document.Range(currentParagraph.Range.Start + startingIndex + paraInsertedLinkCharsOffset, currentParagraph.Range.Start + paraInsertedLinkCharsOffset + startingIndex + pageValue.Length);
                                var jalsalixCiteRange = mapJalsalixRangeFromRange(citationRange, getLocationFor(citationRange));


                                // The bookmark name joins a fixed prefix with the cite id of the
                                // chosen location; an existing bookmark of that name is removed
                                // and added again at the new location.
                                var bookmarkName = $"dabmpn_{pageRangeMap.Item1}";
                                Bookmark bmToAdd = null;
                                // A mapping without a range gets no bookmark, and therefore no
                                // link.
                                if (pageRangeMap.Item3 != null)
                                {
                                    if (BookmarkExists(bookmarkName))
                                    {
                                        RemoveBookmark(bookmarkName);
                                    }
                                    bmToAdd = document.Bookmarks.Add(bookmarkName, pageRangeMap.Item3);
                                }
                                    

                                if (bmToAdd != null)
                                {
                                    object nil = null;
                                    object subAddress = bmToAdd;
                                    // The anchor is the page-number text, Address is null, the new
                                    // bookmark is the sub-address and the cited text is the screen
                                    // tip.
                                    Microsoft.Office.Interop.Word.Hyperlink hyperlink = document.Hyperlinks.Add(citationRange, ref nil, ref subAddress, (object)pageRangeMap.Item2, ref nil, ref nil);

                                    if (hyperlink != null && hyperlink.Range != null)
                                    {
                                        // The link takes the page number's original font, and its
                                        // bold, italic, underline and small caps are then cleared.
                                        updateRangeFont(jalsalixCiteRange, hyperlink.Range);
                                        ResetRangeFormatting(GetJalsalixRangeFromHyperLink(hyperlink), false);
                                        // Grows by how much longer the new link's range is than
                                        // the page text; a link range of 4 positions over page
                                        // "12" adds 2.
                                        paraInsertedLinkCharsOffset += (hyperlink.Range.End - hyperlink.Range.Start) - pageValue.Length;
                                        
                                    }

                                }

                            }

                            //remove the citation from the category key=heading / value=ToaCategory instance
                            toaCategory.Citations.Remove(citation);
                        }
                        else
                        {
                            logger.LogError($"Couldn't find a match for: {currentParagraph.Range.Text} moving to the next toa item", new System.Exception());
                        }
                        currentParagraph = currentParagraph.Next();
                    }

                }
            }
            catch (Exception e)
            {
                logger.LogError($"{nameof(TableOfAuthoritiesManager)}.{nameof(InsertLinksToPageNumbersInTableOfAuthorities)}", e);
            }
            finally
            {
                viewType = originalWindowView;
            }

            logger.LogInfo($"{nameof(TableOfAuthoritiesManager)}.{nameof(InsertLinksToPageNumbersInTableOfAuthorities)}_End", "Completed");
        }

        /// <summary>
        /// Maps each cite id, from a citation or one of its other instances, to the label of the
        /// first page on which a bookmark with that name appears, plus the bookmark's range. Pages
        /// are walked in layout order through the active pane, and pages without a real number in
        /// the document model are skipped. Only bookmarks whose names start with "dabmci" and are
        /// in the id list count, each id is recorded once, and errors on a page or rectangle are
        /// swallowed.
        /// </summary>
        private Dictionary<string, Tuple<string, Microsoft.Office.Interop.Word.Range>> GetCiteIdPageMap(Toa toa)
        {
            var returnDict = new Dictionary<string, Tuple<string, Microsoft.Office.Interop.Word.Range>>();
            var citeIds = new List<string>();
            foreach (var cat in toa.Categories)
            {
                foreach (var citation in cat.Citations)
                {

                    citeIds.Add(citation.CiteId);
                    citeIds.AddRange(citation.OtherInstances.Select(x => x.CiteId));
                }
            }

            var documentModel = GetDocumentModel();
            for (int i = 1; i <= window.ActivePane.Pages.Count; i++)
            {
                bool documentPageConsumed = false;
                string documentPage = string.Empty;
                // A page number of -1 marks an empty or cloned page, which is skipped.
                if (documentModel.ContainsKey(i) && documentModel[i].Item1 != (-1))
                {
                    try
                    {
                        foreach (Microsoft.Office.Interop.Word.Rectangle rect in window.ActivePane.Pages[i].Rectangles)
                        {
                            try
                            {
                                // Only text rectangles are searched for bookmarks.
                                if (rect != null && rect.RectangleType == WdRectangleType.wdTextRectangle)
                                {
                                    if (rect.Range != null && rect.Range.Bookmarks.Count > 0)
                                    {
                                        foreach (Bookmark rectBookmark in rect.Range.Bookmarks)
                                        {
                                            if (rectBookmark.Name.StartsWith("dabmci") && citeIds.Contains(rectBookmark.Name) && !returnDict.ContainsKey(rectBookmark.Name))
                                            {
                                                // The page label is formatted once per page:
                                                // ToRomanNumber for the uppercase Roman style, its
                                                // lower-case form for the lowercase Roman style, and
                                                // decimal digits otherwise.
                                                if (!documentPageConsumed)
                                                {
                                                    var pageNumber = documentModel[i].Item1;
                                                    var pageNumberStyle = documentModel[i].Item2;
                                                    if (pageNumberStyle == WdPageNumberStyle.wdPageNumberStyleUppercaseRoman)
                                                    {
                                                        documentPage = pageNumber.ToRomanNumber();

                                                    }
                                                    else if (pageNumberStyle == WdPageNumberStyle.wdPageNumberStyleLowercaseRoman)
                                                    {
                                                        documentPage = pageNumber.ToRomanNumber().ToLowerInvariant();
                                                    }
                                                    else
                                                    {
                                                        documentPage = pageNumber.ToString();
                                                    }
                                                    documentPageConsumed = true;
                                                }

                                                returnDict.Add(rectBookmark.Name, new Tuple<string, Microsoft.Office.Interop.Word.Range>(documentPage, rectBookmark.Range));
                                                // A found id is taken out of the list so later pages
                                                // cannot record it again.
                                                citeIds.Remove(rectBookmark.Name);
                                                // When every id has been found, i is set to the last
                                                // page so the page loop ends after the current
                                                // page's rectangles.
                                                if (!citeIds.Any())
                                                {
                                                    i = window.ActivePane.Pages.Count;
                                                    break;
                                                }


                                            }

                                        }

                                    }

                                }

                            }
                            catch
                            {

                            }
                        }
                    }
                    catch
                    {

                    }

                }

            }

            return returnDict;
        }

        /// <summary>
        /// This method returns a page number and page number style mapping to each page in the document
        /// </summary>
        /// <returns>Dictionary where key= page number as an int, Tuple (int pageNumber, WdPageNumberStyle pageNumberStyle)</returns>
        private Dictionary<int, Tuple<int, WdPageNumberStyle>> GetDocumentModel()
        {
            // Builds the page model in three passes. First, pages with no rectangles, or whose
            // rectangles cannot be read, are marked empty. Second, a page whose rectangles match
            // the next page's one for one is marked empty as a clone, and every other page is
            // assigned to the first section whose range contains one of its rectangles. Third,
            // each section's pages are numbered from a start worked out from its page-number
            // settings, and empty pages get -1.
            var documentModel = new Dictionary<int, Tuple<int, WdPageNumberStyle>>();
            var pageToSectionMap = new Dictionary<int, int>();
            var emptyPages = new List<int>();
            for (int i = 1; i <= window.ActivePane.Pages.Count; i++)
            {
                try
                {
                    if (window.ActivePane.Pages[i].Rectangles.Count == 0)
                    {
                        emptyPages.Add(i);
                        logger.LogError($"{nameof(InsertLinksToPageNumbersInTableOfAuthorities)}.{nameof(GetDocumentModel)}", $"empty page: {i}");
                    }
                }
                catch (Exception e)
                {
                    emptyPages.Add(i);
                    logger.LogError($"{nameof(InsertLinksToPageNumbersInTableOfAuthorities)}.{nameof(GetDocumentModel)}", $"page: {i}", e);
                }
            }
            for (int i = 1; i <= window.ActivePane.Pages.Count; i++)
            {
                // Only pages before the last are compared with the page after them, and the
                // earlier page of a matching pair is the one marked, so the last page is never
                // marked as a clone.
                if (!emptyPages.Contains(i) && i < window.ActivePane.Pages.Count && IsClonedPage(i, i + 1))
                {
                    if (!emptyPages.Contains(i))
                    {
                        emptyPages.Add(i);
                        logger.LogError($"{nameof(InsertLinksToPageNumbersInTableOfAuthorities)}.{nameof(GetDocumentModel)}", $"cloned page: {i}");
                    }
                }
                else if (!emptyPages.Contains(i))
                {
                    // After a hit, j is set to the section count so the rectangle loop breaks and
                    // the section loop then ends.
                    for (int j = 1; j <= document.Sections.Count; j++)
                    {

                        try
                        {
                            foreach (Microsoft.Office.Interop.Word.Rectangle rect in window.ActivePane.Pages[i].Rectangles)
                            {
                                try
                                {
                                    if (rect.Range.InRange(document.Sections[j].Range))
                                    {
                                        if (!pageToSectionMap.ContainsKey(i))
                                        {
                                            pageToSectionMap.Add(i, j);
                                        }
                                        j = document.Sections.Count;
                                        break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            for (int j = 1; j <= document.Sections.Count; j++)
            {
                // The section's primary header supplies its page-number style and restart
                // settings.
                var hf = document.Sections[j].Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary];
                var sectionStart = document.Sections[j].PageSetup.SectionStart;
                var pageNumberStyle = hf.PageNumbers.NumberStyle;

                int pNumber = 0;
                int pNextStart = 0;
                // Starting number: a restart uses the section's starting number; otherwise
                // numbering continues from the last page added, keeping the same number for a
                // continuous section and adding 1 for any other start, and a first section with
                // nothing before it starts at 1. Even-page and odd-page starts then bump the
                // number to the right parity. For example, after page 5 a continuous section
                // starts at 5, a new-page section at 6, and an odd-page section at 6 bumped to 7.
                if (hf.PageNumbers.RestartNumberingAtSection)
                {
                    pNextStart = hf.PageNumbers.StartingNumber;
                }
                else if (documentModel.Any())
                {
                    if (sectionStart == WdSectionStart.wdSectionContinuous)
                    {
                        pNextStart = documentModel.Last().Value.Item1;
                    }
                    else
                    {
                        pNextStart = documentModel.Last().Value.Item1 + 1;
                    }
                }
                else
                {
                    pNextStart = 1;
                }
                if (sectionStart == WdSectionStart.wdSectionEvenPage)
                {
                    if (pNextStart % 2 != 0)
                    {
                        pNextStart++;
                    }
                }
                else if (sectionStart == WdSectionStart.wdSectionOddPage)
                {
                    if (pNextStart % 2 == 0)
                    {
                        pNextStart++;
                    }
                }
                //Initialize page number
                pNumber = pNextStart;

                // Pages assigned to this section get consecutive numbers in the map's enumeration
                // order; a page already in the model keeps its entry but still advances the
                // number.
                foreach (var kvp in pageToSectionMap)
                {
                    if (kvp.Value == j)
                    {
                        if (!documentModel.ContainsKey(kvp.Key))
                        {
                            documentModel.Add(kvp.Key, new Tuple<int, WdPageNumberStyle>(pNumber, pageNumberStyle));
                        }
                        pNumber++;
                    }
                }
            }


            // Empty and cloned pages are added last with number -1, which GetCiteIdPageMap reads
            // as having no page number.
            foreach (var emptyPage in emptyPages)
            {
                if (!documentModel.ContainsKey(emptyPage))
                {
                    documentModel.Add(emptyPage, new Tuple<int, WdPageNumberStyle>(-1, WdPageNumberStyle.wdPageNumberStyleArabic));
                }

            }
            return documentModel;
        }

        /// <summary>
        /// Two pages count as clones when they have the same number of rectangles and each pair of
        /// rectangles, taken in order, covers an equal range. A page is a clone of itself, and any
        /// error while reading the pages gives false.
        /// </summary>
        private bool IsClonedPage(int pageIndex, int pageIndex2)
        {
            if (pageIndex == pageIndex2)
            {
                return true;
            }
            try
            {
                if (window.ActivePane.Pages[pageIndex].Rectangles.Count != window.ActivePane.Pages[pageIndex2].Rectangles.Count)
                {
                    return false;
                }
                for (int r = 1; r <= window.ActivePane.Pages[pageIndex].Rectangles.Count; r++)
                {
                    if (!window.ActivePane.Pages[pageIndex].Rectangles[r].Range.IsEqual(window.ActivePane.Pages[pageIndex2].Rectangles[r].Range))
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Groups a citation and its other instances by page label and keeps, for each label, the
        /// instance that comes first by story type and then by start position. Each kept entry
        /// holds the cite id, the cited text read without field codes and hidden text, and an empty
        /// range at the cite's start in its own story, which becomes the link target. Instances
        /// without a mapped page or range are ignored.
        /// </summary>
        private Dictionary<string, Tuple<string, string, Microsoft.Office.Interop.Word.Range>> GetPageCiteInfoMap(Jalsalix.DocumentShim.TableOfAuthority.ToaEntry citation, Dictionary<string, Tuple<string, Microsoft.Office.Interop.Word.Range>> citePages)
        {
            var pageRangeMap = new Dictionary<string, Tuple<string, string, Microsoft.Office.Interop.Word.Range>>();
            var citationValues = new List<Jalsalix.DocumentShim.TableOfAuthority.ToaEntry>() { citation };
            citationValues.AddRange(citation.OtherInstances);

            var pages = new Dictionary<string, List<Tuple<string, string, Microsoft.Office.Interop.Word.Range>>>(); // Key - PageNumber, Value - items on that page
            foreach (var cite in citationValues)
            {

                var page = string.Empty;
                Microsoft.Office.Interop.Word.Range range = null;
                if (citePages.ContainsKey(cite.CiteId))
                {
                    page = citePages[cite.CiteId].Item1;
                    range = citePages[cite.CiteId].Item2;
                }

                if (!string.IsNullOrEmpty(page) && range != null)
                {
                    var location = getLocationFor(range);
                    // The target range is collapsed to the cite's start, in the story and note
                    // worked out from the bookmark's range.
                    var newRange = getRange(range.Start, range.Start, location, getIndexFor(range, location));
                    // The range's retrieval settings are saved and put back around the read, so
                    // the bookmark's range is left as it was.
                    var originalMode = new JalsalixTextRetrievalMode
                    {
                        IncludeFieldCodes = range.TextRetrievalMode.IncludeFieldCodes,
                        IncludeHiddenText = range.TextRetrievalMode.IncludeHiddenText
                    };
                    setTextRetrievalMode(range, false);
                    var text = range.Text;
                    setTextRetrievalMode(range, originalMode);
                    var tempTuple = new Tuple<string, string, Microsoft.Office.Interop.Word.Range>(cite.CiteId, text, newRange);

                    if (pages.ContainsKey(page))
                    {
                        pages[page].Add(tempTuple);
                    }
                    else
                    {
                        pages.Add(page, new List<Tuple<string, string, Microsoft.Office.Interop.Word.Range>>() { tempTuple });
                    }
                }

            }

            // Labels are ordered as strings, so "10" sorts before "2"; each label appears once
            // because the groups are keyed by it.
            foreach (var page in pages.OrderBy(z => z.Key))
            {
                var first = page.Value.OrderBy(x => x.Item3.StoryType).ThenBy(x => x.Item3.Start).FirstOrDefault();
                if (!pageRangeMap.ContainsKey(page.Key))
                {
                    pageRangeMap.Add(page.Key, first);
                }
            }

            return pageRangeMap;
        }

        /// <summary>
        /// Maps the whole main text story with field codes and hidden text excluded from its text.
        /// </summary>
        public JalsalixRange GetBody()
        {
            Microsoft.Office.Interop.Word.Range returnedRange = document.Content;
            return mapJalsalixRangeFromRange(returnedRange, Chunk.Location.Body);
        }

        /// <summary>
        /// Lazy: each control is mapped, with a story and note index worked out from its range,
        /// only as the caller enumerates.
        /// </summary>
        public IEnumerable<JalsalixContentControl> GetContentControls()
        {
            return document.ContentControls.OfType<ContentControl>().Select(x => mapJalsalixContentControl(x));
        }

        public void TypeText(string txt)
        {
            getSelection().TypeText(txt);
        }

        public void InsertNewPage()
        {
            getSelection().InsertNewPage();
        }

        /// <summary>
        /// Lazily walks the document's field collection, mapping each code range with the story and
        /// note number worked out from the code itself. Index is the field's one-based position in
        /// that collection, which RemoveField uses, so it stays valid only until fields are added
        /// or removed.
        /// </summary>
        public IEnumerable<JalsalixField> GetFields()
        {
            foreach (Field field in document.Fields)
            {
                Chunk.Location location = getLocationFor(field.Code);
                int index = getIndexFor(field.Code, location);
                JalsalixField jalsalixField = new JalsalixField
                {
                    FieldType = JalsalixModelExtensions.ToJalsalixFieldType(field.Type),
                    Index = field.Index
                };

                jalsalixField.CodeRange = mapJalsalixRangeFromRange(field.Code, location, index);
                yield return jalsalixField;
            }
        }

        public void RemoveField(JalsalixField jalsalixField)
        {
            document.Fields[jalsalixField.Index].Delete();
        }

        /// <summary>
        /// Replaces Word's non-breaking hyphen with the Unicode non-breaking hyphen in each range
        /// of the StoryRanges collection, with one replace-all Find per range, and logs how long
        /// the whole pass took.
        /// </summary>
        void ConvertWordNonBreakingHyphenIntoUnicode()
        {
            System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();
            object missing = Missing.Value;
            string findText = "^~";  // Non-breaking hyphen search string
            string replaceWithText = "‑"; // Unicode character for non-breaking hyphen replacement string
            foreach (Microsoft.Office.Interop.Word.Range rng in document.StoryRanges)
            {
                rng.Find.Text = findText;
                rng.Find.Replacement.Text = replaceWithText;
                object replace = WdReplace.wdReplaceAll;
                rng.Find.Execute(ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref replace, ref missing, ref missing, ref missing, ref missing);
            }

            stopWatch.Stop();

            logger.LogInfo("ConvertWordNonBreakingHyphenIntoUnicode", "Replacing non-breaking hyphens in document took " + stopWatch.Elapsed.Seconds + " seconds.");

        }

        /// <summary>
        /// Lists body paragraphs, limited to the range GetRangeBetweenBookmarks returns when it
        /// returns one, followed by every footnote paragraph and every endnote paragraph when
        /// includeFootnotesEndnotes is set. The bookmark limits apply only to the body. Note
        /// paragraphs carry their note number and the position of the note's reference mark.
        /// </summary>
        public IEnumerable<JalsalixParagraph> GetParagraphsForDocument(bool includeFootnotesEndnotes = true, string startBkmk = null, string endBkmk = null)
        {
            var paragraphs = new List<JalsalixParagraph>();
            var rangeBetweenBookmarks = GetRangeBetweenBookmarks(startBkmk, endBkmk);
            foreach (Paragraph paragraph in rangeBetweenBookmarks != null ? rangeBetweenBookmarks.Paragraphs : document.Paragraphs)
            {

                paragraphs.Add(createParagraph(paragraph));
            }

            if (includeFootnotesEndnotes)
            {
                foreach (Footnote footnote in document.Footnotes)
                {
                    foreach (Paragraph paragraph in footnote.Range.Paragraphs)
                    {
                        paragraphs.Add(createParagraph(paragraph, Chunk.Location.Footnote, footnote.Index, footnote.Reference.Start));
                    }
                }

                foreach (Endnote endNote in document.Endnotes)
                {
                    foreach (Paragraph paragraph in endNote.Range.Paragraphs)
                    {
                        paragraphs.Add(createParagraph(paragraph, Chunk.Location.Endnote, endNote.Index, endNote.Reference.Start));
                    }
                }
            }


            return paragraphs;

        }

        /// <summary>
        /// Like GetParagraphsForDocument, but always covers the whole document and all notes,
        /// returns live Word ranges instead of snapshots, and checks the cancellation token before
        /// each paragraph.
        /// </summary>
        public IEnumerable<WordParagraph> GetWordParagraphsForDocument(CancellationToken token)
        {
            var paragraphs = new List<WordParagraph>();

            foreach (Paragraph paragraph in document.Paragraphs)
            {
                token.ThrowIfCancellationRequested();
                paragraphs.Add(createWordParagraph(paragraph));
            }

            foreach (Footnote footnote in document.Footnotes)
            {
                foreach (Paragraph paragraph in footnote.Range.Paragraphs)
                {
                    token.ThrowIfCancellationRequested();
                    paragraphs.Add(createWordParagraph(paragraph, Chunk.Location.Footnote, footnote.Index, footnote.Reference.Start));
                }
            }

            foreach (Endnote endNote in document.Endnotes)
            {
                foreach (Paragraph paragraph in endNote.Range.Paragraphs)
                {
                    token.ThrowIfCancellationRequested();
                    paragraphs.Add(createWordParagraph(paragraph, Chunk.Location.Endnote, endNote.Index, endNote.Reference.Start));
                }
            }

            return paragraphs;
        }

        /// <summary>
        /// Only the first paragraph touching the model's range gets the new left indent, right
        /// indent and line spacing rule.
        /// </summary>
        public void UpdateParagraph(JalsalixParagraph paragraph)
        {
            var currentParagraph = getRange(paragraph.Range).Paragraphs.First;
            currentParagraph.LeftIndent = paragraph.LeftIndent;
            currentParagraph.RightIndent = paragraph.RightIndent;
            currentParagraph.LineSpacingRule = paragraph.LineSpacing.ToWordEnum();
        }
        /// <summary>
        /// Maps footnotes to range models that include their plain-text content controls. With a
        /// bookmark range, only footnotes in that range whose reference mark lies inside it are
        /// kept; without one, every footnote in the document is returned.
        /// </summary>
        public IEnumerable<JalsalixRange> GetFootnotes(string startBkmkText = null, string endBkmkText = null)
        {
            var jalsalixRangeList = new List<JalsalixRange>();
            var jalsalixRange = new JalsalixRange();
            Microsoft.Office.Interop.Word.Footnotes footnotesCol = null;
            var isBetweenBookmarks = false;
            var rangeBetweenBookmarks = GetRangeBetweenBookmarks(startBkmkText, endBkmkText);
            if (rangeBetweenBookmarks != null)
            {
                footnotesCol = rangeBetweenBookmarks.Footnotes;
                isBetweenBookmarks = true;
            }
            else
            {
                footnotesCol = document.Footnotes;
            }

            foreach (Footnote footnoteItem in footnotesCol)
            {
                if (!isBetweenBookmarks || (rangeBetweenBookmarks != null && footnoteItem.Reference.InRange(rangeBetweenBookmarks)))
                {
                    jalsalixRange = mapJalsalixRangeFromRange(footnoteItem.Range, Chunk.Location.Footnote, footnoteItem.Index, footnoteItem.Reference.Start, includeContentControls:true);
                    jalsalixRangeList.Add(jalsalixRange);
                }
            }

            return jalsalixRangeList;
        }
        /// <summary>
        /// Endnote counterpart of GetFootnotes, with the same bookmark filter and content-control
        /// listing.
        /// </summary>
        public IEnumerable<JalsalixRange> GetEndnotes(string startBkmkText = null, string endBkmkText = null)
        {
            var jalsalixRangeList = new List<JalsalixRange>();
            var jalsalixRange = new JalsalixRange();
            Microsoft.Office.Interop.Word.Endnotes endnotesCol = null;
            var isBetweenBookmarks = false;
            var rangeBetweenBookmarks = GetRangeBetweenBookmarks(startBkmkText, endBkmkText);
            if (rangeBetweenBookmarks != null)
            {
                endnotesCol = rangeBetweenBookmarks.Endnotes;
                isBetweenBookmarks = true;
            }
            else
            {
                endnotesCol = document.Endnotes;
            }


            foreach (Endnote endnoteItem in endnotesCol)
            {
                if (!isBetweenBookmarks || (rangeBetweenBookmarks != null && endnoteItem.Reference.InRange(rangeBetweenBookmarks)))
                {
                    jalsalixRange = mapJalsalixRangeFromRange(endnoteItem.Range, Chunk.Location.Endnote, endnoteItem.Index, endnoteItem.Reference.Start, includeContentControls: true);
                    jalsalixRangeList.Add(jalsalixRange);
                }
            }
            return jalsalixRangeList;
        }

        /// <summary>
        /// Snapshots a paragraph with its indents, bookmark names and plain-text content controls.
        /// A location other than Body is worked out again from the paragraph's story, and an index
        /// of 0 or less is looked up by note text. A body paragraph from a table of contents is cut
        /// at the end of its page-number field code.
        /// </summary>
        private JalsalixParagraph createParagraph(Paragraph paragraph, Chunk.Location location = Chunk.Location.Body, int index = -1, int referencePosition = 0)
        {
            location = location != Chunk.Location.Body ? getLocationFor(paragraph.Range) : location;
            index = index <= 0 ? getIndexFor(paragraph.Range, location) : index;
            var modifiedRange = getRangeWithoutTocPageNumber(document, paragraph.Range, location);
            var jalsalixRange = mapJalsalixRangeFromRange(modifiedRange, location, index, referencePosition, false, true, true);
            return new JalsalixParagraph
            {
                LeftIndent = (short)paragraph.LeftIndent,
                RightIndent = (short)paragraph.RightIndent,
                Range = jalsalixRange
            };
        }

        /// <summary>
        /// Makes a live paragraph entry. Here a Body location is the one worked out again from the
        /// paragraph's story, while a note location passed in is kept; an index of 0 or less is
        /// looked up by note text.
        /// </summary>
        private WordParagraph createWordParagraph(Paragraph paragraph, Chunk.Location location = Chunk.Location.Body, int index = -1, int referencePosition = 0)
        {
            location = location == Chunk.Location.Body ? getLocationFor(paragraph.Range) : location;
            index = index <= 0 ? getIndexFor(paragraph.Range, location) : index;
            var modifiedRange = getRangeWithoutTocPageNumber(document, paragraph.Range, location);
            return new WordParagraph
            {
                Location = location,
                LocationIndex = index,
                Range = modifiedRange,
                ReferencePosition = referencePosition
            };
        }

        /// <summary>
        /// For a body paragraph holding a table-of-contents PAGEREF field whose code lies wholly
        /// inside it, returns a new range from the paragraph start to the end of that field code,
        /// dropping the field's result and anything after it. For example, a paragraph at 300-360
        /// with a code at 340-355 becomes 300-355. Other paragraphs, and all note paragraphs, are
        /// returned unchanged.
        /// </summary>
        private Microsoft.Office.Interop.Word.Range getRangeWithoutTocPageNumber(Microsoft.Office.Interop.Word.Document document, Microsoft.Office.Interop.Word.Range range, Chunk.Location location)
        {
            if (location != Chunk.Location.Body)
            {
                return range;
            }

            Field pageRefField = null;
            foreach (Field field in range.Fields)
            {
                if (field.Type == WdFieldType.wdFieldPageRef &&
                    field.Code.Text.TrimStart().StartsWith(TocPageRefCodePrefix) &&
                    field.Code.Start >= range.Start &&
                    field.Code.End <= range.End)
                {
                    pageRefField = field;
                    break;
                }
            }

            if (pageRefField == null)
            {
                return range;
            }

            var rangeStart = range.Start;
            var rangeEnd = pageRefField.Code.End;
            return document.Range(rangeStart, rangeEnd);
        }
        /// <summary>
        /// Maps each table of contents with Location TOC, its one-based index, and the table's
        /// start as ReferencePosition.
        /// </summary>
        public IEnumerable<JalsalixRange> GetTableOfContents()
        {
            var chunks = new List<JalsalixRange>();

            // Word's collection is one-based, so the loop runs from 1 up to and including Count.
            for (int index = 1; index <= document.TablesOfContents.Count; index++)
            {
                var tableOfContent = document.TablesOfContents[index];
                var rng = getRange(tableOfContent.Range.Start, tableOfContent.Range.End, Chunk.Location.TOC, index);
                chunks.Add(mapJalsalixRangeFromRange(rng, Chunk.Location.TOC, index, tableOfContent.Range.Start));
            }

            return chunks;
        }

        /// <summary>
        /// Collects range hyperlinks with a non-blank address from the document's hyperlink
        /// collection, then from every footnote and every endnote, keeping each link's range model
        /// and address.
        /// </summary>
        public IEnumerable<JalsalixLink> GetTextHyperLinksFromDoc()
        {
            var links = new List<JalsalixLink>();

            foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in document.Hyperlinks)
            {
                if (hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                {
                    if (!string.IsNullOrWhiteSpace(hyperlink.Address))
                    {
                        links.Add(new JalsalixLink()
                        {
                            Range = GetJalsalixRangeFromHyperLink(hyperlink),
                            Url = hyperlink.Address
                        });
                    }

                }
            }

            foreach (Microsoft.Office.Interop.Word.Footnote footnote in document.Footnotes)
            {
                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in footnote.Range.Hyperlinks)
                {
                    if (hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                    {
                        if (!string.IsNullOrWhiteSpace(hyperlink.Address))
                        {
                            links.Add(new JalsalixLink()
                            {
                                Range = GetJalsalixRangeFromHyperLink(hyperlink),
                                Url = hyperlink.Address
                            });
                        }

                    }
                }
            }

            foreach (Microsoft.Office.Interop.Word.Endnote endnote in document.Endnotes)
            {
                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in endnote.Range.Hyperlinks)
                {
                    if (hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                    {
                        if (!string.IsNullOrWhiteSpace(hyperlink.Address))
                        {
                            links.Add(new JalsalixLink()
                            {
                                Range = GetJalsalixRangeFromHyperLink(hyperlink),
                                Url = hyperlink.Address
                            });
                        }

                    }
                }
            }


            return links;
        }


        /// <summary>
        /// Same as GetTextHyperLinksFromDoc, except that a link must also pass IsHyperlinkValid and
        /// its address must match regEx, ignoring case.
        /// </summary>
        public IEnumerable<JalsalixLink> GetTextHyperLinksByRegEx(string regEx)
        {
            var links = new List<JalsalixLink>();

            foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in document.Hyperlinks)
            {
                if (IsHyperlinkValid(hyperlink) && hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                {
                    if (!string.IsNullOrWhiteSpace(hyperlink.Address))
                    {
                        if (RegExCompare(regEx, hyperlink.Address))
                        {
                            links.Add(new JalsalixLink()
                            {
                                Range = GetJalsalixRangeFromHyperLink(hyperlink),
                                Url = hyperlink.Address
                            });
                        }

                    }

                }
            }
            foreach (Microsoft.Office.Interop.Word.Footnote footnote in document.Footnotes)
            {
                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in footnote.Range.Hyperlinks)
                {
                    if (IsHyperlinkValid(hyperlink) && hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                    {
                        if (!string.IsNullOrWhiteSpace(hyperlink.Address))
                        {
                            if (RegExCompare(regEx, hyperlink.Address))
                            {
                                links.Add(new JalsalixLink()
                                {
                                    Range = GetJalsalixRangeFromHyperLink(hyperlink),
                                    Url = hyperlink.Address
                                });
                            }

                        }

                    }
                }
            }


            foreach (Microsoft.Office.Interop.Word.Endnote endnote in document.Endnotes)
            {
                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in endnote.Range.Hyperlinks)
                {
                    if (IsHyperlinkValid(hyperlink) && hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                    {
                        if (!string.IsNullOrWhiteSpace(hyperlink.Address))
                        {
                            if (RegExCompare(regEx, hyperlink.Address))
                            {
                                links.Add(new JalsalixLink()
                                {
                                    Range = GetJalsalixRangeFromHyperLink(hyperlink),
                                    Url = hyperlink.Address
                                });
                            }

                        }

                    }
                }
            }

            return links;
        }

        /// <summary>
        /// A null link or one with an empty address is not valid, and an exception while reading
        /// the address also counts as not valid instead of propagating.
        /// </summary>
        bool IsHyperlinkValid(Microsoft.Office.Interop.Word.Hyperlink hyperlink)
        {
            bool isValid = true;
            try
            {
                if (hyperlink == null || hyperlink.Address == string.Empty)
                {
                    isValid = false;
                }
            }
            catch
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Returns the name of the first bookmark inside the link's range whose name contains
        /// "dabmci" or "FormatBmark", or an empty string. That name keys the underline cache shared
        /// by InsertLink and DeleteLink.
        /// </summary>
        private string getCitationBookmarkId(Microsoft.Office.Interop.Word.Hyperlink hyperlink)
        {
            if (hyperlink != null)
            {
                if (hyperlink.Range != null)
                {
                    if (hyperlink.Range.Bookmarks != null)
                    {
                        foreach (Bookmark bookmark in hyperlink.Range.Bookmarks)
                        {
                            if (!string.IsNullOrEmpty(bookmark.Name) && (bookmark.Name.Contains("dabmci") || bookmark.Name.Contains("FormatBmark")))
                            {
                                return bookmark.Name;
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Removes a hyperlink while keeping the text's own formatting. Italic, underline and bold
        /// runs are recorded first, with each underline run's style in a parallel list, because the
        /// link text's colour and underline are cleared after the deletion. When InsertLink cached
        /// underline runs for the link's citation bookmark, those replace the recorded underline
        /// runs and the cache entry is removed. The recorded runs are written back at the end.
        /// </summary>
        private void DeleteLink(Microsoft.Office.Interop.Word.Hyperlink hyperlink)
        {
            var savedHyperlinkFormattingSteps = GetFormattingSteps(hyperlink.Range, false).ToList();
            var savedUnderlineList = new List<JalsalixWordTextFormat>();
            foreach (FormattingStepWithRange formatStep in savedHyperlinkFormattingSteps)
            {
                JalsalixWordTextFormat textFormat = new JalsalixWordTextFormat();
                // A non-underline step still gets a format entry, so the two lists stay paired by
                // position for setFormatting.
                if (formatStep.FormattingToken.GetType() == typeof(UnderlineHtmlFormattingToken))
                {
                    textFormat.Underline = formatStep.WordRange.Underline;
                }
                savedUnderlineList.Add(textFormat);
            }

            string bookmarkId = getCitationBookmarkId(hyperlink);
            if (!string.IsNullOrEmpty(bookmarkId))
            {
                if (prevUnderlineFormattingSteps.TryGetValue(bookmarkId, out var formattingSteps) &&
                    prevUnderlineTextFormatSteps.TryGetValue(bookmarkId, out var textFormatSteps))
                {
                    // Both lists are filtered with matching conditions and extended with the
                    // cached pair, so steps and underline styles stay aligned index for index.
                    savedHyperlinkFormattingSteps = savedHyperlinkFormattingSteps.Where(step => step.FormattingToken.GetType() != typeof(UnderlineHtmlFormattingToken)).ToList();
                    savedUnderlineList = savedUnderlineList.Where(step => step.Underline == WdUnderline.wdUnderlineNone).ToList();

                    savedHyperlinkFormattingSteps.AddRange(formattingSteps);
                    savedUnderlineList.AddRange(textFormatSteps);
                    
                    prevUnderlineFormattingSteps.Remove(bookmarkId);
                    prevUnderlineTextFormatSteps.Remove(bookmarkId);
                }
            }

            // The link's range is taken before the link is deleted, since a deleted hyperlink has no
            // range to read.
            var linkRange = hyperlink.Range;
            hyperlink.Delete();

            // The former link text gets automatic colour and no underline, which the recorded runs
            // then partly put back.
            linkRange.Font.Color = WdColor.wdColorAutomatic;
            linkRange.Font.Underline = WdUnderline.wdUnderlineNone;

            setFormatting(savedHyperlinkFormattingSteps, savedUnderlineList);
        }

        /// <summary>
        /// Deletes every hyperlink in the range and returns the range read again after the
        /// deletions, in the same story with index 1. The links are copied to a list first because
        /// each deletion changes the range's hyperlink collection.
        /// </summary>
        public JalsalixRange DeleteTextHyperLinksByRange(JalsalixRange jalsalixRange)
        {
            var hyperLinksToSelect = new List<Microsoft.Office.Interop.Word.Hyperlink>();

            var hyperlinkToBeDeletedRange = getRange(jalsalixRange);

            foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in hyperlinkToBeDeletedRange.Hyperlinks)
            {
                hyperLinksToSelect.Add(hyperlink);
            }

            foreach (Hyperlink hyperlink in hyperLinksToSelect)
            {
                DeleteLink(hyperlink);
            }

            return mapJalsalixRangeFromRange(hyperlinkToBeDeletedRange, jalsalixRange.Location);
        }

        /// <summary>
        /// Deletes inline images in the range that carry a non-blank hyperlink, removing the link
        /// and then the image; no address pattern is applied here. Unverified-cite images, and
        /// images whose properties throw while being checked, go to DeleteUnverifiedCites, which
        /// deletes only those confirmed as unverified. The range is mapped again and returned
        /// afterwards.
        /// </summary>
        public JalsalixRange DeleteLinkedImagesByRange(JalsalixRange jalsalixRange)
        {
            Microsoft.Office.Interop.Word.Range range = getRange(jalsalixRange);

            var inlineShapes = range.InlineShapes;

            var linkedInlineShapes = new List<InlineShape>();
            var unverifiedInlineShapes = new List<InlineShape>();
            foreach (InlineShape img in inlineShapes)
            {
                try
                {
                    if (img.Hyperlink != null && !string.IsNullOrWhiteSpace(img.Hyperlink.Address))
                    {
                        linkedInlineShapes.Add(img);
                        continue;
                    }
                    else if (IsUnverifiedFlag(img))
                    {
                        unverifiedInlineShapes.Add(img);
                        continue;
                    }

                }
                catch
                {
                    unverifiedInlineShapes.Add(img);
                }


            }

            foreach (var inlineShape in linkedInlineShapes)
            {

                try
                {
                    inlineShape.Hyperlink.Delete();
                    inlineShape.Delete();
                }
                catch (Exception e)
                {
                    string strErrData = string.Empty;
                    if (inlineShape != null)
                        strErrData = "Hyperlink AltText:" + inlineShape.AlternativeText + " , Range:" + inlineShape.Range.Start.ToString() + ", " + inlineShape.Range.End.ToString();
                    logger.LogError("WordDomOperations.DeleteRangeInlineShapes", string.Format(CultureInfo.InvariantCulture, "Failed Delete from Inline Shape (flag): {0}", strErrData), inlineShape, e);
                }
            }

            if (unverifiedInlineShapes.Count > 0)
            {
                DeleteUnverifiedCites(unverifiedInlineShapes);
            }


            return mapJalsalixRangeFromRange(range, jalsalixRange.Location);
        }

        /// <summary>
        /// Deletes hyperlinks whose address matches regEx ignoring case, in endnotes, then
        /// footnotes, then the document's hyperlink collection, gathering each group's links before
        /// deleting them. With keepUnderline the underline cache is emptied first, so DeleteLink
        /// restores only the underlines it records itself. A failure on one link is logged with its
        /// target and position, and the rest continue.
        /// </summary>
        public List<JalsalixRange> DeleteTextHyperLinksByRegEx(string regEx, bool keepUnderline = false)
        {
            if (keepUnderline)
            {
                prevUnderlineFormattingSteps.Clear();
                prevUnderlineTextFormatSteps.Clear();
            }

            var ranges = new List<JalsalixRange>();
            foreach (Endnote en in document.Endnotes)
            {
                var hyperLinksToSelect = new List<Microsoft.Office.Interop.Word.Hyperlink>();
                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in en.Range.Hyperlinks)
                {
                    if (IsHyperlinkValid(hyperlink) && !string.IsNullOrWhiteSpace(hyperlink.Address))
                        if (RegExCompare(regEx, hyperlink.Address))
                        {
                            if (hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                            {
                                hyperLinksToSelect.Add(hyperlink);
                            }
                        }
                }

                foreach (Hyperlink hyperlink in hyperLinksToSelect)
                {
                    try
                    {
                        DeleteLink(hyperlink);
                        ranges.Add(mapJalsalixRangeFromRange(hyperlink.Range, Chunk.Location.Endnote, en.Index));
                    }
                    catch (Exception e)
                    {
                        string strErrData = string.Empty;
                        if (hyperlink != null)
                            strErrData = "Hyperlink Target:" + hyperlink.Target + " , Range:" + hyperlink.Range.Start.ToString() + ", " + hyperlink.Range.End.ToString();
                        logger.LogError("WordDomOperations.DeleteTextHyperLinksByRegEx", string.Format(CultureInfo.InvariantCulture, "Failed Delete from Endnotes: {0}", strErrData), hyperlink, e);
                    }
                }
            }

            foreach (Microsoft.Office.Interop.Word.Footnote footnote in document.Footnotes)
            {
                var hyperLinksToSelectFn = new List<Microsoft.Office.Interop.Word.Hyperlink>();
                foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in footnote.Range.Hyperlinks)
                {
                    if (IsHyperlinkValid(hyperlink) && !string.IsNullOrWhiteSpace(hyperlink.Address))
                        if (RegExCompare(regEx, hyperlink.Address))
                        {
                            if (hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                            {
                                hyperLinksToSelectFn.Add(hyperlink);
                            }
                        }
                }

                foreach (Hyperlink hyperlink in hyperLinksToSelectFn)
                {
                    try
                    {
                        DeleteLink(hyperlink);
                        ranges.Add(mapJalsalixRangeFromRange(hyperlink.Range, Chunk.Location.Footnote, footnote.Index));
                    }
                    catch (Exception e)
                    {
                        string strErrData = string.Empty;
                        if (hyperlink != null)
                            strErrData = "Hyperlink Target:" + hyperlink.Target + " , Range:" + hyperlink.Range.Start.ToString() + ", " + hyperlink.Range.End.ToString();
                        logger.LogError("WordDomOperations.DeleteTextHyperLinksByRegEx", string.Format(CultureInfo.InvariantCulture, "Failed Delete from Footnotes: {0}", strErrData), hyperlink, e);
                    }
                }
            }

            var hyperLinksToSelectBody = new List<Microsoft.Office.Interop.Word.Hyperlink>();
            foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in document.Hyperlinks)
            {
                if (IsHyperlinkValid(hyperlink) && !string.IsNullOrWhiteSpace(hyperlink.Address))
                    if (RegExCompare(regEx, hyperlink.Address))
                    {
                        if (hyperlink.Type == Microsoft.Office.Interop.Word.WdHyperlinkType.wdHyperlinkRange)
                        {
                            hyperLinksToSelectBody.Add(hyperlink);
                        }
                    }

            }

            foreach (Microsoft.Office.Interop.Word.Hyperlink hyperlink in hyperLinksToSelectBody)
            {
                try
                {
                    DeleteLink(hyperlink);
                    ranges.Add(mapJalsalixRangeFromRange(hyperlink.Range, Chunk.Location.Body));
                }
                catch (Exception e)
                {
                    string strErrData = string.Empty;
                    if (hyperlink != null)
                        strErrData = "Hyperlink Target:" + hyperlink.Target + " , Range:" + hyperlink.Range.Start.ToString() + ", " + hyperlink.Range.End.ToString();
                    logger.LogError("WordDomOperations.DeleteTextHyperLinksByRegEx", string.Format(CultureInfo.InvariantCulture, "Failed Delete from body: {0}", strErrData), hyperlink, e);
                }
            }
            return ranges;
        }

        /// <summary>
        /// Links the range to url, which also becomes the screen tip. Existing links in the range
        /// are removed first through DeleteLink. The text's italic, underline, bold and small-caps
        /// runs are recorded before the link is added and written back afterwards. With
        /// keepUnderline, the whole range's underline is cleared and only the recorded underline
        /// runs come back; without it, the recorded underline runs are also cached under the
        /// citation bookmark name for DeleteLink.
        /// </summary>
        public void InsertLink(JalsalixRange jalsalixRange, string url, bool keepUnderline = true)
        {
            Microsoft.Office.Interop.Word.Range range = getRange(jalsalixRange.Start, jalsalixRange.End, jalsalixRange.Location, jalsalixRange.LocationIndex);

            //delete any existing link
            if (range.Hyperlinks.Count > 0)
            {
                // The links are copied to a list before deletion because each DeleteLink changes
                // the range's hyperlink collection.
                foreach (Hyperlink hyperLinkToDelete in range.Hyperlinks.Cast<Hyperlink>().ToList())
                {
                    DeleteLink(hyperLinkToDelete);
                }
            }

            var highlightAndURLSteps = GetFormattingSteps(range);
            var savedUnderlineList = new List<JalsalixWordTextFormat>();
            foreach (FormattingStepWithRange step in highlightAndURLSteps)
            {
                JalsalixWordTextFormat textFormat = new JalsalixWordTextFormat();
                if (step.FormattingToken.GetType() == typeof(UnderlineHtmlFormattingToken))
                {
                    textFormat.Underline = step.WordRange.Underline;
                }
                savedUnderlineList.Add(textFormat);
            }

            object address = url;
            object missing = System.Reflection.Missing.Value;
            object screenTip = address;
            // The hyperlink goes over the whole range, with no sub-address, display text or target
            // given.
            var hyperlink = document.Hyperlinks.Add(range, ref address, ref missing, ref screenTip, ref missing, ref missing);
            if (keepUnderline)
            {
                range.Font.Underline = WdUnderline.wdUnderlineNone;
            }

            setFormatting(highlightAndURLSteps, savedUnderlineList);

            if (!keepUnderline)
            {
                // cache formatting steps some place and restore them in delete link
                var citationBookmarkId = getCitationBookmarkId(hyperlink);
                // The cache is written only when the new link holds a citation bookmark, and a
                // later InsertLink for the same bookmark overwrites the entry.
                if (!string.IsNullOrEmpty(citationBookmarkId))
                {
                    prevUnderlineFormattingSteps[citationBookmarkId] = highlightAndURLSteps.Where(step => step.FormattingToken.GetType() == typeof(UnderlineHtmlFormattingToken)).ToList();
                    prevUnderlineTextFormatSteps[citationBookmarkId] = savedUnderlineList.Where(step => step.Underline != WdUnderline.wdUnderlineNone).ToList();
                }
            }
        }

        /// <summary>
        /// Writes recorded runs back to their live ranges: bold, italic and small caps take the
        /// Formatted() value of their current setting, and underline takes the style recorded at
        /// the same index in stepsOriginalUnderlineList, which must be at least as long as the
        /// steps.
        /// </summary>
        private void setFormatting(IEnumerable<FormattingStepWithRange> formattingSteps, List<JalsalixWordTextFormat> stepsOriginalUnderlineList)
        {
            var steps = formattingSteps.ToList();
            for (int i = 0; i < steps.Count(); i++)
            {
                if (steps[i].FormattingToken.GetType() == typeof(BoldHtmlFormattingToken))
                {
                    steps[i].WordRange.Bold = steps[i].WordRange.Bold.Formatted();
                }
                if (steps[i].FormattingToken.GetType() == typeof(ItalicHtmlFormattingToken))
                {
                    var formatted = steps[i].WordRange.Italic.Formatted();
                    steps[i].WordRange.Italic = formatted;
                }
                if (steps[i].FormattingToken.GetType() == typeof(UnderlineHtmlFormattingToken))
                {
                    steps[i].WordRange.Underline = stepsOriginalUnderlineList[i].Underline;
                }
                if (steps[i].FormattingToken.GetType() == typeof(SmallCapsHtmlFormattingToken))
                {
                    steps[i].WordRange.Font.SmallCaps = steps[i].WordRange.Font.SmallCaps.Formatted();
                }
            }

        }

        /// <summary>
        /// Inserts each link in turn with keepUnderline set, so the text keeps its own underlining.
        /// </summary>
        public void InsertLinks(IEnumerable<JalsalixLink> links)
        {
            foreach (var link in links)
            {
                InsertLink(link.Range, link.Url, true);
            }
        }

        /// <summary>
        /// Returns a started Task that, for each item in order, inserts the item's KmFlag, then its
        /// link, then its flags. Each insertion is wrapped so a failure is logged with the item's
        /// data and the next insertion still runs. A link's text is searched backward from the end
        /// of its captured range widened by one character on each side; when the text is not found,
        /// the widened range is linked instead and a warning is logged. flagsLinkData is enumerated
        /// twice, so it must yield the same items both times.
        /// </summary>
        public System.Threading.Tasks.Task InsertMultipleFlagsAndALink(IEnumerable<FlagsLinkData> flagsLinkData, bool insertSpaceAfterFlag, bool keepUnderline, bool useNewUKFlags)
        {
            var task = new System.Threading.Tasks.Task(() =>
            {
                // Flags are 0.19 inch square with useNewUKFlags and otherwise use the sizes in
                // Constants; both are converted to points for Word.
                var imgHeight = useNewUKFlags ? 0.19f : Constants.IMAGE_HEIGHT_INCHES;
                var imgWidth = useNewUKFlags ? 0.19f : Constants.IMAGE_WIDTH_INCHES;

                // Live link ranges are captured before any flag is inserted, because Word ranges
                // move with inserted content while stored positions would not. index below walks
                // this list, one entry for each link, whether or not it goes in.
                var flagJalsalixLinkRanges = new List<Microsoft.Office.Interop.Word.Range>();
                StringBuilder logData = new StringBuilder();
                logData.Append(FlagLinkPair.Format(null, true));
                foreach (var item in flagsLinkData)
                {
                    logData.Append(FlagsLinkData.Format(item));
                    if (item.Link is not null)
                        flagJalsalixLinkRanges.Add(getRange(item.Link.Range));
                }
                LoggerFactory.GetLogger().LogDebug("Jalsalix.DocumentShim.Word.WordDomOperations.InsertMultipleFlagsAndALink", logData.ToString());

                int index = 0;
                foreach (var item in flagsLinkData)
                {
                    if (item.KmFlag is not null)
                    {
                        try
                        {
                            // The KmFlag is inserted collapsed to the end, with the first boolean
                            // set and no trailing space.
                            InsertFlagImage(item.KmFlag, WdCollapseDirection.wdCollapseEnd, application.InchesToPoints(imgWidth), application.InchesToPoints(imgHeight), true, false);
                        }
                        catch (System.Exception e)
                        {
                            string strErrData = "Unexpected error while inserting the KM Flag.\n";
                            strErrData += FlagsLinkData.Format(item,true);
                            LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.Word.WordDomOperations.InsertMultipleFlagsAndALink", strErrData, e);
                        }
                    }
                    if (item.Link is not null)
                    {
                        try
                        {
                            // index advances only for items that have a link, matching the list
                            // built above, which holds one range for each link.
                            var rangeWithFormatting = flagJalsalixLinkRanges[index++];
                            var origMode = new JalsalixTextRetrievalMode();
                            origMode.IncludeFieldCodes = rangeWithFormatting.TextRetrievalMode.IncludeFieldCodes;
                            origMode.IncludeHiddenText = rangeWithFormatting.TextRetrievalMode.IncludeHiddenText;
                            setTextRetrievalMode(rangeWithFormatting, false);
                            var linkMatchedRange = mapJalsalixRangeFromRange(rangeWithFormatting, item.Range.Location, item.Range.LocationIndex, item.Range.ReferencePosition);
                            // Widens by one character on each side within the document, so 120-130
                            // becomes 119-131; at position 0 or at the document's end that side
                            // stays as it is.
                            if (linkMatchedRange.Start > 0)
                            {
                                linkMatchedRange.Start -= 1;
                            }
                            if (linkMatchedRange.End < document.Content.End)
                            {
                                linkMatchedRange.End += 1;
                            }
                            var selectedMatchedRange = this.SelectText(item.Range.Text, linkMatchedRange, false);
                            // With no match, the widened range is linked as it stands.
                            InsertLink(selectedMatchedRange ?? linkMatchedRange, item.Link.Url, keepUnderline);
                            if (selectedMatchedRange == null)
                            {
                                string strErrData = "Failed to link a citation because we couldn't find the matching text.\n";
                                strErrData += FlagsLinkData.Format(item, true);
                                LoggerFactory.GetLogger().LogWarn("Jalsalix.DocumentShim.Word.WordDomOperations.InsertMultipleFlagsAndALink", strErrData);
                            }

                            setTextRetrievalMode(rangeWithFormatting, origMode);
                        }
                        catch (System.Exception e)
                        {
                            string strErrData = "Unexpected error while inserting the Link.\n";
                            strErrData += FlagsLinkData.Format(item, true);
                            LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.Word.WordDomOperations.InsertMultipleFlagsAndALink", strErrData, e);
                        }
                    }

                    if (item.Flags is not null && item.Flags.Count > 0)
                    {
                        try
                        {
                            int count = item.Flags.Count;
                            // Flags are inserted from the last to the first, each collapsed to the
                            // start; only the first call, for the last flag, receives
                            // insertSpaceAfterFlag.
                            for (int i = count - 1; i >= 0; i--)
                            {
                                InsertFlagImage(item.Flags[i], WdCollapseDirection.wdCollapseStart, application.InchesToPoints(imgWidth), application.InchesToPoints(imgHeight), false, i == count - 1 ? insertSpaceAfterFlag : false);
                            }
                        }
                        catch (System.Exception e)
                        {
                            string strErrData = "Unexpected error while inserting the KeyCite Flag.\n";
                            strErrData += FlagsLinkData.Format(item, true);
                            LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.Word.WordDomOperations.InsertMultipleFlagsAndALink", strErrData, e);
                        }
                    }
                } // foreach
            });
            task.Start();
            return task;
        }


        /// <summary>
        /// Same flow as InsertMultipleFlagsAndALink for flag-link pairs that carry a single flag,
        /// except that the link text is searched forward and a missing match is logged as an error.
        /// </summary>
        public System.Threading.Tasks.Task InsertFlagsAndLinks(IEnumerable<FlagLinkPair> flagLinkPairs, bool insertSpaceAfterFlag, bool keepUnderline, bool useNewUKFlags)
        {
            var task = new System.Threading.Tasks.Task(() =>
            {
                var imgHeight = useNewUKFlags ? 0.19f : Constants.IMAGE_HEIGHT_INCHES;
                var imgWidth = useNewUKFlags ? 0.19f : Constants.IMAGE_WIDTH_INCHES;

                var flagJalsalixLinkRanges = new List<Microsoft.Office.Interop.Word.Range>();
                StringBuilder logData = new StringBuilder();
                logData.Append(FlagLinkPair.Format(null, true));
                foreach (var item in flagLinkPairs)
                {
                    logData.Append(FlagLinkPair.Format(item));
                    if (item.Link is not null)
                        flagJalsalixLinkRanges.Add(getRange(item.Link.Range));
                }
                logger.LogDebug("Jalsalix.DocumentShim.Word.WordDomOperations.InsertFlagsAndLinks", logData.ToString());

                int index = 0;
                foreach (var item in flagLinkPairs)
                {
                    if (item.KmFlag is not null)
                    {
                        try
                        {
                            InsertFlagImage(item.KmFlag, WdCollapseDirection.wdCollapseEnd, application.InchesToPoints(imgWidth), application.InchesToPoints(imgHeight), true, false);
                        }
                        catch (System.Exception e)
                        {
                            string strErrData = "Unexpected error while inserting the KM Flag.\n";
                            strErrData += FlagLinkPair.Format(item, true);
                            logger.LogError("Jalsalix.DocumentShim.Word.WordDomOperations.InsertFlagsAndLinks", strErrData, e);
                        }
                    }
                    if (item.Link is not null)
                    {
                        try
                        {
                            var rangeWithFormatting = flagJalsalixLinkRanges[index++];
                            var origMode = new JalsalixTextRetrievalMode();
                            origMode.IncludeFieldCodes = rangeWithFormatting.TextRetrievalMode.IncludeFieldCodes;
                            origMode.IncludeHiddenText = rangeWithFormatting.TextRetrievalMode.IncludeHiddenText;
                            setTextRetrievalMode(rangeWithFormatting, false);
                            var linkMatchedRange = mapJalsalixRangeFromRange(rangeWithFormatting, item.Range.Location, item.Range.LocationIndex, item.Range.ReferencePosition);
                            if (linkMatchedRange.Start > 0)
                            {
                                linkMatchedRange.Start -= 1;
                            }
                            if (linkMatchedRange.End < document.Content.End)
                            {
                                linkMatchedRange.End += 1;
                            }
                            var selectedMatchedRange = this.SelectText(item.Range.Text, linkMatchedRange);
                            InsertLink(selectedMatchedRange ?? linkMatchedRange, item.Link.Url, keepUnderline);
                            if (selectedMatchedRange == null)
                            {
                                string strErrData = "Failed to link a citation because we couldn't find the matching text.\n";
                                strErrData += FlagLinkPair.Format(item, true);
                                logger.LogError("Jalsalix.DocumentShim.Word.WordDomOperations.InsertFlagsAndLinks", strErrData);
                            }

                            setTextRetrievalMode(rangeWithFormatting, origMode);
                        }
                        catch (System.Exception e)
                        {
                            string strErrData = "Unexpected error while inserting the Link.\n";
                            strErrData += FlagLinkPair.Format(item, true);
                            logger.LogError("Jalsalix.DocumentShim.Word.WordDomOperations.InsertFlagsAndLinks", strErrData, e);
                        }
                    }
                    if (item.Flag is not null)
                    {
                        try
                        {
                            InsertFlagImage(item.Flag, WdCollapseDirection.wdCollapseStart, application.InchesToPoints(imgWidth), application.InchesToPoints(imgHeight), false, insertSpaceAfterFlag);
                        }
                        catch (System.Exception e)
                        {
                            string strErrData = "Unexpected error while inserting the KeyCite Flag.\n";
                            strErrData += FlagLinkPair.Format(item, true);
                            logger.LogError("Jalsalix.DocumentShim.Word.WordDomOperations.InsertFlagsAndLinks", strErrData, e);
                        }
                    }
                } // foreach
            });
            task.Start();
            return task;
        }

        /// <summary>
        /// Saves the image from the URL through ImageManager and returns the local path, or the URL
        /// itself when no path comes back.
        /// </summary>
        private static string TrySavingImageFromUrl(string imageUrl)
        {
            IImageManager imgMgr = new ImageManager();
            var strImagePath = imgMgr.SaveImageFromURL(imageUrl);
            if (string.IsNullOrWhiteSpace(strImagePath))
            {
                strImagePath = imageUrl;
            }
            return strImagePath;
        }

        /// <summary>
        /// Builds a new case-insensitive Regex on every call and reports whether it matches
        /// anywhere in input; an invalid pattern throws ArgumentException.
        /// </summary>
        private bool RegExCompare(string regEx, string input)
        {
            var re = new System.Text.RegularExpressions.Regex(regEx, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            re.Matches(input);
            return re.IsMatch(input);
        }

        /// <summary>
        /// Maps a hyperlink's range with its page, font and formatting. Footnote and endnote links
        /// find their note as the first note whose text contains the link text; LocationIndex stays
        /// -1 for main-text links, unmatched note links and other stories, and other stories are
        /// reported as Body. Bold and Italic become true for any nonzero value, mixed formatting
        /// included.
        /// </summary>
        private JalsalixRange GetJalsalixRangeFromHyperLink(Hyperlink hyperlink)
        {
            int locationIndex = -1;
            Chunk.Location location;
            switch (hyperlink.Range.StoryType)
            {
                case WdStoryType.wdFootnotesStory:
                    location = Chunk.Location.Footnote;
                    foreach (Footnote footnote in document.Footnotes)
                    {
                        if (footnote.Range.Text != null && footnote.Range.Text.Contains(hyperlink.Range.Text))
                        {
                            locationIndex = footnote.Index;
                            break;
                        }
                    }
                    break;
                case WdStoryType.wdMainTextStory:
                    location = Chunk.Location.Body;
                    break;
                case WdStoryType.wdEndnotesStory:
                    location = Chunk.Location.Endnote;
                    foreach (Endnote endnote in document.Endnotes)
                    {
                        if (endnote.Range.Text != null && endnote.Range.Text.Contains(hyperlink.Range.Text))
                        {
                            locationIndex = endnote.Index;
                            break;
                        }
                    }
                    break;
                default:
                    location = Chunk.Location.Body;
                    break;
            }

            // A mixed range reports an empty font name or a size at or above wdUndefined, so the
            // first character's font is used instead.
            var fontName = hyperlink.Range.Font.Name == "" ? hyperlink.Range.Characters.First.Font.Name : hyperlink.Range.Font.Name;
            float fontSize = hyperlink.Range.Font.Size >= (int)WdConstants.wdUndefined ? hyperlink.Range.Characters.First.Font.Size : hyperlink.Range.Font.Size;
            int page = hyperlink.Range.get_Information(WdInformation.wdActiveEndPageNumber);
            return new JalsalixRange
            {
                Start = hyperlink.Range.Start,
                End = hyperlink.Range.End,
                Text = hyperlink.Range.Text ?? string.Empty,
                Location = location,
                LocationIndex = locationIndex,
                Bold = Convert.ToBoolean(hyperlink.Range.Bold),
                Italic = Convert.ToBoolean(hyperlink.Range.Italic),
                Underline = JalsalixModelExtensions.ToJalsalixUnderline(hyperlink.Range.Underline),
                FontName = fontName,
                FontSize = fontSize,
                FontColor = hyperlink.Range.Font.Color.ToString(),
                Page = page
            };
        }

        /// <summary>
        /// Deletes the whole range of the paragraph model; with Unit and Count missing,
        /// Range.Delete removes the range's content.
        /// </summary>
        public void DeleteParagraph(JalsalixParagraph jalsalixParagraph)
        {
            var paragraph = getRange(jalsalixParagraph.Range);

            object start = Missing.Value;
            object end = Missing.Value;
            paragraph.Delete(ref start, ref end);
        }

        /// <summary>
        /// Maps each paragraph touching the range, each reported in the given location with index
        /// 1, whatever the model's own note index is.
        /// </summary>
        public JalsalixParagraphs GetParagraphsForRange(JalsalixRange jalsalixRange, Chunk.Location location = Chunk.Location.Body)
        {
            JalsalixParagraphs jalsalixParagraphs = new JalsalixParagraphs();

            var range = getRange(jalsalixRange);
            var paragraphs = range.Paragraphs;
            foreach (Paragraph p in paragraphs)
            {
                jalsalixParagraphs.Add(new JalsalixParagraph { Range = mapJalsalixRangeFromRange(p.Range, location) });
            }



            return jalsalixParagraphs;
        }

        /// <summary>
        /// Puts the cursor at the end of the paragraph with the given one-based index, just after
        /// its paragraph mark. Errors, such as an index out of range, are logged and rethrown.
        /// </summary>
        public void SetCursorAfterParagraph(int paragraphIndex)
        {
            logger.LogInfo("WordDomOperations.SetCursorAfterParagraph_Start", $"paragraphIndex: {paragraphIndex}");
            try
            {
                Microsoft.Office.Interop.Word.Range foundRange = document.Paragraphs[paragraphIndex].Range;

                foundRange.Collapse(WordEnumObjects.CollapseToEnd);
                foundRange.Select();
            }
            catch (Exception ex)
            {
                logger.LogError(ex.Message.ToString(), ex);
                throw;
            }

            logger.LogInfo("WordDomOperations.SetCursorAfterParagraph_End", "Completed");
        }

        /// <summary>
        /// Public form of the search, always searching forward.
        /// </summary>
        public JalsalixRange SelectText(string textToFind, JalsalixRange jalsalixRangeToSearch = null)
        {
            return SelectText(textToFind, jalsalixRangeToSearch, true);
        }

        /// <summary>
        /// Finds textToFind in the search range, or in the whole main text when none is given,
        /// selects the match and returns it mapped. Long text is searched in pieces of at most 254
        /// characters, so 600 characters go as 254, 254 and 92, and the match runs from the first
        /// piece's start to the last piece's end. Matching ignores case, and a backward search
        /// wraps with wdFindContinue. Returns null if any piece cannot be found in order within the
        /// range.
        /// </summary>
        private JalsalixRange SelectText(string textToFind, JalsalixRange jalsalixRangeToSearch, bool isForward)
        {
            logger.LogInfo("WordDomOperations.SelectText_Start", textToFind);
            object missingValue = System.Reflection.Missing.Value;
            object matchCase = false;
            object forward = isForward;
            object wrap = isForward ? missingValue : (object)WdFindWrap.wdFindContinue;
            Microsoft.Office.Interop.Word.Range range = null;
            if (jalsalixRangeToSearch == null)
            {
                range = document.Content;
            }
            else
            {
                range = getRange(jalsalixRangeToSearch);
                // The search range has field codes and hidden text switched off and is selected
                // before any piece is searched.
                setTextRetrievalMode(range, false);
                range.Select();
            }

            range.Find.ClearFormatting();

            int textLengthCounter = 0;
            int foundRangeStart = 0;
            int foundRangeEnd = 0;
            bool isFirstFound = true;

            while (textToFind.Length > textLengthCounter)
            {
                // Each piece searches a fresh copy of the whole search range, so a later piece may
                // first land before the previous piece; the loop below then searches again from
                // there.
                Microsoft.Office.Interop.Word.Range tmpRange = range.Duplicate;
                int lengthToCheck = textToFind.Length - textLengthCounter < 254 ? textToFind.Length - textLengthCounter : 254;
                object findText = textToFind.Substring(textLengthCounter, lengthToCheck);
                textLengthCounter += lengthToCheck;

                bool isFound = tmpRange.Find.Execute(ref findText, ref matchCase, ref missingValue, ref missingValue,
                    ref missingValue, ref missingValue, ref forward, ref wrap, ref missingValue,
                    ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                    ref missingValue);
                if (!isFound)
                {
                    return null;
                }
                // A later piece that is found before the end of the previous piece is searched
                // again, until it is found after it; a piece found past the range gives null.
                if (foundRangeEnd != 0)
                {
                    // While the match starts before the previous piece's end, Find runs again from
                    // the current match; once the match starts at or past the range end, or
                    // nothing more is found, the search returns null.
                    while (tmpRange.Start < foundRangeEnd)
                    {
                        if (tmpRange.Start >= range.End)
                        {
                            return null;
                        }
                        isFound = tmpRange.Find.Execute(ref findText, ref matchCase, ref missingValue, ref missingValue,
                            ref missingValue, ref missingValue, ref forward, ref wrap, ref missingValue,
                            ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                            ref missingValue);
                        if (!isFound)
                        {
                            return null;
                        }
                    }
                }

                // The first piece fixes the start of the result, and each piece moves its end.
                if (isFirstFound)
                {
                    foundRangeStart = tmpRange.Start;
                }
                foundRangeEnd = tmpRange.End;
                isFirstFound = false;
            }

            var searchLocation = jalsalixRangeToSearch == null ? Chunk.Location.Body : jalsalixRangeToSearch.Location;
            var searchLocationIndex = jalsalixRangeToSearch == null ? 1 : jalsalixRangeToSearch.LocationIndex;
            // The result is rebuilt in the search range's story and note, selected, and mapped
            // with a location worked out from the match itself and index 1.
            var currentRange = getRange(foundRangeStart, foundRangeEnd, searchLocation, searchLocationIndex);
            currentRange.Select();
            JalsalixRange newJalsalixRange = mapJalsalixRangeFromRange(currentRange, getLocationFor(currentRange));

            // The search range's retrieval settings are set to follow the window view again before
            // the result is returned.
            setTextRetrievalMode(range, getTextRetrievalMode());
            logger.LogInfo("WordDomOperations.SelectText_End", $"New range is being returned. Range.Text: {newJalsalixRange.Text}");
            return newJalsalixRange;
        }

        /// <summary>
        /// Collapses the application's selection to its end and selects the result, leaving an
        /// insertion point.
        /// </summary>
        public void CollapseSelection()
        {
            Microsoft.Office.Interop.Word.Selection selection = application.Selection;

            object direction = WordEnumObjects.CollapseToEnd;

            selection.Collapse(ref direction);
            selection.Select();
        }
        /// <summary>
        /// Lists images from the main document's inline shapes, then every endnote, then every
        /// footnote, that are linked with an address matching regEx, are unverified-cite images, or
        /// have alternative text found in otherNonLinkedImages.
        /// </summary>
        public IEnumerable<LinkedImage> GetLinkedImagesByRegEx(string regEx, string imageFilePath, List<string> otherNonLinkedImages)
        {
            var flags = new List<LinkedImage>();

            var doc = document;
            flags.AddRange(GetInlineShapes(regEx, doc.InlineShapes, otherNonLinkedImages));

            foreach (Microsoft.Office.Interop.Word.Endnote endnote in doc.Endnotes)
            {
                flags.AddRange(GetInlineShapes(regEx, endnote.Range.InlineShapes, otherNonLinkedImages));
            }

            foreach (Microsoft.Office.Interop.Word.Footnote fn in doc.Footnotes)
            {
                flags.AddRange(GetInlineShapes(regEx, fn.Range.InlineShapes, otherNonLinkedImages));
            }

            return flags;
        }

        /// <summary>
        /// Pairs each text link with an image that ends exactly one position before the link starts
        /// in the same story, so a link starting at 120 pairs with an image ending at 119. Images
        /// come from the application's active document, which may differ from this instance's
        /// document. The first matching image is used, and links with none keep a null Flag.
        /// </summary>
        public IEnumerable<FlagLinkPair> GetLinkedImagesAndMatchWithTextLinks(IEnumerable<JalsalixLink> links, string imageRegEx, string imageFilePath, List<string> otherNonLinkedImages)
        {
            var linkFlagPairs = new List<FlagLinkPair>();

            foreach (var link in links)
            {
                linkFlagPairs.Add(new FlagLinkPair { Link = link });
            }

            var doc = application.ActiveDocument;
            var inlineShapeList = new List<LinkedImageWithRange>();
            inlineShapeList.AddRange(GetInlineShapesWithRange(imageRegEx, doc.InlineShapes, otherNonLinkedImages, Chunk.Location.Body));

            foreach (Microsoft.Office.Interop.Word.Endnote endnote in doc.Endnotes)
            {
                inlineShapeList.AddRange(GetInlineShapesWithRange(imageRegEx, endnote.Range.InlineShapes, otherNonLinkedImages, Chunk.Location.Endnote));
            }

            foreach (Microsoft.Office.Interop.Word.Footnote fn in doc.Footnotes)
            {
                inlineShapeList.AddRange(GetInlineShapesWithRange(imageRegEx, fn.Range.InlineShapes, otherNonLinkedImages, Chunk.Location.Footnote));
            }

            foreach (var pair in linkFlagPairs)
            {
                foreach (var inlineShape in inlineShapeList)
                {
                    if (inlineShape.Range.Location == pair.Link.Range.Location &&
                        inlineShape.Range.End < pair.Link.Range.Start && inlineShape.Range.End > pair.Link.Range.Start - 2)
                    {
                        pair.Flag = inlineShape.LinkedImage;
                        break;
                    }
                }
            }

            return linkFlagPairs;
        }

        /// <summary>
        /// Deletes matching images in endnotes, then footnotes, then the main document, following
        /// DeleteRangeInlineShapes for each collection.
        /// </summary>
        public void DeleteLinkedImagesByRegEx(string regEx, string imageFilePath, List<string> otherNonLinkedImagesToDelete)
        {
            var doc = document;
            foreach (Microsoft.Office.Interop.Word.Endnote endnote in doc.Endnotes)
            {
                DeleteRangeInlineShapes(regEx, endnote.Range.InlineShapes, otherNonLinkedImagesToDelete);
            }

            foreach (Microsoft.Office.Interop.Word.Footnote footnote in doc.Footnotes)
            {
                DeleteRangeInlineShapes(regEx, footnote.Range.InlineShapes, otherNonLinkedImagesToDelete);
            }

            DeleteRangeInlineShapes(regEx, doc.InlineShapes, otherNonLinkedImagesToDelete);
        }

        /// <summary>
        /// Deletes main-document images whose alternative text contains any of the given strings,
        /// leaving surrounding spaces in place.
        /// </summary>
        public void DeleteNonLinkedImages(List<string> images)
        {
            var inlineShapesToDelete = new List<InlineShape>();

            foreach (InlineShape image in document.InlineShapes)
            {
                if (!string.IsNullOrEmpty(image.AlternativeText) && images.FirstOrDefault(x => image.AlternativeText.Contains(x)) != null)
                {
                    inlineShapesToDelete.Add(image);
                }
            }
            DeleteOtherNonLinkedImages(inlineShapesToDelete, false);
        }

        /// <summary>
        /// Deletes each image only after confirming it is an unverified cite: it is selected and
        /// deleted, and the selection is expanded by one character; when that character is
        /// whitespace and deleteSpaces is set, it is deleted too. Failures are logged for each
        /// image, and the rest continue.
        /// </summary>
        private void DeleteUnverifiedCites(List<InlineShape> inlineShapes, bool deleteSpaces = true)
        {
            foreach (InlineShape inlineShape in inlineShapes)
            {
                try
                {
                    if (IsUnverifiedFlag(inlineShape))
                    {
                        var tempRange = inlineShape.Range;
                        tempRange.Select();
                        inlineShape.Delete();
                        application.Selection.Expand(WdUnits.wdCharacter);
                        if (string.IsNullOrWhiteSpace(application.Selection.Text) & deleteSpaces)
                        {
                            //Deletes spaces left behind if they exist
                            application.Selection.Delete(WdUnits.wdCharacter, Missing.Value);
                        }
                    }
                }
                catch (Exception e)
                {

                    string strErrData = string.Empty;
                    if (inlineShape != null)
                        strErrData = "Image Range:" + inlineShape.Range.Start.ToString() + ", " + inlineShape.Range.End.ToString();
                    logger.LogError("WordDomOperations.DeleteUnverifiedCites", string.Format(CultureInfo.InvariantCulture, "Failed to delete unverified flag: {0}", strErrData), inlineShape, e);
                }
            }
        }

        /// <summary>
        /// Same deletion and space handling as DeleteUnverifiedCites, without the unverified check.
        /// </summary>
        private void DeleteOtherNonLinkedImages(List<InlineShape> inlineShapes, bool deleteSpaces = true)
        {
            foreach (InlineShape inlineShape in inlineShapes)
            {
                try
                {
                    inlineShape.Range.Select();
                    inlineShape.Delete();
                    application.Selection.Expand(WdUnits.wdCharacter);
                    if (string.IsNullOrWhiteSpace(application.Selection.Text) & deleteSpaces)
                    {
                        //Deletes spaces left behind if they exist
                        application.Selection.Delete(WdUnits.wdCharacter, Missing.Value);
                    }
                }
                catch (Exception e)
                {
                    string strErrData = string.Empty;
                    if (inlineShape != null)
                        strErrData = "Image Range:" + inlineShape.Range.Start.ToString() + ", " + inlineShape.Range.End.ToString();
                    logger.LogError("WordDomOperations.DeleteOtherNonLinkedImages", string.Format(CultureInfo.InvariantCulture, "Failed to delete specified non-linked flag: {0}", strErrData), inlineShape, e);
                }
            }
        }

        /// <summary>
        /// Classifies each image in order: linked with a matching address, unverified cite, or
        /// alternative text listed in otherNonLinkedImages; the first test that applies wins. When
        /// reading an image throws, only the last two tests are tried again. Only linked images get
        /// a LinkUrl, and TextContent comes from GetTextContent.
        /// </summary>
        private List<LinkedImage> GetInlineShapes(string regEx, InlineShapes inlineShapes, List<string> otherNonLinkedImages)
        {
            var returnList = new List<LinkedImage>();
            foreach (InlineShape image in inlineShapes)
            {
                try
                {
                    if (image.Hyperlink != null && !string.IsNullOrWhiteSpace(image.Hyperlink.Address) && RegExCompare(regEx, image.Hyperlink.Address))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = image.Hyperlink.Address,
                            Tooltip = image.AlternativeText,
                            TextContent = GetTextContent(image)
                        };

                        returnList.Add(linkedImage);
                    }
                    else if (IsUnverifiedFlag(image))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText,
                            TextContent = GetTextContent(image)
                        };
                        returnList.Add(linkedImage);
                    }
                    else if (otherNonLinkedImages != null && otherNonLinkedImages.Count > 0 && otherNonLinkedImages.Contains(image.AlternativeText))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText,
                            TextContent = GetTextContent(image)
                        };
                        returnList.Add(linkedImage);
                    }
                }
                catch
                {

                    if (IsUnverifiedFlag(image))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText,
                            TextContent = GetTextContent(image)
                        };

                        returnList.Add(linkedImage);
                    }
                    else if (otherNonLinkedImages != null && otherNonLinkedImages.Count > 0 && otherNonLinkedImages.Contains(image.AlternativeText))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText,
                            TextContent = GetTextContent(image)
                        };
                        returnList.Add(linkedImage);
                    }
                }

            }
            return returnList;
        }

        /// <summary>
        /// Same classification as GetInlineShapes, but each entry also carries the image's range
        /// mapped in the given location with index 1, and no text content.
        /// </summary>
        private List<LinkedImageWithRange> GetInlineShapesWithRange(string regEx, InlineShapes inlineShapes, List<string> otherNonLinkedImages, Chunk.Location location)
        {
            var returnList = new List<LinkedImageWithRange>();
            foreach (InlineShape image in inlineShapes)
            {
                try
                {
                    if (image.Hyperlink != null && !string.IsNullOrWhiteSpace(image.Hyperlink.Address) && RegExCompare(regEx, image.Hyperlink.Address))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = image.Hyperlink.Address,
                            Tooltip = image.AlternativeText
                        };
                        var linkedImageRange = new LinkedImageWithRange
                        {
                            LinkedImage = linkedImage,
                            Range = mapJalsalixRangeFromRange(image.Range, location)
                        };

                        returnList.Add(linkedImageRange);
                    }
                    else if (IsUnverifiedFlag(image))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText
                        };

                        var linkedImageRange = new LinkedImageWithRange
                        {
                            LinkedImage = linkedImage,
                            Range = mapJalsalixRangeFromRange(image.Range, location)
                        };
                        returnList.Add(linkedImageRange);
                    }
                    else if (otherNonLinkedImages != null && otherNonLinkedImages.Count > 0 && otherNonLinkedImages.Contains(image.AlternativeText))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText
                        };

                        var linkedImageRange = new LinkedImageWithRange
                        {
                            LinkedImage = linkedImage,
                            Range = mapJalsalixRangeFromRange(image.Range, location)
                        };
                        returnList.Add(linkedImageRange);
                    }
                }
                catch
                {

                    if (IsUnverifiedFlag(image))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText
                        };

                        var linkedImageRange = new LinkedImageWithRange
                        {
                            LinkedImage = linkedImage,
                            Range = mapJalsalixRangeFromRange(image.Range, location)
                        };
                        returnList.Add(linkedImageRange);
                    }
                    else if (otherNonLinkedImages != null && otherNonLinkedImages.Count > 0 && otherNonLinkedImages.Contains(image.AlternativeText))
                    {
                        var linkedImage = new LinkedImage
                        {
                            Bookmark = "",
                            ImageUrl = "",
                            LinkUrl = "",
                            Tooltip = image.AlternativeText
                        };

                        var linkedImageRange = new LinkedImageWithRange
                        {
                            LinkedImage = linkedImage,
                            Range = mapJalsalixRangeFromRange(image.Range, location)
                        };
                        returnList.Add(linkedImageRange);
                    }

                }

            }
            return returnList;
        }



        /// <summary>
        /// Deletes images in one collection by class: linked images with a matching address,
        /// unverified cites, and images whose alternative text is in otherNonLinkedImagesToDelete.
        /// Shapes are gathered first and then deleted class by class. Whitespace next to a deleted
        /// image is removed unless the list is null or holds the "KeepSpaces" marker, which is
        /// taken out of the caller's list so it is not matched as alternative text.
        /// </summary>
        private void DeleteRangeInlineShapes(string regEx, InlineShapes inlineShapes, List<string> otherNonLinkedImagesToDelete)
        {

            var linkedInlineShapes = new List<InlineShape>();
            var unverifiedInlineShapes = new List<InlineShape>();
            var otherNonLinkedImagInlineShapes = new List<InlineShape>();

            bool deleteSpaces = true;

            if (otherNonLinkedImagesToDelete == null)
            {
                deleteSpaces = false;
            }
            else if (otherNonLinkedImagesToDelete.Contains("KeepSpaces"))
            {
                deleteSpaces = false;
                otherNonLinkedImagesToDelete.Remove("KeepSpaces");
            }


            foreach (InlineShape image in inlineShapes)
            {
                try
                {
                    if (image.Hyperlink != null && !string.IsNullOrWhiteSpace(image.Hyperlink.Address) && RegExCompare(regEx, image.Hyperlink.Address))
                    {
                        linkedInlineShapes.Add(image);
                        continue;
                    }
                    else if (IsUnverifiedFlag(image))
                    {
                        unverifiedInlineShapes.Add(image);
                        continue;

                    }
                    else if (otherNonLinkedImagesToDelete != null && otherNonLinkedImagesToDelete.Count > 0 && otherNonLinkedImagesToDelete.Contains(image.AlternativeText))
                    {
                        otherNonLinkedImagInlineShapes.Add(image);
                        continue;
                    }

                }
                catch
                {

                    // When reading a shape throws, it is deleted as a listed image if its
                    // alternative text is listed, and otherwise handed to DeleteUnverifiedCites,
                    // which checks it again before deleting.
                    if (otherNonLinkedImagesToDelete != null && otherNonLinkedImagesToDelete.Count > 0 && otherNonLinkedImagesToDelete.Contains(image.AlternativeText))
                    {
                        otherNonLinkedImagInlineShapes.Add(image);
                    }
                    else
                    {
                        unverifiedInlineShapes.Add(image);
                    }
                }


            }

            foreach (var inlineShape in linkedInlineShapes)
            {

                try
                {
                    // The image's hyperlink is removed first, then the image is selected, deleted
                    // and its neighbouring whitespace handled as in DeleteOtherNonLinkedImages.
                    inlineShape.Hyperlink.Delete();

                    inlineShape.Range.Select();
                    inlineShape.Delete();

                    application.Selection.Expand(WdUnits.wdCharacter);
                    if (string.IsNullOrWhiteSpace(application.Selection.Text) & deleteSpaces)
                    {
                        //Deletes spaces left behind if they exist
                        application.Selection.Delete(WdUnits.wdCharacter, Missing.Value);
                    }

                    //Extra check to make sure phantom CheckCite link ins't left behind
                    DeleteKeyCiteHyperlink(regEx);
                }
                catch (Exception e)
                {

                    string strErrData = string.Empty;
                    if (inlineShape != null)
                        strErrData = "Hyperlink AltText:" + inlineShape.AlternativeText + " , Range:" + inlineShape.Range.Start.ToString() + ", " + inlineShape.Range.End.ToString();
                    logger.LogError("WordDomOperations.DeleteRangeInlineShapes", string.Format(CultureInfo.InvariantCulture, "Failed Delete from Inline Shape (flag): {0}", strErrData), inlineShape, e);
                }
            }

            if (unverifiedInlineShapes.Count > 0)
            {
                DeleteUnverifiedCites(unverifiedInlineShapes, deleteSpaces);
            }

            if (otherNonLinkedImagInlineShapes.Count > 0)
            {
                DeleteOtherNonLinkedImages(otherNonLinkedImagInlineShapes, deleteSpaces);
            }

        }

        /// <summary>
        /// An image is an unverified cite when its alternative text is exactly "Unverified Cite" or
        /// its linked source name is "U_icon_sm.png".
        /// </summary>
        private bool IsUnverifiedFlag(Microsoft.Office.Interop.Word.InlineShape image)
        {
            return (!string.IsNullOrEmpty(image.AlternativeText) && image.AlternativeText.Equals("Unverified Cite")) ||
                   (image.LinkFormat != null && image.LinkFormat.SourceName == "U_icon_sm.png");
        }

        /// <summary>
        /// Reads the window's current field-code and hidden-text view; ranges are set back to this
        /// after a read.
        /// </summary>
        internal JalsalixTextRetrievalMode getTextRetrievalMode()
        {
            return new JalsalixTextRetrievalMode()
            {
                IncludeFieldCodes = window.View.ShowFieldCodes,
                IncludeHiddenText = window.View.ShowHiddenText,
            };
        }
        /// <summary>
        /// Sets field codes and hidden text to the same value.
        /// </summary>
        internal void setTextRetrievalMode(Microsoft.Office.Interop.Word.Range range, bool mode)
        {
            range.TextRetrievalMode.IncludeFieldCodes = mode;
            range.TextRetrievalMode.IncludeHiddenText = mode;
        }

        /// <summary>
        /// Restores both settings; a failure is logged and not thrown.
        /// </summary>
        internal void setTextRetrievalMode(Microsoft.Office.Interop.Word.Range range, JalsalixTextRetrievalMode textRetrievalMode)
        {
            try
            {
                range.TextRetrievalMode.IncludeFieldCodes = textRetrievalMode.IncludeFieldCodes;
                range.TextRetrievalMode.IncludeHiddenText = textRetrievalMode.IncludeHiddenText;
            }
            catch (Exception ex) {
                logger.LogError(ex.Message,ex);
            }
        }


        public void DeleteLegacyLinks(string regEx, bool keepUnderline = false)
        {
            DeleteTextHyperLinksByRegEx(regEx, keepUnderline);
        }

        public void DeleteLegacyFlags(string regEx, string imageFilePath)
        {
            // Passes null for the extra image list, so no listed images are deleted and
            // surrounding spaces are kept.
            DeleteLinkedImagesByRegEx(regEx, imageFilePath, null);
        }

        public void RefreshDocumentDisplay()
        {
        }

        public void ToggleRevealCodes()
        {
            //Not in Word
        }

        public void ShowEmptyToolbarIfViewingPaneIsVisible()
        {
            //Not in Word
        }
        public void HideEmptyToolbarIfViewingPaneIsVisible()
        {
            //Not in Word
        }

        public string GetDocumentFilePath()
        {
            return document.FullName;
        }

        /// <summary>
        /// Returns the document's size in bytes. When the full name parses as a file URI, including
        /// a network share, the file is measured directly; otherwise a temporary local copy is
        /// saved, measured and then deleted, and a failed delete only logs a warning. A full name
        /// that cannot be parsed as a URI throws, which is logged and rethrown.
        /// </summary>
        public long GetDocumentFileSize()
        {
            long numFileSize;
            string tempFileName;

            try
            {
                var filePath = GetDocumentFilePath();
                var uri = new Uri(filePath);
                if (uri.IsFile)
                {
                    return new FileInfo(filePath).Length;
                }

                tempFileName = CreateDocumentTempLocalCopy();

                numFileSize = new FileInfo(tempFileName).Length;
            }
            catch (Exception e)
            {
                logger.LogError("Exception when getting document size", e);
                throw;
            }

            try
            {
                File.Delete(tempFileName);
            }
            catch (Exception e)
            {
                logger.LogWarn("Exception when trying to delete temp file", e);
            }

            return numFileSize;
        }
        /// <summary>
        /// Returns the document's bytes as Base64, read from the file in place when it is a file
        /// path and otherwise from a temporary copy that is deleted afterwards.
        /// </summary>
        public string GetDocumentContentBase64String()
        {
            string fileContentBase64String;
            string tempFileName;

            try
            {
                var filePath = GetDocumentFilePath();
                var uri = new Uri(filePath);
                if (uri.IsFile)
                {
                    return GetFileContentBase64String(filePath);
                }

                tempFileName = CreateDocumentTempLocalCopy();
                fileContentBase64String = GetFileContentBase64String(tempFileName);
            }
            catch (Exception e)
            {
                logger.LogError("Exception when getting document content string", e);
                throw;
            }

            try
            {
                File.Delete(tempFileName);
            }
            catch (Exception e)
            {
                logger.LogWarn("Exception when trying to delete temp file", e);
            }

            return fileContentBase64String;
        }

        /// <summary>
        /// Saves a copy through IPersistFile with fRemember false, so the document keeps its own
        /// name and location, under a unique name in the user's temporary folder.
        /// </summary>
        private string CreateDocumentTempLocalCopy()
        {
            var tempFileName = string.Format("DA_CreateDocumentTempLocalCopy_{0}.docx", Guid.NewGuid().ToString("N"));
            var tempFileFullName = Path.Combine(Path.GetTempPath(), tempFileName);

            ((System.Runtime.InteropServices.ComTypes.IPersistFile)document).Save(tempFileFullName, false);

            return tempFileFullName;
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite, so it can be read while Word still holds it
        /// open.
        /// </summary>
        private string GetFileContentBase64String(string filePath)
        {
            filePath = Path.GetFullPath(filePath);
            var fileContentBase64String = string.Empty;
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fileContentBase64String = Convert.ToBase64String(ConvertStreamToBytes(fileStream));
            }
            return fileContentBase64String;
        }

        /// <summary>
        /// The buffer is sized to the stream's length, and reads repeat until Read returns 0, so a
        /// short read still yields the whole content.
        /// </summary>
        private byte[] ConvertStreamToBytes(Stream input)
        {
            byte[] buffer = new byte[input.Length];

            using (var ms = new MemoryStream())
            {
                int bytesRead;
                while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Opens another document in this Word application. The path must exist, or
        /// FileNotFoundException is logged and thrown. Before opening, the current document is
        /// marked unsaved and its earlier saved flag kept; that flag is put back after a successful
        /// open and after a COMException from the open, while other exceptions go straight to the
        /// outer handler. Every exception is logged and rethrown.
        /// </summary>
        public void OpenDocument(string docPath, bool visible, bool readOnly, bool asUnsaved = false)
        {
            string methodName = "OpenDocument";
            logger.LogDebug(methodName, "Entering");

            // repair makes COM errors while saving the current document's save state non-fatal, and
            // lets a corrupted document be opened again with open-and-repair.
            bool repair = true;


            // verify the file exists
            var fileExists = File.Exists(docPath);
            logger.LogInfo(methodName, $"docPath: {docPath}, fileExists: {fileExists}");
            if (!fileExists)
            {
                // file doesn't exist. throw exception and log it.
                var ex = new FileNotFoundException("The requested document to open cannot be found.", docPath);
                logger.LogError(methodName, "File not found", ex);
                throw ex;
            }


            try
            {
                // Create a temp bool save state variable for the document before
                // doing anything (in case we need to reapply it later)
                bool saveState;

                bool markedAsDirtyDoc = MarkCurrentDocumentAsDirty(out saveState, repair);

                try
                {
                    // Open the requested (local) document from the file system (new or existing)
                    this.OpenDocument(docPath, visible, readOnly, repair, asUnsaved);

                    // Restore the save state for the prior current document, if it was marked as dirty
                    if (markedAsDirtyDoc)
                    {
                        RestoreCurrentDocumentSaveState(saveState, repair);
                    }
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // Restore the save state for the prior current document, if it was marked as dirty
                    if (markedAsDirtyDoc)
                    {
                        RestoreCurrentDocumentSaveState(saveState, repair);
                    }

                    throw;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(methodName, "Error opening the requested document", ex);
                throw;
            }

            logger.LogDebug(methodName, "Exiting");
        }

        /// <summary>
        /// Writes back the saved flag. InvalidOperationException is logged at debug level and
        /// ignored, and a COMException is logged and rethrown unless ignoreComErrors is set.
        /// </summary>
        private void RestoreCurrentDocumentSaveState(bool saveState, bool ignoreComErrors = false)
        {
            string methodName = nameof(RestoreCurrentDocumentSaveState);
            // Restore the save state for the prior current document, if it was marked as dirty
            try
            {
                document.Saved = saveState;
            }
            catch (InvalidOperationException ex)
            {
                logger.LogDebug(methodName, "No current document open in Word", ex);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                logger.LogError(methodName, "Error setting the save state of the current document.", ex);
                if (!ignoreComErrors)
                // If we aren't supposed to ignore errors, throw the exception
                { throw; }
            }
        }

        /// <summary>
        /// Reads the saved flag into saveState and sets it to false; returns true only when both
        /// steps succeed, which tells the caller whether to restore. saveState stays false when
        /// reading it fails.
        /// </summary>
        private bool MarkCurrentDocumentAsDirty(out bool saveState, bool ignoreComErrors = false)
        {
            string methodName = nameof(MarkCurrentDocumentAsDirty);
            bool markedAsDirty = false;
            saveState = false;
            try
            {
                // Get the current save state and set it to false
                saveState = document.Saved;
                document.Saved = false;
                markedAsDirty = true;
            }
            catch (InvalidOperationException ex)
            {
                logger.LogDebug(methodName, "No current document open in Word", ex);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                logger.LogError(methodName, "Error getting or setting the save state of the current document.", ex);
                if (!ignoreComErrors)
                // If we aren't supposed to ignore errors, throw the exception
                { throw; }
            }
            return markedAsDirty;
        }


        /// <summary>
        /// Opens the file through Documents.Open with the visible and read-only flags, not added to
        /// recent files and without the encoding dialog. When Word reports the document as
        /// corrupted and repair is set, the open is tried once more with OpenAndRepair. asDirty
        /// marks the opened document unsaved. The opened document and the Documents collection are
        /// released with ReleaseComObject on both the success and failure paths, and nothing is
        /// returned.
        /// </summary>
        private void OpenDocument(string docPath, bool visible, bool readOnly, bool repair, bool asDirty)
        {
            string methodName = nameof(OpenDocument);

            //Cannot set wd constants to object easily due to how they were imported
            object fileName = docPath;
            // True and false are passed to Word as 1 and 0 in object variables, since these
            // parameters go by reference.
            object isVisible = visible ? 1 : 0;
            object isReadOnly = readOnly ? 1 : 0;
            object missing = System.Reflection.Missing.Value;
            object addToRecent = 0;
            object noEncodingDialog = 1;
            object repairNow = 0;

            // COM handles we're declaring here to confirm proper releasing later
            Document doc = null;
            Microsoft.Office.Interop.Word.Documents docs = null;
            int comRefCount = 0;   // Used to count the reference count for the two prior COM handles/pointers/objects
            try
            {
                // Open the Documents collection from the Word application
                // This must be done using a COM handle to properly release it later
                docs = application.Documents;

                // Open the document with the given parameters, capturing the opened document
                // in a COM handle to ensure proper release, as well
                doc = docs.Open(ref fileName, ref missing, ref isReadOnly, ref addToRecent, ref missing, ref missing,
                                        ref missing, ref missing, ref missing, ref missing, ref missing, ref isVisible,
                                        ref repairNow, ref missing, ref noEncodingDialog, ref missing);

                // Check to see if we need to set the document as dirty, or not
                if (asDirty)
                {
                    doc.Saved = false;
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                if (e.ErrorCode == WORD_DOCUMENT_CORRUPTED && repair)
                {
                    logger.LogWarn(methodName, $"Error opening the requested document. Retrying using OpenAndRepair", exception: null);
                    repairNow = 1;
                    // Open the document with the given parameters, capturing the opened document
                    // in a COM handle to ensure proper release, as well
                    doc = docs.Open(ref fileName, ref missing, ref isReadOnly, ref addToRecent, ref missing, ref missing,
                                            ref missing, ref missing, ref missing, ref missing, ref missing, ref isVisible,
                                            ref repairNow, ref missing, ref noEncodingDialog, ref missing);
                    logger.LogWarn(methodName, $"Successfully opened the requested document using OpenAndRepair", exception: null);
                    // Check to see if we need to set the document as dirty, or not
                    if (asDirty)
                    {
                        doc.Saved = false;
                    }
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                // Always release any COM handles, regardless of the error or exception
                if (doc != null && Marshal.IsComObject(doc))
                {
                    comRefCount = Marshal.ReleaseComObject(doc);
                    logger.LogDebug(methodName, "Opened document COM reference count: {}", comRefCount);
                    doc = null;
                }
                if (docs != null && Marshal.IsComObject(docs))
                {
                    comRefCount = Marshal.ReleaseComObject(docs);
                    logger.LogDebug(methodName, "Documents Collection COM reference count: {}", comRefCount);
                    docs = null;
                }
                throw;
            }

            // If no exception/error was thrown, clean up the COM handles we created
            if (doc != null && Marshal.IsComObject(doc))
            {
                comRefCount = Marshal.ReleaseComObject(doc);
                logger.LogDebug(methodName, "Opened document COM reference count: {}", comRefCount);
                doc = null;
            }
            if (docs != null && Marshal.IsComObject(docs))
            {
                comRefCount = Marshal.ReleaseComObject(docs);
                logger.LogDebug(methodName, "Documents Collection COM reference count: {}", comRefCount);
                docs = null;
            }
        }

        /// <summary>
        /// Shows Word's Save As dialog and returns the value Dialog.Show gives for how it was
        /// closed.
        /// </summary>
        public int ShowSaveAsDialog()
        {
            Microsoft.Office.Interop.Word.Dialog saveAsDialog = application.Dialogs[WdWordDialog.wdDialogFileSaveAs];
            object missing = Missing.Value;
            return saveAsDialog.Show(ref missing);
        }

        public void Save()
        {
            document.Save();
        }

        public bool IsDocumentSaved()
        {
            return document.Saved;
        }

        public int GetNumOpenDocs()
        {
            return 1;
        }

        public int GetCurrentDocNum()
        {
            return 1;
        }

        public void SwitchDoc(int docNumToSwitchTo)
        {
            // NOP
        }

        /// <summary>
        /// Writes each view setting back to itself through the setters, which also pushes the
        /// window view's value to the active pane view. Errors are logged and not thrown.
        /// </summary>
        public void RefreshShowTextOptions()
        {
            try
            {
                this.ShowHiddenText = this.ShowHiddenText;
                this.ShowAll = this.ShowAll;
            }
            catch (Exception e)
            {
                logger.LogError(e.Message, e);
            }
        }
    }
}
