// Stand-in for the citation object (IWestGroupCitation2) that the West citation recognizer (DesktopCiteFinder COM
// server) hands to FoundCite.
using System.Collections.Generic;
using System.Linq;

namespace Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder
{
    /// <summary>
    /// One publication reference of a citation: volume (or code title), publication, page (or section, rule number)
    /// and pin page.
    /// </summary>
    internal sealed class PubRef
    {
        public Publication Pub;
        public string Volume = "";
        public string Page = "";
        public string Pin = "";

        public string Link
        {
            get
            {
                string vol = Volume.Length > 0 ? Volume + " " : "";
                switch (Pub.Kind)
                {
                    case PubKind.Section:
                        return vol + Pub.Abbreviation + " § " + Page;
                    case PubKind.Number:
                        return Pub.Abbreviation + " " + Page;
                }
                return Page.Length > 0 ? vol + Pub.Abbreviation + " " + Page : vol + Pub.Abbreviation + " at " + Pin;
            }
        }

        public PubRef Copy()
        {
            return (PubRef)MemberwiseClone();
        }
    }

    internal sealed class Citation : IWestGroupCitation2
    {
        public int Start;
        public int End;
        public bool ProForma;
        /// <summary>The "at" page of an Id., supra or infra form.</summary>
        public string At = "";
        public List<PubRef> Pubs = new List<PubRef>();

        public int StartPosition => Start;
        public int EndPosition => End;
        public int StartCharCount => Start;
        public int EndCharCount => End;
        public string CiteText { get; set; } = "";
        public string MatchText { get; set; } = "";
        public string Link { get; set; } = "";
        public string Title { get; set; } = "";
        public string Court { get; set; } = "";
        public string Date { get; set; } = "";
        public string HereInAfter { get; set; } = "";
        public string ExplanatoryPhrase { get; set; } = "";
        public string PrePublicationText { get; set; } = "";
        public string PostPublicationText { get; set; } = "";
        public wgCiteFormEnum Form { get; set; }
        public wgPublicationCategoryEnum Category { get; set; }
        public wgPublicationJurisdictionEnum Jurisdiction { get; set; }
        public int CiteNumber { get; set; }
        public int MatchParallelIndex { get; set; } = -1;
        public int Parallels => Pubs.Count;
        public int ParallelIndex => Pubs.Count > 0 ? 0 : -1;
        public int InstaCite => Category == wgPublicationCategoryEnum.wgLaw ? 1 : 0;
        public int InternetFind => Pubs.Count > 0 ? 1 : 0;

        public void get_DisplayName(int index, out string value) => value = Pubs[index].Pub.DisplayName;
        public void get_Publication(int index, out string value) => value = Pubs[index].Pub.Abbreviation;
        public void get_Volume(int index, out string value) => value = Pubs[index].Volume;
        public void get_Page(int index, out string value) => value = Pubs[index].Page;
        public void get_ExtensionPage(int index, out string value) => value = Pubs[index].Pin;
        public void get_UserDefinedPub(int index, out int value) => value = Pubs[index].Pub.UserDefined ? 1 : 0;
        public void get_WestPublication(int index, out int value) => value = Pubs[index].Pub.West ? 1 : 0;

        /// <summary>
        /// Makes this short form (short, Id., supra, infra) stand for the authority of an earlier or later citation:
        /// its publications, with this form's pin page on the referred one, and its category, title, court and link.
        /// </summary>
        public void Refer(Citation authority, int index, string pin)
        {
            Pubs = authority.Pubs.Select(p => p.Copy()).ToList();
            if (pin.Length > 0)
            {
                Pubs[index].Pin = pin;
            }
            MatchParallelIndex = index;
            MatchText = authority.Form == wgCiteFormEnum.wgCitationForm || authority.MatchText.Length == 0 ? authority.CiteText : authority.MatchText;
            Category = authority.Category;
            Jurisdiction = authority.Jurisdiction;
            Title = authority.Title;
            Court = authority.Court;
            Date = authority.Date;
            Link = authority.Link;
        }
    }
}
