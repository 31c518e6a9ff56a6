/*
 * Checks how the text cleaner maps typographic and control characters, and how it drops unit
 * separators while reporting where each one stood.
 */
using System.Collections.Generic;
using Jalsalix.Utility;
using Xunit;

namespace Jalsalix.Tests.Utility
{
    public class TextProcessingTests
    {
        [Fact]
        public void CleanTextMapsTypographicCharactersAndCutsDotLeaderPageNumber()
        {
            var text = "Smith\u00a0v.\u2003Jones \u201cA\u201d\u2014B\u0007\nC....... 12";

            // The bell and the newline each become a space, and the dot leader is cut together
            // with its page number.
            Assert.Equal("Smith v. Jones \"A\"-B  C", TextProcessing.GetCleanText(text));
            Assert.Equal("Smith\u00a0v. Jones \"A\"\u2014B  C", TextProcessing.GetCleanTextWithNonbreakingChars(text));
            Assert.Equal("a b", TextProcessing.GetCleanText("a/b", true));
        }

        [Fact]
        public void UnitSeparatorsAreRemovedAndTheirPositionsReported()
        {
            List<int> removed;
            var clean = TextProcessing.GetCleanTextWithMissingCharactersIndex("ab\u001fcd\u001f", out removed);

            Assert.Equal("abcd", clean);
            // The positions index the input string, where the separators sit at 2 and 5.
            Assert.Equal(new[] { 2, 5 }, removed);
        }
    }
}
