/*
 * Tests smaller pieces of the document layer separately. These are the tag parser and HTML
 * renderer for formatted text, JSON handling of chunks and citations, link insertion across the
 * body and a footnote, parsing of table-of-authorities entry codes, long text search, and
 * table-of-contents reading with offset highlighting. Each test builds its own ShimDocument, so
 * tests share no state. Most go through the shim's JSON string calls, and two call
 * WordDomOperations directly on the same application, document and window.
 */
using System;
using System.Linq;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentCitations;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.DocumentShim.TextFormatting;
using Jalsalix.DocumentShim.Word;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Jalsalix.Tests.DocumentShim
{
    public class RuleTests
    {
        [Fact]
        public void TagsParseToStepsOnTheStrippedTextAndStepsRenderAsNestedHtml()
        {
            var formatter = new TextFormatter();
            const string tagged = "<em>Brown <strong>v.</strong> Board</em>, 347 <u>U.S.</u> 483";

            var steps = formatter.GetFormattingSteps(tagged).ToList();
            Assert.Equal("Brown v. Board, 347 U.S. 483", formatter.StripFormattingTokens(tagged));
            // Steps are ordered by where their closing tag falls, so the nested strong, closed
            // first, comes before its em. Positions index the stripped text with an exclusive end:
            // "v." covers offsets 6 and 7 and ends at 8, and "U.S." starts at 20, after "Brown v.
            // Board, 347 ".
            Assert.Equal(new[] { "strong 6-8", "em 0-14", "u 20-24" },
                steps.Select(s => s.FormattingToken.TokenText + " " + s.PositionStart + "-" + s.PositionEnd));
            // Rendering the steps over the stripped text must give back the original tags exactly,
            // nesting included.
            Assert.Equal(tagged, formatter.ConvertToHtml(steps, new JalsalixRange { Text = "Brown v. Board, 347 U.S. 483" }));
            // With no steps, the range's text comes back unchanged.
            Assert.Equal("plain", formatter.ConvertToHtml(new System.Collections.Generic.List<FormattingStep>(), new JalsalixRange { Text = "plain" }));
        }

        [Fact]
        public void JsonNullReadsAsNoChunksAndACitationIsWrittenWithoutItsWordRange()
        {
            // The JSON literal null reads as a null list, not an empty one.
            Assert.Null("null".ToChunks());
            var d = new ShimDocument();
            var citation = new CobaltDraftingCitation { Text = ShimDocument.Brown, Range = d.Doc.Range(d.At("Brown"), d.At("Brown") + 5) };
            // The indexer returns null only when the property is absent, so the Word range is left
            // out of the JSON entirely.
            Assert.Null(JObject.Parse(JsonConvert.SerializeObject(citation))["Range"]);
        }

        /// <summary>
        /// Links are put in from the end of each story backwards, so the fields inserted for later
        /// links do not move the earlier ones; given in document order, each still lands on its text.
        /// </summary>
        [Fact]
        public void LinksGivenInDocumentOrderEachLandOnTheirCitation()
        {
            var d = new ShimDocument();
            var footnote = d.Doc.Footnotes[1].Range;
            // Footnote offsets belong to the footnote story, so the position inside the note's
            // text is shifted by the note range's start.
            int plessy = footnote.Text.IndexOf(ShimDocument.Plessy, StringComparison.Ordinal) + footnote.Start;
            // Location 0 marks the body and 1 a footnote, with LocationIndex 1 naming the first
            // note. Each URL ends in the cite's first word, which is what the lookups below key
            // on.
            var links = new[] { (ShimDocument.Brown, d.At(ShimDocument.Brown), 0), (ShimDocument.Roe, d.At(ShimDocument.Roe), 0), (ShimDocument.Plessy, plessy, 1) }
                .Select(l => new JalsalixLink { Url = "https://example.com/" + l.Item1.Split(' ')[0], Range = new JalsalixRange { Start = l.Item2, End = l.Item2 + l.Item1.Length, Text = l.Item1, Location = (Jalsalix.DocumentShim.DocumentChunk.Chunk.Location)l.Item3, LocationIndex = 1 } });

            d.Shim.InsertLinks(JsonConvert.SerializeObject(links));

            // ToDictionary throws on a repeated URL, so two links with the same address would fail
            // here too.
            var found = JArray.Parse(d.Shim.GetTextHyperLinksByRegEx("example", false)).ToDictionary(l => (string)l["Url"], l => (string)l["Range"]["Text"]);
            Assert.Equal(ShimDocument.Brown, found["https://example.com/Brown"]);
            Assert.Equal(ShimDocument.Roe, found["https://example.com/Roe"]);
            Assert.Equal(ShimDocument.Plessy, found["https://example.com/Plessy"]);
        }

        [Fact]
        public void TaFieldCodesParseIntoTagsAndMalformedOnesAreLeftOut()
        {
            var d = new ShimDocument();
            object type = Word.WdFieldType.wdFieldTOAEntry, missing = Type.Missing;
            // Both fields go in at the document start. The good code carries the long form, the
            // short form and category 1, while the bad one has an unclosed quote, so only one tag
            // may come back.
            object good = "\\l \"Brown v. Board of Education, 347 U.S. 483 (1954)\" \\s \"A;dabmci_1_1;;0;Brown\" \\c 1", bad = "\\l \"unterminated long form";
            d.Doc.Fields.Add(d.Doc.Range(0, 0), ref type, ref good, ref missing);
            d.Doc.Fields.Add(d.Doc.Range(0, 0), ref type, ref bad, ref missing);

            var tag = JArray.Parse(d.Shim.GetTableOfAuthoritiesTags(null, null)).Single();
            Assert.Equal(ShimDocument.Brown, (string)tag["LongForm"]);
            Assert.Equal("A;dabmci_1_1;;0;Brown", (string)tag["ShortForm"]);
            // The category is compared after trimming, so spacing around the switch value doesn't
            // matter.
            Assert.Equal("1", ((string)tag["Category"]).Trim());
        }

        [Fact]
        public void TextLongerThanOneFindPieceIsFoundPastAnEarlierMatchOfItsLastPiece()
        {
            // The cite is 303 characters (254 letters, a space and the 48-character Brown), which
            // is longer than Word's 255-character Find limit. It ends with Brown, which also opens
            // the document, so the search must skip that earlier match.
            string cite = new string('a', 254) + " " + ShimDocument.Brown;
            var d = new ShimDocument(ShimDocument.Brown + " first. " + cite + " last.");

            var found = JsonConvert.DeserializeObject<JalsalixRange>(d.Shim.SelectText(cite));

            // The expected start is 56, past Brown and " first. ".
            Assert.Equal(d.At(cite), found.Start);
            Assert.Equal(cite, d.App.Selection.Text);
        }

        [Fact]
        public void TablesOfContentsAreAllReadAndAHighlightCoversOffsetAndLength()
        {
            var d = new ShimDocument();
            var ops = new WordDomOperations(d.App, d.Doc, d.Doc.ActiveWindow);
            // Offset 13 is just past "The court in ", so a length of 5 covers "Brown".
            ops.HighlightDocumentUsingOffsetAndLength(d.At("Brown"), 5);
            Assert.Equal("Brown", d.App.Selection.Text);

            object type = Word.WdFieldType.wdFieldTOC, text = "\\o \"1-3\"", missing = Type.Missing;
            // The TOC field covers outline levels 1 to 3. The document has no headings, but the
            // table itself must still be read back.
            d.Doc.Fields.Add(d.Doc.Range(0, 0), ref type, ref text, ref missing);
            Assert.Single(ops.GetTableOfContents());
        }
    }
}
