/*
 * Wraps the citation-recognition engine. Each GetCitationCandidates call restarts the engine
 * session with options built from the constructor settings, adjusts the text, and asks the engine
 * to find cites. The engine reports each match through FoundCite, which the constructor subscribed
 * through a COM connection point. The callback filters by form and appends a CiteCandidate to the
 * shared CiteCandidates list. Candidates accumulate across calls until ClearCiteCandidates is
 * called, and each one is stamped with the SequenceNumber set just before FindCites. Dispose ends
 * the session and unsubscribes; after that, GetCitationCandidates has no engine to call.
 */
using System;
using System.Linq;
using Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder;
using System.Runtime.InteropServices;

namespace Jalsalix.LocalCiteFinder
{
    /// <summary>
    /// The CiteFinder class provides methods to find citation candidates within text.
    /// </summary>
    /// <remarks>
    /// After being used, the Dispose methods must be called to avoid memory leakages.
    /// </remarks>

    public class CiteCandidateFinder : MarshalByRefObject, IDisposable, IWestGroupCiteFinderEvent
    {
        /// <summary>
        /// Copied onto each CiteCandidate when it is built, so it tags every cite found in the text
        /// given to the latest GetCitationCandidates call.
        /// </summary>
        public int SequenceNumber;
        public double OfcTime;
        public double RecTime;
        public double TotalTime;
        bool findCitesInParens;
        readonly bool findProFormaCitations;
        /// <summary>
        /// Init and RemoveCommainCaliforniaCitetext read this on every call, so changing it between
        /// calls takes effect on the next GetCitationCandidates.
        /// </summary>
        public string LocalJurisdiction;
        CiteCandidates citeCandidates;
        WestGroupCiteFinderClass citeFinderEngine;
        readonly string productViewId;
        readonly bool useFoundCiteV2;
        /// <summary>
        /// Cookie returned by Advise; Unadvise needs the same value to drop the subscription.
        /// </summary>
        int adviseCookie;

        /// <summary>
        /// Creates the engine and subscribes this object to its FoundCite events. With useFoundCiteV2 the cites
        /// reported are kept as FoundCiteV2 decides (main and duplicate forms only).
        /// </summary>
        public CiteCandidateFinder(bool findCitesInParens, bool findProFormaCitations, string localJurisdiction, string productViewId, bool useFoundCiteV2)
        {
            this.findCitesInParens = findCitesInParens;
            this.findProFormaCitations = findProFormaCitations;
            LocalJurisdiction = localJurisdiction;
            this.productViewId = productViewId;
            this.useFoundCiteV2 = useFoundCiteV2;
            citeCandidates = new CiteCandidates();
            citeFinderEngine = new WestGroupCiteFinderClass();
            // The subscription is made once here and lasts until Dispose; Init does not redo it
            // when it restarts sessions.
            Advise(citeFinderEngine, out adviseCookie);
        }

        public virtual CiteCandidates CiteCandidates
        {
            get { return citeCandidates; }
        }

        public virtual void ClearCiteCandidates()
        {
            citeCandidates.ClearAll();
        }

        /// <summary>
        /// Ends the engine session, unsubscribes from its events and releases the COM object once
        /// (a managed engine needs no release). Setting the field to null makes later calls do nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (citeFinderEngine != null)
            {
                citeFinderEngine.EndSession();
                // Unadvise runs before the release because it still calls into the engine object.
                Unadvise(citeFinderEngine, adviseCookie);
                if (System.Runtime.InteropServices.Marshal.IsComObject(citeFinderEngine))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(citeFinderEngine);
                citeFinderEngine = null;
            }
        }

        /// <summary>
        /// Engine event callback. Main, short, duplicate, Id, infra and supra forms are kept, while
        /// explanatory and underline forms are dropped. With useFoundCiteV2 set, FoundCiteV2 decides instead.
        /// </summary>
        public void FoundCite(object pIUnk)
        {
            if (useFoundCiteV2)
            {
                FoundCiteV2(pIUnk);
                return;
            }
            IWestGroupCitation2 cite = (IWestGroupCitation2)pIUnk;
            if (cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgCitationForm ||
                  cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgShortForm ||
                  cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgDuplicateCitationForm ||
                  cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgId ||
                  cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgInfra ||
                  cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgSupra
                  )
            {
                CiteCandidate cc = new CiteCandidate(cite, this);
                citeCandidates.Add(cc);
            }
        }

        /// <summary>
        /// Keeps only main and duplicate forms, so short forms, Id, infra and supra references that
        /// FoundCite would keep are dropped here.
        /// </summary>
        public void FoundCiteV2(object pIUnk)
        {
            IWestGroupCitation2 cite = (IWestGroupCitation2)pIUnk;
            if (cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgCitationForm || cite.Form == Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgDuplicateCitationForm)
            {
                CiteCandidate cc = new CiteCandidate(cite, this);
                citeCandidates.Add(cc);
            }
        }

        /// <summary>
        /// Candidates are appended to the existing list, not replaced, so callers clear it between
        /// unrelated texts. The engine session is ended and reopened on every call, so
        /// isCaseLawCitesOnly applies per call.
        /// </summary>
        public virtual void GetCitationCandidates(string candidateText, int sequenceNumber,bool isCaseLawCitesOnly=false)
        {
            Init(isCaseLawCitesOnly);
            // The newline goes after the text, so the positions the engine reports for the
            // original characters are unchanged.
            var text = candidateText + "\n";
            // parse citations without comma
            if (text.IndexOf(",") >= 0)
            {
                // Replacing commas with spaces keeps the text length, so reported positions still
                // line up with candidateText.
                text = RemoveCommainCaliforniaCitetext(text);
            }
            // Set before FindCites so that the FoundCite callbacks for this text stamp the new
            // value.
            SequenceNumber = sequenceNumber;
            citeFinderEngine.FindCites(text);
        }

        private void Advise(object o, out int con_id)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connection_point;
            // Identifier used to look up the event connection point. Unadvise uses the same value,
            // so the two must stay in step.
            Guid g = new Guid("{b914480a-9850-11dc-8df5-0019b928b201}");

            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)o).FindConnectionPoint(ref g, out connection_point);
            // Registers this object, which implements IWestGroupCiteFinderEvent, as the sink that
            // receives FoundCite.
            connection_point.Advise(this, out con_id);
        }

        private void Init(bool isCaseLawOnly = false)
        {
            // Ends any session left open by a previous call before a new one is started with fresh
            // options.
            citeFinderEngine.EndSession();
            // Without the case-law-only flag, the options keep the engine's default values apart
            // from the settings applied below.
            IWestGroupCiteFinderOptions2 options = new WestGroupCiteFinderOptionsClass();
            if (isCaseLawOnly)
            {
                // Case-law-only mode turns on case law, admin and short-form finding and turns the
                // other categories off. Its FindProformaCites of 0 is then overwritten below by
                // the constructor's findProFormaCitations.
                options = (new WestGroupCiteFinderOptionsClass()
                {
                    FindCaselaw = 1,
                    FindCourtRules = 0,
                    FindLawReviewsAndJournals = 0,
                    FindAdmins = 1,
                    FindStatutes = 0,
                    FindRegulations = 0,
                    FindProformaCites = 0,
                    FindShortForms = 1
                });
            }
            options.FindCitesInParens = findCitesInParens ? 1 : 0;
            ((IWestGroupCiteFinderOptions3)options).FindProformaCites = findProFormaCitations ? 1 : 0;
            // The casts reach settings that exist only on the newer option interfaces. The same
            // object is later passed to the session start.
            IWestGroupCiteFinderOptions4 options4 = (IWestGroupCiteFinderOptions4)options;

            // Local jurisdiction data files are chosen only for the exact code NY, or CA (or a name
            // containing "Calif", as RemoveCommainCaliforniaCitetext reads it). Any other value uses
            // the engine defaults.
            if (LocalJurisdiction == "NY")
            {
                options4.LocalJurisdictionAbbrvFile = "nyabbrv.dat";
                options4.LocalJurisdictionPubsFile = "nypubs.dat";
            }
            else if (LocalJurisdiction == "CA" || (LocalJurisdiction != null && LocalJurisdiction.Contains("Calif")))
            {
                options4.LocalJurisdictionAbbrvFile = "calabbrv.dat";
                options4.LocalJurisdictionPubsFile = "calpubs.dat";
            }

            // Only product view id DACA, compared case-insensitively, starts the session with link
            // options naming CiteLinkCanada. Any other id, null included, uses plain InitSession.
            if ((String.Compare(this.productViewId, "DACA", System.StringComparison.OrdinalIgnoreCase) == 0))
            {
                IWestGroupCiteLinkOptions3 CiteLinkOptions3 = new WestGroupCiteLinkOptionsClass();
                CiteLinkOptions3.ProductName = "CiteLinkCanada";
                citeFinderEngine.InitSession2(options4, null, CiteLinkOptions3);
            }
            else
                citeFinderEngine.InitSession(options4, null);
        }

        /// <summary>
        /// Removes commas only when the local jurisdiction is California and, after uppercasing and
        /// deleting spaces, the text contains CODE,§ past its first character; every comma in the
        /// whole text then becomes a space. Example: Cal. Civ. Code, § 1714 tests as
        /// CAL.CIV.CODE,§1714, matches at index 8, and becomes Cal. Civ. Code  § 1714. Text that
        /// begins with Code, § is left as it is.
        /// </summary>
        private string RemoveCommainCaliforniaCitetext(string inputText)
        {
            if (LocalJurisdiction != null)
            {
                if (LocalJurisdiction.Contains("Calif") || LocalJurisdiction == "CA")
                {
                    if (inputText.ToUpper().Replace(" ", "").IndexOf("CODE,§") > 0)
                    {
                        inputText = inputText.Replace(",", " ");
                    }
                }
            }
            return inputText;
        }
        private void Unadvise(object o, int con_id)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connection_point;
            Guid g = new Guid("{b914480a-9850-11dc-8df5-0019b928b201}");

            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)o).FindConnectionPoint(ref g, out connection_point);
            connection_point.Unadvise(con_id);
        }
    }
}
