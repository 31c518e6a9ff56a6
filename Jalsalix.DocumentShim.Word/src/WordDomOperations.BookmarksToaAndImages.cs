using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.TableOfAuthority;
using Bookmark = Microsoft.Office.Interop.Word.Bookmark;

namespace Jalsalix.DocumentShim.Word
{
    /// <summary>
    /// The rest of WordDomOperations: bookmarks by name, the selection, the table of authorities,
    /// linked images and fields.
    /// </summary>
    public partial class WordDomOperations
    {
        /// <summary>
        /// Null when the document holds no bookmark of that name.
        /// </summary>
        public JalsalixBookmark GetBookmark(string bookmarkName)
        {
            var bookmark = findBookmark(bookmarkName);
            return bookmark == null ? null : CreateJalsalixBookmark(bookmark);
        }

        public void RemoveBookmark(string bookmarkId)
        {
            findBookmark(bookmarkId)?.Delete();
        }

        public void SelectBookmark(string bookmarkId)
        {
            findBookmark(bookmarkId)?.Range.Select();
        }

        /// <summary>
        /// Selects from the start of the first bookmark to the end of the second.
        /// </summary>
        public void SelectBookmarks(string bm1, string bm2)
        {
            var first = findBookmark(bm1);
            var second = findBookmark(bm2);
            if (first == null || second == null)
            {
                return;
            }

            var range = first.Range.Duplicate;
            range.End = second.Range.End;
            range.Select();
        }

        /// <summary>
        /// The selection with its story, note index, plain-text content controls and the names of
        /// the bookmarks it touches.
        /// </summary>
        public JalsalixRange GetRangeForSelection(bool includeParentContentControl = false)
        {
            Microsoft.Office.Interop.Word.Range range = getSelection().Range;
            var location = getLocationFor(range);
            return mapJalsalixRangeFromRange(range, location, getIndexFor(range, location), 0, false, true, true, null, includeParentContentControl);
        }

        /// <summary>
        /// Inserts the table of authorities at the start of the target, as paragraphs of its own:
        /// the title and the pages heading when asked for, then one table per category with its
        /// category heading. Returns the range of those paragraphs; the paragraph mark put before
        /// them is the one RemoveTOA takes out again.
        /// </summary>
        public JalsalixRange AddTableOfAuthorities(JalsalixRange targetRange, Toa toaModel)
        {
            logger.LogInfo("WordDomOperations.AddTableOfAuthorities_Start", "");
            int toaStart = getRange(targetRange.Start, targetRange.Start, targetRange.Location, targetRange.LocationIndex).Start + 1;
            int contentEnd = document.Content.End + 1;

            // The headings go in first; each table ends with a paragraph mark of its own.
            var headings = new List<string>();
            if (toaModel.InsertTitle)
            {
                headings.Add(Constants.ToaTitle);
            }
            if (toaModel.IncludePagesHeading && !string.IsNullOrEmpty(toaModel.PagesHeadingText))
            {
                headings.Add(toaModel.PagesHeadingText);
            }
            var text = new StringBuilder(Constants.NewlineCharacter);
            headings.ForEach(h => text.Append(h).Append(Constants.NewlineCharacter));
            document.Range(toaStart - 1, toaStart - 1).InsertAfter(text.ToString());

            int headingStart = toaStart;
            foreach (var heading in headings)
            {
                applyToaFont(document.Range(headingStart, headingStart + heading.Length), toaModel.ToaHeadingFont);
                headingStart += heading.Length + 1;
            }

            // Tables go in at the same place from the last category up, so they end up in category
            // order.
            object missing = Missing.Value;
            for (int i = toaModel.Categories.Count - 1; i >= 0; i--)
            {
                object category = toaModel.Categories[i].CategoryId;
                object passim = toaModel.Passim;
                object keepEntryFormatting = true;
                var table = document.TablesOfAuthorities.Add(document.Range(headingStart, headingStart), ref category, ref missing, ref passim, ref keepEntryFormatting);
                table.IncludeCategoryHeader = true;
                if (!string.IsNullOrEmpty(toaModel.TabLeader))
                {
                    table.TabLeader = toaModel.TabLeader.ToWordTabLeader();
                }
            }

            int toaEnd = toaStart + document.Content.End - contentEnd;

            var toaRange = document.Range(toaStart, toaEnd);
            foreach (Paragraph paragraph in toaRange.Paragraphs)
            {
                paragraph.LineSpacingRule = toaModel.LineSpacing.ToWordEnum();
            }
            logger.LogInfo("WordDomOperations.AddTableOfAuthorities_End", $"start: {toaStart}, end: {toaEnd}");
            return mapJalsalixRangeFromRange(toaRange, targetRange.Location, targetRange.LocationIndex);
        }

        /// <summary>
        /// Reads the tables of authorities back: one category per table, with the entries (TA
        /// fields) of that category as citations.
        /// </summary>
        public Toa GetTableOfAuthorities()
        {
            var toa = new Toa();
            var categoryNames = document.GetTableOfAuthoritiesCategories();
            var entries = GetToaFieldsAndRanges().Select(t => t.Item2.Text).ToList();
            foreach (Microsoft.Office.Interop.Word.TableOfAuthorities table in document.TablesOfAuthorities)
            {
                toa.Passim = table.Passim;
                var category = new ToaCategory { CategoryId = table.Category, Heading = categoryNames[table.Category - 1] };
                foreach (var code in entries.Where(e => getFieldSwitch(e, "c") == table.Category.ToString()))
                {
                    category.Citations.Add(new ToaEntry { TOAText = getFieldSwitch(code, "l"), ShortFormValue = getFieldSwitch(code, "s") });
                }
                toa.Categories.Add(category);
            }
            return toa;
        }

        /// <summary>
        /// Puts the image at the start of the bookmark, linked to linkUrl, with the tooltip as its
        /// alternative text.
        /// </summary>
        public void InsertLinkedImage(string bookmark, string imageUrl, string linkUrl, string tooltip)
        {
            var image = new LinkedImage { Bookmark = bookmark, ImageUrl = imageUrl, LinkUrl = linkUrl, Tooltip = tooltip };
            InsertFlagImage(image, WdCollapseDirection.wdCollapseStart, application.InchesToPoints(Constants.IMAGE_WIDTH_INCHES), application.InchesToPoints(Constants.IMAGE_HEIGHT_INCHES), false, false);
        }

        /// <summary>
        /// Deletes the fields of the given type inside each named bookmark. The type is the field
        /// keyword, the first word of the field code, such as "TA".
        /// </summary>
        public void RemoveFields(List<string> bookmarks, string type)
        {
            foreach (var bookmarkName in bookmarks)
            {
                var bookmark = findBookmark(bookmarkName);
                if (bookmark == null)
                {
                    continue;
                }

                // Collected first, since each Delete changes the collection.
                var fields = bookmark.Range.Fields.Cast<Field>()
                    .Where(f => string.Equals(f.Code.Text.Trim().Split(' ')[0], type, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var field in fields)
                {
                    field.Delete();
                }
            }
        }

        /// <summary>
        /// Types the text at the selection of this document.
        /// </summary>
        public void SendText(string textToSend)
        {
            document.Activate();
            getSelection().TypeText(textToSend);
        }

        /// <summary>
        /// Null unless both names are given and found; the span runs from the start of the first
        /// bookmark to the start of the second, where the chunker cuts too.
        /// </summary>
        private Microsoft.Office.Interop.Word.Range GetRangeBetweenBookmarks(string startBookmark, string endBookmark)
        {
            var start = findBookmark(startBookmark);
            var end = findBookmark(endBookmark);
            if (start == null || end == null)
            {
                return null;
            }
            return document.Range(start.Range.Start, end.Range.Start);
        }

        /// <summary>
        /// Inserts the flag picture at the start or end of its bookmark, sized, with the tooltip as
        /// alternative text and, when it has one, its link; a space can go before or after it.
        /// </summary>
        private void InsertFlagImage(LinkedImage flag, WdCollapseDirection direction, float width, float height, bool insertSpaceBeforeFlag, bool insertSpaceAfterFlag)
        {
            var bookmark = findBookmark(flag.Bookmark);
            if (bookmark == null)
            {
                throw new ArgumentException("The bookmark '" + flag.Bookmark + "' of the flag was not found in the document");
            }

            // A flag goes next to the citation's link, outside it.
            Microsoft.Office.Interop.Word.Range range = bookmark.Range.Hyperlinks.Count > 0 ? bookmark.Range.Hyperlinks[1].Range.Duplicate : bookmark.Range.Duplicate;
            range.Collapse(direction);
            if (insertSpaceAfterFlag)
            {
                range.InsertAfter(" ");
                range.Collapse(WdCollapseDirection.wdCollapseStart);
            }
            if (insertSpaceBeforeFlag)
            {
                range.InsertAfter(" ");
                range.Collapse(WdCollapseDirection.wdCollapseEnd);
            }

            object linkToFile = false;
            object saveWithDocument = true;
            object anchor = range;
            var image = range.InlineShapes.AddPicture(TrySavingImageFromUrl(flag.ImageUrl), ref linkToFile, ref saveWithDocument, ref anchor);
            image.Width = width;
            image.Height = height;
            image.AlternativeText = flag.Tooltip;

            if (!string.IsNullOrWhiteSpace(flag.LinkUrl))
            {
                object address = flag.LinkUrl;
                object screenTip = flag.Tooltip;
                object missing = Missing.Value;
                document.Hyperlinks.Add(image, ref address, ref missing, ref screenTip, ref missing, ref missing);
            }

            // As text put at the start of a bookmark joins it, a flag put at the start (with its
            // link) joins the bookmark, so the next flag put at the start goes before this one.
            if (direction == WdCollapseDirection.wdCollapseStart)
            {
                Microsoft.Office.Interop.Word.Range flagRange = (image.Hyperlink?.Range ?? image.Range).Duplicate;
                flagRange.End = bookmark.Range.End;
                object span = flagRange;
                document.Bookmarks.Add(bookmark.Name, ref span);
            }
        }

        /// <summary>
        /// The text of the citation link the image flags: a flag sits one character before its
        /// link, a KM flag one character after it. Empty when no link is there.
        /// </summary>
        private string GetTextContent(InlineShape image)
        {
            var imageRange = image.Range;
            foreach (Hyperlink hyperlink in imageRange.Paragraphs.First.Range.Hyperlinks)
            {
                if (hyperlink.Type == WdHyperlinkType.wdHyperlinkRange &&
                    (hyperlink.Range.Start - 1 == imageRange.End || hyperlink.Range.End + 1 == imageRange.Start))
                {
                    return hyperlink.Range.Text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Deletes the text links matching the pattern that no longer hold any text, as can be left
        /// behind when a linked flag is deleted.
        /// </summary>
        private void DeleteKeyCiteHyperlink(string regEx)
        {
            var phantomLinks = new List<Hyperlink>();
            foreach (Hyperlink hyperlink in document.Hyperlinks)
            {
                if (IsHyperlinkValid(hyperlink) && hyperlink.Type == WdHyperlinkType.wdHyperlinkRange &&
                    !string.IsNullOrWhiteSpace(hyperlink.Address) && RegExCompare(regEx, hyperlink.Address) &&
                    string.IsNullOrWhiteSpace(hyperlink.Range.Text))
                {
                    phantomLinks.Add(hyperlink);
                }
            }
            phantomLinks.ForEach(h => h.Delete());
        }

        private Bookmark findBookmark(string bookmarkName)
        {
            if (string.IsNullOrEmpty(bookmarkName) || !document.Bookmarks.Exists(bookmarkName))
            {
                return null;
            }
            return document.Bookmarks.Cast<Bookmark>().FirstOrDefault(b => string.Equals(b.Name, bookmarkName, StringComparison.OrdinalIgnoreCase));
        }

        private void applyToaFont(Microsoft.Office.Interop.Word.Range range, ToaFont font)
        {
            if (font == null)
            {
                return;
            }
            range.Font.Name = font.FontName;
            range.Font.Size = font.FontSize;
            range.Font.Bold = font.Bold;
            range.Font.Italic = font.Italics;
            range.Font.Underline = font.Underline.ToWordEnum();
        }

        /// <summary>
        /// The value of a field code switch: the quoted text after \l or \s, or the word after \c.
        /// </summary>
        private static string getFieldSwitch(string fieldCode, string name)
        {
            var match = Regex.Match(fieldCode ?? string.Empty, @"\\" + name + @"\s+(""(?<v>(?:\\""|[^""])*)""|(?<v>\S+))");
            return match.Success ? match.Groups["v"].Value : null;
        }
    }
}
