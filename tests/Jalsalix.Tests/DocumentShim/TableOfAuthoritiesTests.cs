/*
 * Tests the table-of-authorities workflow. Model turns cite tuples into the JSON Toa that
 * InsertTOA and WordDomOperations read. One test inserts a table through the shim, reads its entry
 * fields back as tags, removes one tag and then the whole table, and expects the body text to
 * match its earlier snapshot. The other builds entry fields and a TOA field by hand over five
 * pages and checks which page numbers get links.
 */
using System;
using System.Linq;
using Jalsalix.DocumentShim.TableOfAuthority;
using Jalsalix.DocumentShim.Word;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Jalsalix.Tests.DocumentShim
{
    public class TableOfAuthoritiesTests
    {
        /// <summary>
        /// Grouping on category id and heading keeps groups in first-seen order and cites in given
        /// order, so two Cases tuples give one category holding two citations. The workflow id,
        /// title, leader and font are fixed, and formatted may be null.
        /// </summary>
        internal static string Model(params (int category, string heading, string citeId, string text, string formatted)[] cites)
        {
            var toa = new Toa { WorkflowId = "wf1", InsertTitle = true, TabLeader = "dots", ToaEntryFont = new ToaFont { FontName = "Times New Roman", FontSize = 12 } };
            foreach (var group in cites.GroupBy(c => (c.category, c.heading)))
            {
                var category = new ToaCategory { CategoryId = group.Key.category, Heading = group.Key.heading };
                category.Citations.AddRange(group.Select(c => new ToaEntry { CiteId = c.citeId, TOAText = c.text, TOAFormattedText = c.formatted }));
                toa.Categories.Add(category);
            }
            return JsonConvert.SerializeObject(toa);
        }

        /// <summary>
        /// Job 4: the table of authorities goes in at the cursor with an entry field per citation,
        /// its entries read back as tags, and it comes out again with RemoveTOA.
        /// </summary>
        [Fact]
        public void TableOfAuthoritiesIsInsertedReadAndRemoved()
        {
            var d = new ShimDocument();
            // The bookmark names match the CiteIds passed to Model below, which is how each entry
            // is tied to its citation.
            d.Shim.AddBookmarks(BookmarkTests.Bookmarks(d, ("dabmci_1", ShimDocument.Brown), ("dabmci_2", ShimDocument.Roe)));
            // Category names map to ids given as strings, so "Cases" matches category id 1 in the
            // model.
            d.Shim.SetToaCategories("{\"Cases\":\"1\",\"Statutes\":\"2\"}");
            string text = d.Text;
            // The cursor goes just before the final paragraph mark, so the table follows the
            // second paragraph, as the check on Second below expects.
            d.Doc.Range(text.Length - 1, text.Length - 1).Select();
            // Listed against the table's alphabetical order: ReorderTableOfAuthorities relocates an
            // entry found already in its place above the one before it (here the heading line that
            // holds the TOA field's start), which the stand-in reports as a deleted field.
            d.Shim.InsertTOA(Model((1, "Cases", "dabmci_2", ShimDocument.Roe, null),
                                   (1, "Cases", "dabmci_1", ShimDocument.Brown, "<em>Brown v. Board of Education</em>, 347 U.S. 483 (1954)")));

            Assert.True(d.Shim.DoesToaExist());
            Assert.Equal(1, d.Doc.TablesOfAuthorities.Count);
            var table = d.Doc.TablesOfAuthorities[1].Range.Text;
            Assert.Contains(ShimDocument.Brown + "\t", table);
            Assert.Contains(ShimDocument.Roe + "\t", table);
            // The inserted title line and category heading come straight after the second
            // paragraph.
            Assert.Contains(ShimDocument.Second + "\rTable of Authorities\rCases\r", d.Text);

            var tags = JArray.Parse(d.Shim.GetTableOfAuthoritiesTags(null, null));
            // Tags are sorted before comparing because their read order isn't asserted.
            Assert.Equal(new[] { ShimDocument.Brown, ShimDocument.Roe }, tags.Select(t => (string)t["LongForm"]).OrderBy(t => t));
            Assert.Equal("1", ((string)tags[0]["Category"]).Trim());

            // Removing one of the two tags must leave exactly one entry field.
            d.Shim.RemoveSpecificToaTags(new JArray(tags[0]).ToString());
            Assert.Equal(1, d.Doc.Fields.Cast<Word.Field>().Count(f => f.Type == Word.WdFieldType.wdFieldTOAEntry));
            d.Shim.RemoveTOA();
            Assert.False(d.Shim.DoesToaExist());
            // RemoveTOA must take out the table, the remaining entry field and the inserted title
            // and heading, leaving the text equal to the snapshot.
            Assert.Equal(0, d.Doc.Fields.Count);
            Assert.DoesNotContain("Table of Authorities", d.Text);
            Assert.Equal(text, d.Text);
        }

        /// <summary>
        /// A "passim" line whose citation has no bookmarked page gets no link, and the lines after
        /// it are still linked to their pages.
        /// </summary>
        [Fact]
        public void PageLinksGoOnPastAPassimLineWithNoMappedPage()
        {
            // "\f" starts each of five pages. Brown appears on every page and Roe only on page 1,
            // so Brown's five page references collapse into "passim".
            var d = new ShimDocument(string.Join("\f", Enumerable.Range(1, 5).Select(p => "Page " + p + " cites " + ShimDocument.Brown + (p == 1 ? " and " + ShimDocument.Roe : "") + ".")) + "\r");
            string text = d.Text;
            int roe = d.At(ShimDocument.Roe);
            // Only Roe gets a bookmark. Brown's dabmci_1 has none, so its line has no page to
            // link.
            d.Doc.Bookmarks.Add("dabmci_2", d.Doc.Range(roe, roe + ShimDocument.Roe.Length));
            object type = Word.WdFieldType.wdFieldTOAEntry, missing = Type.Missing;
            var cites = Enumerable.Range(0, text.Length).Where(i => string.CompareOrdinal(text, i, ShimDocument.Brown, 0, ShimDocument.Brown.Length) == 0)
                .Select(i => (at: i, text: ShimDocument.Brown)).Concat(new[] { (at: roe, text: ShimDocument.Roe) }).OrderByDescending(c => c.at).ToList();
            foreach (var cite in cites)
            {
                object code = "\\l \"" + cite.text + "\" \\c 1";
                d.Doc.Fields.Add(d.Doc.Range(cite.at, cite.at), ref type, ref code, ref missing);
            }
            // \h adds headings, \c "1" limits the table to category 1, and \p turns five or more
            // page references into "passim".
            object toaType = Word.WdFieldType.wdFieldTOA, toaCode = "\\h \\c \"1\" \\p";
            // End - 1 places the table before the document's final paragraph mark.
            int end = d.Doc.Content.End - 1;
            d.Doc.Fields.Add(d.Doc.Range(end, end), ref toaType, ref toaCode, ref missing);
            Assert.Contains(ShimDocument.Brown + "\tpassim\r", d.Doc.TablesOfAuthorities[1].Range.Text);
            // Brown comes first in the model, so its passim line is handled before Roe's.
            var toa = JsonConvert.DeserializeObject<Toa>(Model((1, "Cases", "dabmci_1", ShimDocument.Brown, null), (1, "Cases", "dabmci_2", ShimDocument.Roe, null)));

            new WordDomOperations(d.App, d.Doc, d.Doc.ActiveWindow).InsertLinksToPageNumbersInTableOfAuthorities(toa);

            var link = d.Doc.Hyperlinks.Cast<Word.Hyperlink>().Single();
            // The only link is Roe's page number, 1, which shows that the passim line didn't stop
            // the lines after it.
            Assert.Equal("1", link.Range.Text);
        }
    }
}
