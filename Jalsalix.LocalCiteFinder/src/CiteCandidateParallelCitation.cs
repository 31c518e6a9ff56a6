/*
 * Snapshots one parallel citation of an engine citation object at a given index, reading its
 * publication parts and two integer flags. Only the display name is exposed as a property.
 */
using Newtonsoft.Json;
using Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder;

namespace Jalsalix.LocalCiteFinder
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CiteCandidateParallelCitation
    {

        private string display_name;
        private string extension_page;
        private string page;
        private string pub;
        private bool userdef_pub;
        private string volume;
        private bool westpub;

        /// <summary>
        /// Unlike the primary reads in CiteCandidate, none of these calls is guarded, so an engine
        /// exception propagates to the caller. Flags count as true only when the engine returns 1.
        /// </summary>
        public CiteCandidateParallelCitation(IWestGroupCitation2 cite, int idx)
        {
            cite.get_DisplayName(idx, out display_name);
            cite.get_ExtensionPage(idx, out extension_page);
            cite.get_Page(idx, out page);
            cite.get_Publication(idx, out pub);
            cite.get_Volume(idx, out volume);
            int temp;
            cite.get_UserDefinedPub(idx, out temp);
            userdef_pub = temp == 1 ? true : false;
            cite.get_WestPublication(idx, out temp);
            westpub = temp == 1 ? true : false;
        }

        [JsonProperty()]
        public string Name
        {
            get
            {
                return display_name;
            }
        }
    }


}
