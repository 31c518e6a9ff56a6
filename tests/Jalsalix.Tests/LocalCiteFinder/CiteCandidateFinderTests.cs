/*
 * Runs CiteCandidateFinder over fixed text and compares each reported candidate's text, category
 * and form with the expected values. Find is the single path into the finder:
 * GetCitationCandidates fills the finder's CiteCandidates collection, and Find copies it into an
 * array. The constructor arguments vary between tests to show how the parenthetical and pro-forma
 * flags, the jurisdiction, the product view id and the last flag change what is found.
 */
using System.Linq;
using Jalsalix.LocalCiteFinder;
using Xunit;

namespace Jalsalix.Tests.LocalCiteFinder
{
    public class CiteCandidateFinderTests
    {
        /// <summary>
        /// Holds nine citations: one with parallels, an Id. cite, a statute, a regulation, a case
        /// followed by subsequent history, a supra cite, a cite inside a parenthetical and a
        /// journal article.
        /// </summary>
        private const string Brief =
            "See Brown v. Board of Education, 347 U.S. 483, 495, 74 S. Ct. 686, 98 L. Ed. 873 (1954). Id. at 494. " +
            "Claims under 42 U.S.C. § 1983 and 29 C.F.R. § 1604.11 differ. " +
            "Smith v. Jones, 123 F.3d 456, 460 (9th Cir. 1997), aff'd, 200 F.3d 20 (2d Cir. 2000). " +
            "Brown, supra, at 490 (citing Roe v. Wade, 410 U.S. 113 (1973)). 100 Harv. L. Rev. 1 (1987).";

        private static CiteCandidate[] Find(CiteCandidateFinder finder, string text, bool caseLawOnly = false, int sequence = 0)
        {
            finder.GetCitationCandidates(text, sequence, caseLawOnly);
            return finder.CiteCandidates.Items.ToArray();
        }

        [Fact]
        public void GetCitationCandidates_ReportsEachCitationOfTheText()
        {
            var finder = new CiteCandidateFinder(true, true, null, null, false);

            var found = Find(finder, Brief, sequence: 3);

            Assert.Equal(new[]
            {
                "Brown v. Board of Education, 347 U.S. 483, 495, 74 S. Ct. 686, 98 L. Ed. 873 (1954)|Caselaw|Main",
                "Id. at 494|Caselaw|Id",
                "42 U.S.C. § 1983|Statute|Main",
                "29 C.F.R. § 1604.11|Regulation|Main",
                "Smith v. Jones, 123 F.3d 456, 460 (9th Cir. 1997)|Caselaw|Main",
                "200 F.3d 20 (2d Cir. 2000)|Caselaw|Main",
                "Brown, supra, at 490|Caselaw|Supra",
                "Roe v. Wade, 410 U.S. 113 (1973)|Caselaw|Main",
                "100 Harv. L. Rev. 1 (1987)|LawReviewAndJournal|Main",
            }, found.Select(c => c.FullCiteText + "|" + c.CiteCategory + "|" + c.Form).ToArray());
            // StartCharCount and Length must map each candidate back onto the exact substring of
            // Brief it came from.
            Assert.All(found, c => Assert.Equal(c.FullCiteText, Brief.Substring(c.StartCharCount, c.Length)));
            Assert.All(found, c => Assert.Equal(3, c.SequenceNumber));
            // The first citation names three reporters after its pin cite, and the finder reports
            // 3 parallels for it.
            Assert.Equal(3, found[0].PallalelsCount);
            // The supra cite at index 6 normalizes to the reporter cite of the case it refers back
            // to.
            Assert.Equal("347 U.S. 483", found[6].NormalizedCiteText);
            // The history phrase is attached to the case at index 4, while the affirming case that
            // follows is reported separately at index 5.
            Assert.Equal("aff'd", found[4].HistoryPhrase);
            finder.Dispose();
        }

        [Fact]
        public void GetCitationCandidates_CaseLawOnlyDropsStatutesRegulationsAndJournals()
        {
            var found = Find(new CiteCandidateFinder(true, true, null, null, false), Brief, caseLawOnly: true);

            // Six of Brief's nine citations are case law; the statute, regulation and journal
            // entries are dropped.
            Assert.Equal(6, found.Length);
            Assert.All(found, c => Assert.Equal(CiteCategory.CategoryType.Caselaw, c.CiteCategory.Category));
        }

        [Fact]
        public void GetCitationCandidates_FoundCiteV2KeepsOnlyMainAndDuplicateForms()
        {
            // As Jalsalix.DocumentShim's GetLocalCiteChunks constructs it.
            var finder = new CiteCandidateFinder(true, true, null, null, true);

            // The text holds a full cite, an Id. cite, a short form and a repeated full cite; only
            // the first and the repeat are expected to remain.
            var found = Find(finder, "Roe v. Wade, 410 U.S. 113 (1973). Id. at 120. Roe, 410 U.S. at 115. Roe v. Wade, 410 U.S. 113.");

            Assert.Equal(new[] { Form.Main, Form.Duplicate }, found.Select(c => c.Form).ToArray());
        }

        [Fact]
        public void GetCitationCandidates_CitesInParensAndProFormaCitesOnlyWhenAsked()
        {
            const string text = "Brown, supra (citing Roe v. Wade, 410 U.S. 113 (1973)); Doe v. Bolton, ___ U.S. ___ (2024).";

            // With both flags false, neither the cite in the parenthetical nor the one with blanks
            // for volume and page is found.
            Assert.Empty(Find(new CiteCandidateFinder(false, false, null, null, true), text));
            // The parens and pro-forma settings win over the case-law-only preset.
            Assert.Equal(2, Find(new CiteCandidateFinder(true, true, null, null, true), text, caseLawOnly: true).Length);
        }

        [Theory]
        [InlineData("California", "Statute Caselaw")]
        [InlineData("CA", "Statute Caselaw")]
        [InlineData("NY", "")]
        public void GetCitationCandidates_CaliforniaFindsLocalCodesAndReporters(string jurisdiction, string categories)
        {
            // The California jurisdiction, given in full or as CA, adds a code section and a state
            // reporter cite; NY finds neither of them.
            var found = Find(new CiteCandidateFinder(true, true, jurisdiction, null, false), "Penal Code, § 187; People v. Lee, 10 Cal. 4th 1 (1995).");

            // The categories' string forms are joined with spaces, so no candidates give an empty
            // string.
            Assert.Equal(categories, string.Join(" ", found.Select(c => c.CiteCategory)));
        }

        [Theory]
        [InlineData("DACA", 1)]
        [InlineData("WLUS", 0)]
        public void GetCitationCandidates_CanadianReportersOnlyForTheCanadianProductView(string productViewId, int expected)
        {
            var finder = new CiteCandidateFinder(true, true, null, productViewId, false);

            // Only the DACA product view finds the bracketed-year reporter cite; WLUS finds
            // nothing.
            Assert.Equal(expected, Find(finder, "R. v. Oakes, [1986] 1 S.C.R. 103.").Length);
            finder.Dispose();
            // Disposing a second time is expected not to throw.
            finder.Dispose();
        }

        [Fact]
        public void FromInt_GivesTheCategoryOfThatValue()
        {
            var category = CiteCategory.FromInt((int)CiteCategory.CategoryType.Statute);

            Assert.Equal(CiteCategory.CategoryType.Statute, category.Category);
            // Maps the category to the name string that the cite finder uses for it.
            Assert.Equal("wgStatutes", category.ToCiteFinderCategoryString());
        }
    }
}
