// Stand-in for the type library of the West citation recognizer (DesktopCiteFinder COM server): the enums, option
// interfaces and classes, the citation interface and the event interface that Jalsalix.LocalCiteFinder uses.
using System.Runtime.InteropServices;

namespace Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder
{
    public enum wgCiteFormEnum
    {
        wgCitationForm,
        wgShortForm,
        wgDuplicateCitationForm,
        wgId,
        wgSupra,
        wgInfra,
        wgExplanatoryForm,
        wgUnderline
    }

    public enum wgPublicationCategoryEnum
    {
        wgUnknown,
        wgLaw,
        wgStatutes,
        wgRegulations,
        wgCourtRules,
        wgLawReviewAndJournals,
        wgAdmin
    }

    public enum wgPublicationJurisdictionEnum
    {
        wgUnknownJurisdiction,
        wgFederal,
        wgState
    }

    /// <summary>
    /// Event interface of the recognizer: FoundCite is called once per citation, with an IWestGroupCitation2.
    /// </summary>
    [ComVisible(true)]
    [Guid("b914480a-9850-11dc-8df5-0019b928b201")]
    public interface IWestGroupCiteFinderEvent
    {
        void FoundCite(object pIUnk);
    }

    /// <summary>
    /// One recognized citation. Char counts are 0-based, the end inclusive; index 0 of the per-publication getters is
    /// the primary publication, 1..Parallels-1 the parallel citations.
    /// </summary>
    public interface IWestGroupCitation2
    {
        int StartPosition { get; }
        int EndPosition { get; }
        int StartCharCount { get; }
        int EndCharCount { get; }
        string CiteText { get; }
        string MatchText { get; }
        string Link { get; }
        string Title { get; }
        string Court { get; }
        string Date { get; }
        string HereInAfter { get; }
        string ExplanatoryPhrase { get; }
        string PrePublicationText { get; }
        string PostPublicationText { get; }
        wgCiteFormEnum Form { get; }
        wgPublicationCategoryEnum Category { get; }
        wgPublicationJurisdictionEnum Jurisdiction { get; }
        int CiteNumber { get; }
        int Parallels { get; }
        int ParallelIndex { get; }
        int MatchParallelIndex { get; }
        int InstaCite { get; }
        int InternetFind { get; }
        void get_DisplayName(int index, out string value);
        void get_Publication(int index, out string value);
        void get_Volume(int index, out string value);
        void get_Page(int index, out string value);
        void get_ExtensionPage(int index, out string value);
        void get_UserDefinedPub(int index, out int value);
        void get_WestPublication(int index, out int value);
    }

    /// <summary>
    /// Search options; 1 turns a kind of citation on, 0 off.
    /// </summary>
    public interface IWestGroupCiteFinderOptions2
    {
        int FindCaselaw { get; set; }
        int FindStatutes { get; set; }
        int FindRegulations { get; set; }
        int FindCourtRules { get; set; }
        int FindLawReviewsAndJournals { get; set; }
        int FindAdmins { get; set; }
        int FindShortForms { get; set; }
        int FindCitesInParens { get; set; }
    }

    public interface IWestGroupCiteFinderOptions3 : IWestGroupCiteFinderOptions2
    {
        /// <summary>Citations with blank volume or page, such as "___ U.S. ___".</summary>
        int FindProformaCites { get; set; }
    }

    public interface IWestGroupCiteFinderOptions4 : IWestGroupCiteFinderOptions3
    {
        /// <summary>File of local abbreviations ("alias|publication" lines), beside the recognizer unless rooted.</summary>
        string LocalJurisdictionAbbrvFile { get; set; }
        /// <summary>File of local publications (same line format as the built-in table), beside the recognizer unless rooted.</summary>
        string LocalJurisdictionPubsFile { get; set; }
    }

    public interface IWestGroupCiteLinkOptions3
    {
        /// <summary>Link product; publications of the table marked for a product are found only under it.</summary>
        string ProductName { get; set; }
    }

    /// <summary>
    /// Defaults: every category and short forms on; cites in parentheses and pro-forma cites off.
    /// </summary>
    public class WestGroupCiteFinderOptionsClass : IWestGroupCiteFinderOptions4
    {
        public int FindCaselaw { get; set; } = 1;
        public int FindStatutes { get; set; } = 1;
        public int FindRegulations { get; set; } = 1;
        public int FindCourtRules { get; set; } = 1;
        public int FindLawReviewsAndJournals { get; set; } = 1;
        public int FindAdmins { get; set; } = 1;
        public int FindShortForms { get; set; } = 1;
        public int FindCitesInParens { get; set; }
        public int FindProformaCites { get; set; }
        public string LocalJurisdictionAbbrvFile { get; set; }
        public string LocalJurisdictionPubsFile { get; set; }
    }

    public class WestGroupCiteLinkOptionsClass : IWestGroupCiteLinkOptions3
    {
        public string ProductName { get; set; }
    }
}
