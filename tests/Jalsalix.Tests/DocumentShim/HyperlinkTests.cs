using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Jalsalix.DocumentShim;
using Jalsalix.DocumentShim.DocumentObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Jalsalix.Tests.DocumentShim
{
    public class HyperlinkTests
    {
        private static JalsalixRange RangeOf(ShimDocument d, string text) =>
            new JalsalixRange { Start = d.At(text), End = d.At(text) + text.Length, Text = text };

        /// <summary>A blank placeholder flag picture, as a local file.</summary>
        internal static string FlagFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "ds_flag_" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
            return path;
        }

        private static void WaitForFlags(ShimDocument d)
        {
            for (int i = 0; i < 200 && d.Shim.GetTaskStatus() != "RanToCompletion"; i++)
            {
                Thread.Sleep(25);
            }
            Assert.Equal("RanToCompletion", d.Shim.GetTaskStatus());
        }

        /// <summary>
        /// Job 3: a link and a flag go on a citation, are read back as a pair and by pattern, and
        /// are deleted again, leaving the text as it was.
        /// </summary>
        [Fact]
        public void LinksAndFlagsAreInsertedReadAndDeleted()
        {
            var d = new ShimDocument();
            string text = d.Text;
            d.Shim.AddBookmarks(BookmarkTests.Bookmarks(d, ("dabmci_2", ShimDocument.Roe)));
            // Positions are taken before any link field goes in; the later citation is linked first.
            var brown = RangeOf(d, ShimDocument.Brown);
            var roe = RangeOf(d, ShimDocument.Roe);
            var flag = new LinkedImage { Bookmark = "dabmci_2", ImageUrl = FlagFile(), LinkUrl = "https://example.com/keycite/roe", Tooltip = "Negative treatment" };
            d.Shim.InsertFlagsAndLinks(JsonConvert.SerializeObject(new[] { new FlagLinkPair { Range = roe, Link = new JalsalixLink { Range = roe, Url = "https://example.com/cite/roe" }, Flag = flag } }));
            WaitForFlags(d);
            d.Shim.InsertLink(JsonConvert.SerializeObject(new JalsalixLink { Range = brown, Url = "https://example.com/cite/brown" }));

            Assert.Equal(new[] { "https://example.com/cite/brown", "https://example.com/cite/roe" },
                JArray.Parse(d.Shim.GetTextHyperLinksByRegEx("example\\.com/cite", true)).Select(l => (string)l["Url"]));
            Assert.Equal(1, d.Doc.InlineShapes.Count);
            var image = JArray.Parse(d.Shim.GetLinkedImages("keycite", "legacy-none", "km-none", "", null)).Single();
            Assert.Equal("Negative treatment", (string)image["Tooltip"]);
            Assert.Equal(ShimDocument.Roe, (string)image["TextContent"]);
            var pairs = JArray.Parse(d.Shim.GetTextLinksAndImagePairs("example\\.com/cite", "keycite", "", null));
            Assert.Equal("https://example.com/keycite/roe", (string)pairs.Single(p => p["Flag"].HasValues)["Flag"]["LinkUrl"]);

            d.Shim.DeleteLinkedImagesByRegEx("keycite");
            Assert.Equal(0, d.Doc.InlineShapes.Count);
            var deleted = JArray.Parse(d.Shim.DeleteTextHyperLinksByRegEx("example\\.com/cite"));
            Assert.Equal(2, deleted.Count);
            Assert.Equal(0, d.Doc.Hyperlinks.Count);
            Assert.Equal(text, d.Text);
        }

        /// <summary>
        /// Several flags on one citation go in before its link in list order, the space after the
        /// last; a KM flag goes after the citation with a space before it.
        /// </summary>
        [Fact]
        public void FlagsGoBeforeTheirCitationInListOrderAndTheKmFlagAfterIt()
        {
            var d = new ShimDocument();
            d.Shim.AddBookmarks(BookmarkTests.Bookmarks(d, ("dabmci_2", ShimDocument.Roe)));
            var roe = RangeOf(d, ShimDocument.Roe);
            LinkedImage Flag(string name) => new LinkedImage { Bookmark = "dabmci_2", ImageUrl = FlagFile(), LinkUrl = "https://example.com/keycite/" + name, Tooltip = name };
            var data = new FlagsLinkData { Range = roe, Link = new JalsalixLink { Range = roe, Url = "https://example.com/cite/roe" }, Flags = new[] { Flag("red"), Flag("yellow") }.ToList(), KmFlag = Flag("km") };

            d.Shim.InsertMultipleFlagsAndALink(JsonConvert.SerializeObject(new[] { data }), true, false);
            WaitForFlags(d);

            Assert.Equal(new[] { "red", "yellow", "km" }, JArray.Parse(d.Shim.GetLinkedImagesByRegEx("keycite")).Select(i => (string)i["Tooltip"]));
            Assert.Contains("followed \u0001\u0001 " + ShimDocument.Roe + " \u0001.", d.Text);
        }

        /// <summary>
        /// A link that fails to go in (its range has no text to find) leaves the link after it on
        /// its own citation, not on the failed one's, in both flag-and-link calls.
        /// </summary>
        [Fact]
        public void ALinkThatFailsLeavesTheNextLinkOnItsOwnCitation()
        {
            foreach (bool multiple in new[] { false, true })
            {
                var d = new ShimDocument(ShimDocument.First + "\rAgain " + ShimDocument.Brown + ".");
                int first = d.At(ShimDocument.Brown), again = d.Text.LastIndexOf(ShimDocument.Brown, StringComparison.Ordinal);
                var links = new[]
                {
                    new JalsalixLink { Range = new JalsalixRange { Start = again, End = again + ShimDocument.Brown.Length }, Url = "https://example.com/cite/again" },
                    new JalsalixLink { Range = RangeOf(d, ShimDocument.Brown), Url = "https://example.com/cite/brown" }
                };
                if (multiple)
                {
                    d.Shim.InsertMultipleFlagsAndALink(JsonConvert.SerializeObject(links.Select(l => new FlagsLinkData { Range = l.Range, Link = l, Flags = new List<LinkedImage>() })), false, true);
                }
                else
                {
                    d.Shim.InsertFlagsAndLinks(JsonConvert.SerializeObject(links.Select(l => new FlagLinkPair { Range = l.Range, Link = l })));
                }
                WaitForFlags(d);

                var link = d.Doc.Hyperlinks.Cast<Word.Hyperlink>().Single();
                Assert.Equal("https://example.com/cite/brown", link.Address);
                Assert.Equal(first, link.Range.Start);
            }
        }
    }
}
