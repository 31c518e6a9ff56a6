/*
 * Tests how FeatureGroup renders ribbon XML: a group element with its id and label, one separator
 * per section ordered by SortOrder, the skipping of sections whose features are all hidden, an
 * empty string when nothing is set, and XML escaping of the label.
 */
using Jalsalix.Utility;
using Xunit;

namespace Jalsalix.Tests.Utility
{
    public class RibbonXmlTests
    {
        [Fact]
        public void GroupRendersItsSectionsInSortOrderWithSeparatorsForVisibleFeatures()
        {
            var group = new FeatureGroup { Id = "grpProducts", Label = "Products" };
            var second = new Section { Id = "secTools", IncludeSeparator = true, SortOrder = 2 };
            second.Add("tools", new Feature { Id = "tools", Visible = true });
            var first = new Section { Id = "secMain", IncludeSeparator = true, SortOrder = 1 };
            first.Add("main", new Feature { Id = "main", Visible = true });
            var hidden = new Section { Id = "secHidden", IncludeSeparator = true, SortOrder = 3 };
            hidden.Add("hidden", new Feature { Id = "hidden", Visible = false });
            // Sections are added in the order 2, 1, 3, so the expected output shows they are
            // sorted by SortOrder rather than kept in insertion order.
            group.Add(second.Id, second);
            group.Add(first.Id, first);
            group.Add(hidden.Id, hidden);

            // The section with only a hidden feature renders nothing, and the visible sections
            // each appear only as a separator carrying the section's id.
            Assert.Equal(
                "<group id=\"grpProducts\" label=\"Products\">" +
                "<separator id=\"secMain\" getVisible=\"GetVisibleEnable\" />" +
                "<separator id=\"secTools\" getVisible=\"GetVisibleEnable\" />" +
                "</group>",
                group.ToRibbonXml());
        }

        [Fact]
        public void GroupWithoutIdLabelOrSectionsRendersNothing()
        {
            // A group with no id, no label and no sections yields an empty string rather than an
            // empty group element.
            Assert.Equal(string.Empty, new FeatureGroup().ToRibbonXml());
        }

        [Fact]
        public void GroupLabelIsEscaped()
        {
            // &, the double quote, < and > in the label become &amp;, &quot;, &lt; and &gt;.
            Assert.Equal("<group id=\"grp\" label=\"Cite &amp; &quot;Check&quot; &lt;1&gt;\"></group>",
                new FeatureGroup { Id = "grp", Label = "Cite & \"Check\" <1>" }.ToRibbonXml());
        }
    }
}
