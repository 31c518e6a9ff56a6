/*
 * Converts the engine's citation form value into this library's Form enum once, at construction,
 * and exposes the result for JSON and display.
 */
using Newtonsoft.Json;
using Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder;

namespace Jalsalix.LocalCiteFinder
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CiteCandidateForm
    {
        private Form form;

        /// <summary>
        /// Each listed engine form maps to one Form member. An engine value that is not listed
        /// leaves the field at its default, Form.Main, the first enum member.
        /// </summary>
        public CiteCandidateForm(Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum form)
        {
            switch (form)
            {
                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgCitationForm:
                    this.form = Form.Main;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgDuplicateCitationForm:
                    this.form = Form.Duplicate;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgExplanatoryForm:
                    // Explanatory and underline forms are mapped as well, although neither
                    // FoundCite nor FoundCiteV2 keeps candidates of those forms.
                    this.form = Form.Explanitory;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgShortForm:
                    this.form = Form.Short;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgId:
                    this.form = Form.Id;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgInfra:
                    this.form = Form.Infra;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgSupra:
                    this.form = Form.Supra;
                    return;

                case Minerex.West.Wsi.Text.Recognizers.CitationRecognition.DesktopCiteFinder.wgCiteFormEnum.wgUnderline:
                    this.form = Form.Underline;
                    return;
            }
        }

        [JsonProperty()]
        public Form Form
        {
            get
            {
                return form;
            }
        }

        /// <summary>
        /// Returns the Form member name, such as Duplicate.
        /// </summary>
        public override string ToString()
        {
            return form.ToString();
        }
    }
}
