/*
 * Translates between the engine's publication category and this library's CategoryType in both
 * directions, keeping both values so either name can be produced. Engine-built instances come from
 * the public constructor. FromInt builds one from a CategoryType number and derives the engine
 * value from it. The two private mapping methods are inverses for the six named categories;
 * everything else becomes None on one side and wgUnknown on the other.
 */
using Newtonsoft.Json;

namespace Jalsalix.LocalCiteFinder
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CiteCategory
    {
        /// <summary>
        /// cat is the library value and wcl_cat the engine value. Both are set in each constructor
        /// and are not changed afterwards.
        /// </summary>
        private CategoryType cat;
        private Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum wcl_cat;

        /// <summary>
        /// Member order gives the integers FromInt accepts: None is 0, Admin 1, Caselaw 2, and so
        /// on up to Statute at 6.
        /// </summary>
        public enum CategoryType
        {
            None,
            Admin,
            Caselaw,
            CourtRule,
            LawReviewAndJournal,
            Regulation,
            Statute
        }

        public CiteCategory(Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum category)
        {
            // The engine value is kept as given, even when it has no CategoryType match, so
            // ToCiteFinderCategoryString still shows the original name.
            wcl_cat = category;
            cat = CategoryFromCiteFinderCategory(category);
        }

        private CiteCategory(CategoryType type)
        {
            wcl_cat = CiteFinderCategoryFromCategory(type);
            cat = type;
        }

        [JsonProperty()]
        public CategoryType Category
        {
            get
            {
                return cat;
            }
        }

        /// <summary>
        /// The category whose CategoryType value is the argument.
        /// </summary>
        public static CiteCategory FromInt(int i)
        {
            // The cast is not range-checked. FromInt(2) yields Caselaw with wgLaw, while
            // FromInt(9) yields an unnamed CategoryType 9 whose engine value is wgUnknown and
            // whose ToString is 9.
            return new CiteCategory((CategoryType)i);
        }

        /// <summary>
        /// Returns the engine enum member name, such as wgStatutes.
        /// </summary>
        public string ToCiteFinderCategoryString()
        {
            return wcl_cat.ToString();
        }

        public override string ToString()
        {
            return cat.ToString();
        }

        private static CategoryType CategoryFromCiteFinderCategory(Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum category)
        {
            // Engine categories outside the six listed cases, wgUnknown among them, become None.
            CategoryType ret = CategoryType.None;
            switch (category)
            {
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgAdmin:
                    ret = CategoryType.Admin;
                    break;
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgCourtRules:
                    ret = CategoryType.CourtRule;
                    break;
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgLaw:
                    ret = CategoryType.Caselaw;
                    break;
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgLawReviewAndJournals:
                    ret = CategoryType.LawReviewAndJournal;
                    break;
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgRegulations:
                    ret = CategoryType.Regulation;
                    break;
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgStatutes:
                    ret = CategoryType.Statute;
                    break;
            }
            return ret;
        }

        private static Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum CiteFinderCategoryFromCategory(CategoryType cat)
        {
            // None, or any CategoryType outside the named cases, maps back to wgUnknown.
            Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum ret = Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgUnknown;
            switch (cat)
            {
                case CategoryType.Admin:
                    ret = Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgAdmin;
                    break;
                case CategoryType.CourtRule:
                    ret = Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgCourtRules;
                    break;
                case CategoryType.Caselaw:
                    ret = Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgLaw;
                    break;
                case CategoryType.LawReviewAndJournal:
                    ret = Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgLawReviewAndJournals;
                    break;
                case CategoryType.Regulation:
                    ret = Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgRegulations;
                    break;
                case CategoryType.Statute:
                    ret = Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationCategoryEnum.wgStatutes;
                    break;
            }
            return ret;
        }
    }
}
