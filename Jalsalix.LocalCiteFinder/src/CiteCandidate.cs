/*
 * Copies one recognized citation out of the engine's citation object into plain fields when it is
 * built, so the result can be serialized to JSON and used through remoting proxies.
 * CiteCandidateFinder constructs it in its FoundCite callbacks and stamps it with the finder's
 * current SequenceNumber. Publication values such as display name, page, volume and publication
 * are read at parallel index 0 for the primary cite. Each further parallel becomes a
 * CiteCandidateParallelCitation. Form, category and jurisdiction are converted into this library's
 * own types by their wrapper classes. Most properties return the captured copies, but
 * PallalelsCount still reads the engine object.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder;
using Jalsalix.Utility;

namespace Jalsalix.LocalCiteFinder
{
    /// <summary>
    /// OptOut serializes public members only, so the private fields, the engine object among them,
    /// stay out of the JSON and only the properties below are written.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CiteCandidate : MarshalByRefObject
    {

        private CiteCategory category;
        private int cite_number;
        private string cite_text;
        private string court;
        private string date;
        private string display_name;
        private int endPosition;
        private string explanatory_phrase;
        private string extension_page;
        private CiteCandidateForm form;
        private string full_cite_text;
        private string hereinafter;
        private bool instacite;
        private bool internetfind;
        private CiteCandidateJurisdiction juris;
        private int length;
        private string link;
        private int match_parallel_index;
        private string matchtext;
        private string page;
        private CiteCandidateParallelCitation[] parallel_cites;
        private int parallel_index;
        private int parallels;
        private string postpub_text;
        private string prepub_text;
        private string pub;
        private int startCharCount;
        private int endCharCount;
        private int sequenceNumber;
        private int startPosition;
        private string title;
        private bool userdef_pub;
        private string volume;
        private bool westpub;
        /// <summary>
        /// The engine's citation object is kept so that PallalelsCount can query it later; every
        /// other value is a snapshot taken in the constructor.
        /// </summary>
        private IWestGroupCitation2 cite;

        public CiteCandidate()
        {
        }

        /// <summary>
        /// Each indexed getter is guarded twice: it runs only when ParallelIndex is above -1, and a
        /// thrown exception is logged and skipped. A skipped read leaves that field null, so one
        /// failed read does not stop the candidate from being built.
        /// </summary>
        public CiteCandidate(IWestGroupCitation2 cite, CiteCandidateFinder finder)
        {
            this.cite = cite;
            ILogger logger = LoggerFactory.GetLogger();
            try
            {
                if (cite.ParallelIndex > -1)
                {
                    cite.get_DisplayName(0, out display_name);
                }
            }
            catch (Exception ex)
            {
                logger.LogInfo("Could not retrieve _display_name from IWestGroupCitation2.", ex);
            }

            try
            {
                if (cite.ParallelIndex > -1)
                {
                    cite.get_ExtensionPage(0, out extension_page);
                }
            }
            catch (Exception ex)
            {
                logger.LogInfo("Could not retrieve _extension_page from IWestGroupCitation2.", ex);
            }

            try
            {
                if (cite.ParallelIndex > -1)
                {
                    cite.get_Page(0, out page);
                }
            }
            catch (Exception ex)
            {
                logger.LogInfo("Could not retrieve _page from IWestGroupCitation2.", ex);
            }

            try
            {
                if (cite.ParallelIndex > -1)
                {
                    cite.get_Publication(0, out pub);
                }
            }
            catch (Exception ex)
            {
                logger.LogInfo("Could not retrieve _pub from IWestGroupCitation2.", ex);
            }

            try
            {
                if (cite.ParallelIndex > -1)
                {
                    cite.get_Volume(0, out volume);
                }
            }
            catch (Exception ex)
            {
                logger.LogInfo("Could not retrieve _volume from IWestGroupCitation2.", ex);
            }

            // The scalar values from here on are read without guards, so an exception here
            // propagates out of the constructor and out of FoundCite.
            startPosition = cite.StartPosition;
            endPosition = cite.EndPosition;
            startCharCount = cite.StartCharCount;
            endCharCount = cite.EndCharCount;
            // Length counts both ends inclusively: StartCharCount 10 and EndCharCount 24 give 15
            // characters.
            length = (cite.EndCharCount - cite.StartCharCount) + 1;
            cite_text = cite.CiteText;
            court = cite.Court;
            date = cite.Date;
            explanatory_phrase = cite.ExplanatoryPhrase;
            postpub_text = cite.PostPublicationText;
            prepub_text = cite.PrePublicationText;
            title = cite.Title;
            // The finder's SequenceNumber must already hold the value for the current text;
            // GetCitationCandidates sets it before calling FindCites.
            sequenceNumber = finder.SequenceNumber;
            category = new CiteCategory(cite.Category);
            cite_number = cite.CiteNumber;
            form = new CiteCandidateForm(cite.Form);
            hereinafter = cite.HereInAfter;
            juris = new CiteCandidateJurisdiction(cite.Jurisdiction);
            link = cite.Link;
            matchtext = cite.MatchText;
            match_parallel_index = cite.MatchParallelIndex;
            parallel_index = cite.ParallelIndex;
            // The engine's count includes the primary cite at index 0, so it is reduced by one. An
            // engine count of 3 leaves 2 parallels, which are read below at indices 1 and 2.
            parallels = cite.Parallels - 1;
            // FullCiteText therefore returns the same CiteText value that cite_text holds.
            full_cite_text = cite.CiteText;
            // The engine reports flags as integers, and only exactly 1 counts as true.
            instacite = cite.InstaCite == 1 ? true : false;
            internetfind = cite.InternetFind == 1 ? true : false;
            // temp is shared by both flag reads. When ParallelIndex is -1 or lower, both reads are
            // skipped and both flags stay false.
            int temp = 0;
            try
            {
                if (cite.ParallelIndex > -1)
                {
                    cite.get_UserDefinedPub(0, out temp);
                    userdef_pub = temp == 1 ? true : false;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarn("Unable to get _userdef_pub from CiteCandidate object. ", ex);
                userdef_pub = false;
            }
            try
            {
                if (cite.ParallelIndex > -1)
                {
                    cite.get_WestPublication(0, out temp);
                    westpub = temp == 1 ? true : false;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarn("Unable to get _westpub from CiteCandidate object. ", ex);
                westpub = false;
            }
            // With zero or one engine parallels, parallel_cites stays null rather than becoming an
            // empty array.
            if (parallels > 0)
            {
                parallel_cites = new CiteCandidateParallelCitation[parallels];
                for (int i = 0; i < parallels; i++)
                {
                    // Index i + 1 skips the primary cite at 0. An exception inside that
                    // constructor is not caught here.
                    parallel_cites[i] = new CiteCandidateParallelCitation(cite, i + 1);
                }
            }
        }

        [JsonProperty()]
        public CiteCategory CiteCategory
        {
            get
            {
                return category;
            }
        }

        [JsonProperty()]
        public int EndPosition
        {
            get
            {
                return endPosition;
            }
        }

        [JsonProperty()]
        public Form Form
        {
            get
            {
                return form.Form;
            }
        }

        [JsonProperty()]
        public string FullCiteText
        {
            get
            {
                return full_cite_text;
            }
        }

        [JsonProperty()]
        public string HistoryPhrase
        {
            get
            {
                // A missing explanatory phrase is returned as an empty string, never null.
                if (explanatory_phrase != null)
                {
                    return explanatory_phrase;
                }

                return string.Empty;
            }
        }

        [JsonProperty()]
        public int Length
        {
            get
            {
                return length;
            }
        }

        [JsonProperty()]
        public int MatchID
        {
            get
            {
                return cite_number;
            }
        }

        [JsonProperty()]
        public string NormalizedCiteText
        {
            get
            {
                return link;
            }
        }

        /// <summary>
        /// Unlike the other properties, this reads the engine object live and returns its full
        /// count including the primary. That is one more than the number of parallels stored: 3
        /// when parallel_cites holds 2.
        /// </summary>
        [JsonProperty()]
        public int PallalelsCount
        {
            get
            {
                return cite.Parallels;
            }
        }

        [JsonProperty()]
        public string PostPubText
        {
            get
            {
                return postpub_text;
            }
        }

        [JsonProperty()]
        public string PrePubText
        {
            get
            {
                return prepub_text;
            }
        }

        [JsonProperty()]
        public string PubText
        {
            get
            {
                return pub;
            }
        }

        [JsonProperty()]
        public int SequenceNumber
        {
            get
            {
                return sequenceNumber;
            }
        }

        [JsonProperty()]
        public int StartPosition
        {
            get
            {
                return startPosition;
            }
        }
        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the object is not disconnected
        /// after the default lease time while a client still holds a proxy.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        [JsonProperty()]
        public int StartCharCount
        {
            get
            {
                return startCharCount;
            }
        }
        [JsonProperty()]
        public int EndCharCount
        {
            get { return endCharCount; }
        }
    }
}
