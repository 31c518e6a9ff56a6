/*
 * Builds and maintains a table of authorities through the DOM operations, bookmark manager and
 * text formatter it is given. Add first marks citations: it puts a TOA entry field at each
 * citation's bookmark and formats the entry to match the citation. Each entry's short form records
 * the source, bookmark name, document id and occurrence. Add then inserts the table at the table's
 * bookmark and updates it with track changes off. Remove, RemoveToaTags and RemoveSpecificToaTags
 * delete such fields again, and GetToaTags parses entry fields in a bookmark span back into ToaTag
 * objects. Entry creation and formatting share the same quote escaping, so their text searches
 * match.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Jalsalix.DocumentShim.TextFormatting;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.TableOfAuthority;
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.Utility;

namespace Jalsalix.DocumentShim
{
    public class TableOfAuthoritiesManager : ITableOfAuthoritiesManager
    {
        private readonly IBookmarkManager bookmarkManager;
        private readonly IDomOperations domOperations;
        private readonly ITextFormatter textFormatter;

        public TableOfAuthoritiesManager(IDomOperations domOperations, IBookmarkManager bookmarkManager, ITextFormatter textFormatter)
        {
            this.domOperations = domOperations;
            this.bookmarkManager = bookmarkManager;
            this.textFormatter = textFormatter;
        }

        /// <summary>
        /// Entry fields are created before the table is inserted, so the update below can collect
        /// them. The insertion point is the bookmark named by toa.Id, with the selection collapsed
        /// to an empty range. The method returns the range from the last update or adjustment step
        /// that ran.
        /// </summary>
        public JalsalixRange Add(Toa toa, JalsalixRange toaRange, JalsalixBookmark jalsalixBookmark = null)
        {
            this.markCitations(toa);

            this.bookmarkManager.SelectBookmark(toa.Id);
            this.domOperations.CollapseSelection();
            var newToaRange = this.domOperations.GetRangeForSelection(false);
            var resultRange = this.domOperations.AddTableOfAuthorities(newToaRange, toa);

            //Disable track changes only to modify the ToaEntry and TOA fields
            bool oldTrackRevisionsSetting = this.domOperations.TrackRevisions;
            // All three view settings are saved here and put back in the finally block, so they
            // are restored even if an update step throws.
            bool? oldShowAll = this.domOperations.ShowAll;
            bool? oldShowHiddenText = this.domOperations.ShowHiddenText;
            JalsalixRange finalRange = resultRange;
            try
            {
                this.domOperations.TrackRevisions = false;
                this.domOperations.ShowHiddenText = this.domOperations.PrintHiddenText; // set it depending on the pref
                // ShowAll is switched off only when it is on and hidden text isn't printed; a null
                // or false ShowAll is left as is.
                if (this.domOperations.ShowAll == true && this.domOperations.PrintHiddenText == false)
                {
                    this.domOperations.ShowAll = false;
                }
                finalRange = this.domOperations.UpdateTableOfAuthorities(toa, resultRange);
                // Categories are replaced with the word processor's mapping before reordering, so
                // ReorderTableOfAuthorities works on the mapped list.
                toa.Categories = this.domOperations.MapCategoriesFromWordProcessor(toa.Categories);
                this.domOperations.ReorderTableOfAuthorities(toa);

                if (jalsalixBookmark != null)
                {
                    // The length comes from the caller's bookmark before it is reloaded. The
                    // reloaded bookmark keeps its end and is shrunk back to that length, clamped
                    // at 0. Example: a 30-character bookmark that now spans 100..160 becomes
                    // 130..160.
                    int bookmarkLength = jalsalixBookmark.Range.End - jalsalixBookmark.Range.Start;
                    jalsalixBookmark = this.bookmarkManager.GetBookmark(jalsalixBookmark.Id);
                    jalsalixBookmark.Range.Start = (jalsalixBookmark.Range.End - bookmarkLength) >= 0 ? (jalsalixBookmark.Range.End - bookmarkLength) : 0;
                    jalsalixBookmark.Range.Text = null; // must be reset, otherwise wrong bookmark text is returned from next getBookmark call.
                    this.bookmarkManager.UpdateBookmark(jalsalixBookmark);
                }

                // Page links are added after reordering, and the table's range is then recomputed
                // from resultRange.
                if (toa.IncludePageLinks)
                {
                    this.domOperations.InsertLinksToPageNumbersInTableOfAuthorities(toa);
                    finalRange = this.domOperations.AdjustTableOfAuthorities(resultRange);
                }
            }
            finally
            {
                this.domOperations.TrackRevisions = oldTrackRevisionsSetting;
                this.domOperations.ShowAll = oldShowAll;
                this.domOperations.ShowHiddenText = oldShowHiddenText;
            }
            LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.Add_End", "Completed. New range is being returned.");
            return finalRange;
        }

        /// <summary>
        /// Deletes every TOA field, and only those TOA entry fields whose \s switch contains the
        /// citation bookmark prefix; other entries are kept. Fields without a code range are
        /// skipped.
        /// </summary>
        public void Remove()
        {
            var tagsToRemove = this.domOperations
                .GetFields()
                .Where(f => f.FieldType == JalsalixFieldType.ToaEntry || f.FieldType == JalsalixFieldType.Toa)
                .Where(t =>
                {
                    if (t.CodeRange == null)
                        return false;

                    if (t.FieldType == JalsalixFieldType.Toa)
                        return true;

                    // Splitting on backslashes gives one piece per switch. For example, TA \l "X"
                    // \s "A;id_1;;0" \c 1 gives pieces starting with TA, l, s and c. The first
                    // piece that starts with a lowercase s is taken as the short form.
                    var tags = t.CodeRange.Text.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    var shortFormTag = tags.FirstOrDefault(c => c.StartsWith("s"));
                    return !(string.IsNullOrEmpty(shortFormTag) || !shortFormTag.Contains(Constants.CitationBookmarkIdPrefix));
                });

            foreach (var field in tagsToRemove)
            {
                this.domOperations.RemoveField(field);
            }
        }

        /// <summary>
        /// Adds one TOA entry at the citation's bookmark; a citation with no bookmark is skipped
        /// without logging. The bookmark's text is appended to the short form, so "A;c7_3;;0" with
        /// bookmark text "Roe" becomes "A;c7_3;;0;Roe". Exceptions are logged and swallowed, so
        /// markCitations goes on with the next citation.
        /// </summary>
        void addTOAEntry(ToaEntry citation, int category, string shortForm, Toa toa)
        {
            LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.addTOAEntry_Start", "citation: " + citation.TOAText);
            JalsalixBookmark jalsalixBookmark = this.bookmarkManager.GetBookmark(citation.CiteId);
            if (jalsalixBookmark == null)
            {
                return;
            }
            try
            {
                string bookmarkText = string.IsNullOrEmpty(jalsalixBookmark.Range.Text) ? string.Empty : jalsalixBookmark.Range.Text;
                shortForm = shortForm + ";" + bookmarkText;
                JalsalixRange toaEntry = this.domOperations.AddToaEntry(jalsalixBookmark.Range, shortForm, formatCitationTextForToaEntry(citation.TOAText), category, toa);
                if (!string.IsNullOrEmpty(citation.TOAFormattedText) && toaEntry != null)
                {
                    formatToaEntry(citation.TOAText, citation.TOAFormattedText, toaEntry);
                    if (!string.IsNullOrEmpty(bookmarkText))
                    {
                        // The bookmark is fetched again after the entry has been added, and
                        // formatting is read from the document starting one position past the
                        // entry's end. The bookmark text is matched at its last occurrence in the
                        // entry, while the citation text above is matched at its first.
                        JalsalixBookmark updatedBookmark = this.bookmarkManager.GetBookmark(citation.CiteId);
                        bookmarkText = bookmarkText.Trim(); // striping for bookmark with surrounding spaces
                        formatToaEntry(bookmarkText, updatedBookmark.Range, toaEntry.End + 1, toaEntry);
                    }
                }
                LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.addTOAEntry_End", "Completed");
            }
            catch (Exception e)
            {
                LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.addTOAEntry_End", "Failed", e.Message);
            }
        }
        /// <summary>
        /// Reads formatting steps from the document range that starts at endOfTag and applies them
        /// to the last match of text in the entry.
        /// </summary>
        void formatToaEntry(string text, JalsalixRange bookmarkRange, int endOfTag, JalsalixRange toaEntry)
        {
            var range = bookmarkRange;
            range.Start = endOfTag;
            var steps = this.textFormatter.GetFormattingSteps(range).ToList();
            ApplyFormattingSteps(text, toaEntry, steps, true);
        }

        /// <summary>
        /// Applies formatting to the range associated with the unformattedText which is a range inside the ToaEntry
        /// </summary>
        void formatToaEntry(string text, string formattedText, JalsalixRange toaEntry, bool bLastIndex = false)
        {
            LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.formatToaEntry_Start", "citation: " + text);
            // Steps are computed from the escaped formatted text, so their positions line up with
            // the escaped text written into the entry.
            var steps = this.textFormatter.GetFormattingSteps(formatCitationTextForToaEntry(formattedText)).ToList();
            ApplyFormattingSteps(text, toaEntry, steps, bLastIndex);
            LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.formatToaEntry_End", "Completed");
        }

        private void ApplyFormattingSteps(string text, JalsalixRange toaEntry, List<FormattingStep> steps, bool bLastIndex)
        {
            var entryText = formatCitationTextForToaEntry(text);
            // The search is case-insensitive and uses the escaped text, matching how the entry's
            // text was written. Example: for an entry starting at 500 with the match at index 7,
            // an 11-character text covers 507..518.
            var start = bLastIndex ? toaEntry.Text.ToLowerInvariant().LastIndexOf(entryText.ToLowerInvariant()) + toaEntry.Start : toaEntry.Text.ToLowerInvariant().IndexOf(entryText.ToLowerInvariant()) + toaEntry.Start;
            var range = new JalsalixRange() { Start = start, End = start + entryText.Length, LocationIndex = toaEntry.LocationIndex, Location = toaEntry.Location, Text = toaEntry.Text };
            var ignoreUnformattedText = true;
            // The range is built from the entry's location, so formatting lands inside the entry
            // field, not the citation. The entry field is hidden text, so the steps are applied
            // as hidden-text formatting (by document position).
            this.textFormatter.ApplyFormattingSteps(range, steps, null, ignoreUnformattedText);
        }

        /// <summary>
        /// Applies TOAENTRY tags to TOA Citations (except for those that have DoNotMark property value set to true)
        /// TOAENTRY tag includes category, and unformatted text
        /// Formats TOAENTRY tag's text to match the text formatted in the Citation activity.
        /// </summary>
        void markCitations(Toa toa)
        {
            LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.markCitations_Start");

            foreach (var category in toa.Categories)
            {
                var categoryId = category.CategoryId;
                var shortFormValue = string.Empty;
                foreach (var citation in category.Citations)
                {
                    // occurrenceId is 0 for the main citation and counts 1, 2, … through
                    // OtherInstances, including instances whose tag creation is skipped.
                    // bookmarkName uses the total instance count and is shared by all instances of
                    // the citation.
                    var occurrenceId = 0;  // used in the ShortForm tag  - the occurrence of the current citation
                    var tagSource = citation.UserGenerated ? "M" : "A";
                    var docId = string.IsNullOrEmpty(citation.DocGuid) ? string.Empty : citation.DocGuid;
                    var bookmarkName = citation.CiteId + "_" + (citation.OtherInstances.Count + 1);
                    // A main citation that skips tag creation still has its other instances
                    // processed.
                    if (!citation.SkipTagCreation)
                    {
                        // The generated short form is source;bookmark;doc;occurrence. A non-user
                        // citation c7 with two other instances and no DocGuid gives A;c7_3;;0,
                        // then A;c7_3;;1 and A;c7_3;;2. A non-empty ShortFormValue is used
                        // instead.
                        shortFormValue = string.IsNullOrEmpty(citation.ShortFormValue) ? string.Format("{0};{1};{2};{3}", tagSource, bookmarkName, docId, occurrenceId) : citation.ShortFormValue;
                        addTOAEntry(citation, categoryId, shortFormValue, toa);
                    }
                    foreach (var otherInstanceCitation in citation.OtherInstances)
                    {
                        occurrenceId++;
                        if (!otherInstanceCitation.SkipTagCreation)
                        {
                            // Here only a null ShortFormValue leads to a generated value; an empty
                            // string is passed through.
                            shortFormValue = otherInstanceCitation.ShortFormValue != null ? otherInstanceCitation.ShortFormValue : string.Format("{0};{1};{2};{3}", tagSource, bookmarkName, docId, occurrenceId);
                            addTOAEntry(otherInstanceCitation, categoryId, shortFormValue, toa);
                        }
                    }
                }
            }
            LoggerFactory.GetLogger().LogInfo("TableOfAuthoritiesManager.markCitations_End", "Completed");
        }

        string formatCitationTextForToaEntry(string TOAText)
        {
            // Backslash-escapes straight and curly double quotes so the text can sit inside a
            // quoted field switch; for example, Say "Hi" becomes Say \"Hi\".
            return TOAText.Replace("\"", "\\\"").Replace("“", "\\“").Replace("”", "\\”");
        }

        /// <summary>
        /// Deletes every field GetToaFieldsAndRanges returns, with no filtering by switch content.
        /// </summary>
        public void RemoveToaTags()
        {
            var toaFieldsAndRanges = this.domOperations.GetToaFieldsAndRanges();
            toaFieldsAndRanges.ForEach(tuple =>
            {
                this.domOperations.DeleteField(tuple.Item1);
            });
        }


        public void RemoveSpecificToaTags(List<ToaTag> toaTags)
        {
            var toaFieldsAndRanges = this.domOperations.GetToaFieldsAndRanges();
            toaFieldsAndRanges.ForEach(tuple =>
            {
                foreach (var tag in toaTags)
                {
                    // A field is deleted when its range text equals a tag's FullText, as captured
                    // by CreateJalsalixTATagObject; the string comparison is ordinal and
                    // case-sensitive.
                    if (tuple.Item2.Text == tag.FullText) this.domOperations.DeleteField(tuple.Item1);
                }
            });
        }

        /// <summary>
        /// Fields in the span that fail to parse are left out. Show-text options are refreshed only
        /// when at least one field was found.
        /// </summary>
        public List<ToaTag> GetToaTags(string startBookmark, string endBookmark)
        {
            var toaTags = new List<ToaTag>();
            var tupleList = this.domOperations.GetToaFieldsAndRanges(startBookmark, endBookmark);

            foreach (var tuple in tupleList)
            {
                var tagRange = tuple.Item2;
                var toaTag = this.CreateJalsalixTATagObject(tagRange);
                if (toaTag != null) toaTags.Add(toaTag);
            }

            if (tupleList.Any())
            {
                this.domOperations.RefreshShowTextOptions();
            }

            return toaTags;
        }

        /// <summary>
        /// Parses the \l, \c and \s switches of a TOA entry field; a field without \l gets no long
        /// form, and a malformed tag is logged and null is returned.
        /// </summary>
        public ToaTag CreateJalsalixTATagObject(JalsalixRange field)
        {
            try
            {
                var toaTag = new ToaTag() { Range = field, FullText = field.Text };

                // Long Form
                string fullText = field.Text;
                // Replaces control whitespace with spaces, so "Roe v.\nWade" becomes "Roe v.
                // Wade".
                string cleanRegex = @"[\n\t\f\r\v]";
                // If "\l \"" is missing, IndexOf gives -1 and pos1 becomes 3: the long form is
                // then left unset.
                int pos1 = fullText.IndexOf("\\l \"") + 4;
                int pos2 = fullText.IndexOf("\"", pos1);
                if (pos1 > 3)
                {
                    var longForm = fullText.Substring(pos1, pos2 - pos1);
                    toaTag.LongForm = Regex.Replace(longForm, cleanRegex, " ");
                    // Positions are offsets within the field text; GetFormattedText receives the
                    // same offsets together with the field range.
                    var longFormFormatted = this.domOperations.GetFormattedText(pos1, pos2, field);
                    toaTag.LongFormFormatted = Regex.Replace(longFormFormatted, cleanRegex, " ");
                }

                // Category
                pos1 = fullText.IndexOf("\\c ") + 3;
                // The category runs from just after "\c " to the end of the text, so \c is taken
                // to be the last switch.
                toaTag.Category = fullText.Substring(pos1);

                // Short Form
                pos1 = fullText.IndexOf("\\s \"") + 4;
                pos2 = fullText.IndexOf("\"", pos1);
                var shortForm = fullText.Substring(pos1, pos2 - pos1);
                toaTag.ShortForm = Regex.Replace(shortForm, cleanRegex, " ");
                var shortFormFormatted = this.domOperations.GetFormattedText(pos1, pos2, field);
                toaTag.ShortFormFormatted = Regex.Replace(shortFormFormatted, cleanRegex, " ");

                return toaTag;

            }
            catch (Exception e)
            {
                var msg = string.Format("WordDomOperations.ReturnToaTag --- Malformed TOA tag--Tag:{0}", field.Text);
                LoggerFactory.GetLogger().LogError(msg, e);
            }
            return null;
        }
    }
}
