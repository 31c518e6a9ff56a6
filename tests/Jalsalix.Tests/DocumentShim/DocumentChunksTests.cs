using System;
using System.Linq;
using System.Threading;
using Jalsalix.DocumentShim.Word;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalsalix.Tests.DocumentShim
{
    public class DocumentChunksTests
    {
        /// <summary>
        /// Job 1: the body is cut at the footnote's reference mark, the note comes between the two
        /// parts, and offsets count the mark.
        /// </summary>
        [Fact]
        public void DocumentTextComesInChunksWithTheFootnoteAtItsReference()
        {
            var d = new ShimDocument();
            int mark = d.At("\u0002");
            var chunks = JArray.Parse(d.Shim.GetDocumentChunksV2(false, "US", "view"));

            Assert.Equal(new[] { 0, 1, 0, 0 }, chunks.Select(c => (int)c["TextLocation"]));
            Assert.Equal("The court in " + ShimDocument.Brown + " held", (string)chunks[0]["Text"]);
            Assert.Equal("See also " + ShimDocument.Plessy + ".", (string)chunks[1]["Text"]);
            Assert.Equal(mark, (int)chunks[1]["ReferencePosition"]);
            // The rest of the paragraph starts at the mark, which the cleaned text keeps as a space.
            Assert.Equal(new[] { mark, mark + 32 }, new[] { (int)chunks[2]["PositionStart"], (int)chunks[2]["PositionEnd"] });
            Assert.Equal("  segregation unconstitutional.\r", (string)chunks[2]["Text"]);
            Assert.Equal(ShimDocument.Second + "\r", (string)chunks[3]["Text"]);

            Assert.Equal(3, JArray.Parse(d.Shim.GetParagraphs()).Count);
            var footnote = JArray.Parse(d.Shim.GetFootnotes()).Single();
            Assert.Contains(ShimDocument.Plessy, (string)footnote["Text"]);
            Assert.Empty(JArray.Parse(d.Shim.GetEndnotes()));
            Assert.Equal(1, d.Shim.GetPageCount());
            Assert.True(d.Shim.DoesDocumentHasContent());
            Assert.False(new ShimDocument("").Shim.DoesDocumentHasContent());

            int second = d.At("Later");
            var inRange = JArray.Parse(d.Shim.GetParagraphsForRange("{\"Start\":" + second + ",\"End\":" + (second + 5) + "}"));
            Assert.Equal(ShimDocument.Second + "\r", (string)inRange.Single()["Range"]["Text"]);

            JArray async = null;
            d.Shim.GetDocumentChunksAsync(false, "US", "view", new Callback(json => async = JArray.Parse(json)));
            Assert.Equal(new[] { 0, 0, 1 }, async.Select(c => (int)c["Location"]));
            Assert.Equal(" See also " + ShimDocument.Plessy + ".\r", (string)async[2]["Text"]);
        }

        /// <summary>
        /// Job 1 with local cite finding: each citation the finder sees becomes a chunk of its own.
        /// </summary>
        [Fact]
        public void LocalCiteFindingAddsAChunkPerCitation()
        {
            var d = new ShimDocument();
            var chunks = JArray.Parse(d.Shim.GetDocumentChunksV2(true, "US", "view"));

            var texts = chunks.Select(c => (string)c["Text"]).ToList();
            Assert.Contains(ShimDocument.Brown, texts);
            Assert.Contains(ShimDocument.Roe, texts);
        }

        /// <summary>
        /// A cite with a history phrase runs on to the end of the cite after it and no further;
        /// optional hyphens (removed by cleaning) before a cite, in its paragraph or an earlier one,
        /// don't move it; a cite found with a longer name in the whole text than in its paragraph
        /// is reported once.
        /// </summary>
        [Fact]
        public void LocalCitesAreEachReportedOnceWithTheirOwnText()
        {
            const string affirmed = ShimDocument.Brown + ", aff'd, 349 U.S. 294 (1955)";
            var d = new ShimDocument(affirmed + "; " + ShimDocument.Roe + ".");
            var expected = new[] { affirmed, ShimDocument.Roe };
            Assert.Equal(expected, JArray.Parse(d.Shim.GetDocumentChunksV2(true, "US", "view")).Select(c => (string)c["Text"]));
            JArray async = null;
            d.Shim.GetDocumentChunksAsync(true, "US", "view", new Callback(json => async = JArray.Parse(json)));
            Assert.Equal(expected, async.Select(c => (string)c["Text"]));

            d = new ShimDocument("The ex\u001fcel\u001flent court in " + ShimDocument.Brown + " held.");
            d.Shim.GetDocumentChunksAsync(true, "US", "view", new Callback(json => async = JArray.Parse(json)));
            Assert.Equal(ShimDocument.Brown, (string)async.Single()["Text"]);
            d = new ShimDocument("The ex\u001fcel\u001flent court held.\r" + ShimDocument.Brown + " held.");
            d.Shim.GetDocumentChunksAsync(true, "US", "view", new Callback(json => async = JArray.Parse(json)));
            Assert.Equal(ShimDocument.Brown, (string)async.Single()["Text"]);

            d = new ShimDocument("Cal. Penal Code, \u00a7 187 applies.\rIn Texas, " + ShimDocument.Roe + " applies.");
            var texts = JArray.Parse(d.Shim.GetDocumentChunksV2(true, "CA", "view")).Select(c => (string)c["Text"]).ToList();
            Assert.Equal(new[] { ShimDocument.Roe }, texts.Where(t => t.Contains("Roe")));
        }

        /// <summary>A failure on the chunking thread is thrown to the caller instead of ending the process.</summary>
        [Fact]
        public void ChunkingFailuresReachTheCaller()
        {
            var d = new ShimDocument();
            var chunker = new Jalsalix.DocumentShim.DocumentChunker(new WordDomOperations(d.App, d.Doc, d.Doc.ActiveWindow));
            Assert.Throws<OperationCanceledException>(() => chunker.GetChunksAsync(new CancellationToken(true)));
        }

        /// <summary>The page script's callback: its "call" method gets the receiver and the JSON.</summary>
        public sealed class Callback
        {
            private readonly System.Action<string> action;
            public Callback(System.Action<string> action) { this.action = action; }
            public void call(object receiver, object json) => action((string)json);
        }
    }
}
