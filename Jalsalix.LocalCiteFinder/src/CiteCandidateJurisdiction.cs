/*
 * Reduces the engine's publication jurisdiction to Federal, State or None at construction and
 * exposes the result for JSON and display.
 */
using Newtonsoft.Json;
using Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder;

namespace Jalsalix.LocalCiteFinder
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CiteCandidateJurisdiction
    {
        public enum JurisdictionType
        {
            Federal,
            State,
            None
        }

        private JurisdictionType juris;

        public CiteCandidateJurisdiction(Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationJurisdictionEnum juris)
        {
            // None is set first, so any engine value other than state or federal keeps it.
            this.juris = JurisdictionType.None;
            switch (juris)
            {
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationJurisdictionEnum.wgState:
                    this.juris = JurisdictionType.State;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgPublicationJurisdictionEnum.wgFederal:
                    this.juris = JurisdictionType.Federal;
                    return;
            }
        }

        [JsonProperty()]
        public JurisdictionType Juris
        {
            get
            {
                return juris;
            }
        }

        /// <summary>
        /// Returns the member name, such as State.
        /// </summary>
        public override string ToString()
        {
            return juris.ToString();
        }
    }
}
