/*
 * Tests the document shim's bookmark operations on a Word document held by ShimDocument, passing
 * bookmarks and ranges in as JSON and reading results back as JSON arrays. The first test runs one
 * sequence in which each step relies on the state the previous steps left: add, read, update from
 * tagged text, query subsets and ranges, select, then delete. The second test shows that a shim
 * keeps working after its own document closes, on the next document Word opens.
 */
using System;
using System.Linq;
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.DocumentShim.DocumentObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalsalix.Tests.DocumentShim
{
    public class BookmarkTests
    {
        /// <summary>
        /// Each bookmark's range ends exactly the text's length after its start, with the text
        /// itself copied in.
        /// </summary>
        internal static string Bookmarks(ShimDocument d, params (string id, string text)[] marks) =>
            JsonConvert.SerializeObject(marks.Select(m => new JalsalixBookmark
            {
                Id = m.id,
                Range = new JalsalixRange { Start = d.At(m.text), End = d.At(m.text) + m.text.Length, Text = m.text }
            }));

        /// <summary>
        /// Job 2: bookmarks are added over the citations, read back, rewritten from tagged text,
        /// selected and deleted.
        /// </summary>
        [Fact]
        public void BookmarksAreAddedReadUpdatedSelectedAndDeleted()
        {
            var d = new ShimDocument();
            d.Shim.AddBookmarks(Bookmarks(d, ("dabmci_1", ShimDocument.Brown), ("dabmci_2", ShimDocument.Roe)));

            var read = JArray.Parse(d.Shim.GetBookmarksByPrefix("dabmci", false));
            Assert.Equal(new[] { ShimDocument.Brown, ShimDocument.Roe }, read.Select(b => (string)b["Range"]["Text"]));
            Assert.Equal(2, d.Doc.Bookmarks.Count);

            // The tagged text sets italics only inside the em pair. "Brown v. Board of Education"
            // is 27 characters, so offsets 0 to 5 fall inside it and offsets 30 to 35 fall in "47
            // U." after it.
            d.Shim.UpdateBookmark("dabmci_1", -1, -1, "<em>Brown v. Board of Education</em>, 347 U.S. 483 (1954)");
            int brown = d.At(ShimDocument.Brown);
            // Compared with 0 rather than a fixed value, since Word reports true as a nonzero
            // number.
            Assert.NotEqual(0, d.Doc.Range(brown, brown + 5).Italic);
            Assert.Equal(0, d.Doc.Range(brown + 30, brown + 35).Italic);
            // Offset and length are relative to the bookmark, so 0 and 5 select "Brown", returned
            // with its tags.
            var subset = JArray.Parse(d.Shim.GetBookmarkSubsets("{\"requests\":[{\"bookmarkId\":\"dabmci_1\",\"range\":{\"offset\":0,\"length\":5}}]}")).Single();
            Assert.Equal("<em>Brown</em>", (string)subset["Range"]["FormattedText"]);
            var all = JArray.Parse(d.Shim.GetBookmarksInRange(JsonConvert.SerializeObject(new JalsalixRange { Start = 0, End = d.Text.Length })));
            Assert.Equal(2, all.Count);

            d.Shim.HighlightBookmark("dabmci_2");
            Assert.Equal(ShimDocument.Roe, d.App.Selection.Text);
            // Selecting several bookmarks gives one span, from the first start to the last end.
            d.Shim.HighlightBookmarks("dabmci_1", "dabmci_2");
            Assert.Equal(d.At(ShimDocument.Brown), d.App.Selection.Start);
            Assert.Equal(d.At(ShimDocument.Roe) + ShimDocument.Roe.Length, d.App.Selection.End);
            d.Shim.ClearBookmarkSelection();
            Assert.Equal(0, d.App.Selection.End);

            d.Shim.DeleteBookmark("dabmci_2");
            // The deleted id is simply absent from the result.
            var left = JArray.Parse(d.Shim.GetBookmarks("[\"dabmci_1\",\"dabmci_2\"]", false));
            Assert.Equal("dabmci_1", (string)left.Single()["Id"]);
            // AddBookmark takes a single object, so the brackets of the one-element array are
            // trimmed off.
            d.Shim.AddBookmark(Bookmarks(d, ("dabmck_1", ShimDocument.Roe)).Trim('[', ']'));
            // Prefixes are separated by commas, and the empty one between them causes no error;
            // removing the bookmarks leaves their text in place.
            d.Shim.DeleteBookmarksByPrefix("dabmci,,dabmck");
            Assert.Equal(0, d.Doc.Bookmarks.Count);
            Assert.Contains(ShimDocument.Brown, d.Text);
        }

        /// <summary>
        /// A shim whose document was closed, leaving none open, fails only until the next document
        /// opens, and then works on that one.
        /// </summary>
        [Fact]
        public void AShimWorksOnTheNextDocumentAfterItsOwnClosed()
        {
            var d = new ShimDocument();
            object missing = Type.Missing;
            d.Doc.Close(ref missing, ref missing, ref missing);
            Assert.ThrowsAny<Exception>(() => d.Shim.GetBookmarksByPrefix("dabmci", false));

            // The bookmark is added through Word directly, so the shim can only find it by reading
            // the document now open.
            var next = d.App.Documents.Add();
            next.Range(0, 0).InsertBefore(ShimDocument.Second);
            int roe = ShimDocument.Second.IndexOf(ShimDocument.Roe, StringComparison.Ordinal);
            next.Bookmarks.Add("dabmci_2", next.Range(roe, roe + ShimDocument.Roe.Length));

            var read = JArray.Parse(d.Shim.GetBookmarksByPrefix("dabmci", false));
            Assert.Equal(ShimDocument.Roe, (string)read.Single()["Range"]["Text"]);
        }
    }
}
