/*
 * Holds one feature's definition as a data object that Newtonsoft.Json reads and writes in opt-in
 * mode, so only the properties marked with JsonProperty take part in serialization.
 */
using Newtonsoft.Json;
using System;
using System.Security;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Opt-in mode means RibbonId, which has no JsonProperty attribute, is neither written to JSON
    /// nor filled from it; it keeps whatever value code assigns after deserialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Feature
    {
        // Members below are used for feature definitions
        public string RibbonId { get; set; }

        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public int SortOrder { get; set; }

        [JsonProperty]
        public string Label { get; set; }

        /// <summary>
        /// Stored as a Uri, so the JSON value must be text that Newtonsoft.Json can turn into a Uri
        /// or deserialization of the whole object fails.
        /// </summary>
        [JsonProperty]
        public Uri SiteUri { get; set; }

        [JsonProperty]
        public bool Visible { get; set; }

        [JsonProperty]
        public string Image { get; set; }

        [JsonProperty]
        public string Method { get; set; }

        [JsonProperty]
        public string DockPosition { get; set; }

        [JsonProperty]
        public string ImageSize { get; set; }

        [JsonProperty]
        public string ScreenTip { get; set; }

        [JsonProperty]
        public string LabelCallback { get; set; }

        [JsonProperty]
        public string ImageCallback { get; set; }

        [JsonProperty]
        public string VisibilityCallback { get; set; }

        [JsonProperty]
        public string ProductCode { get; set; }

        [JsonProperty]
        public string ProductVersion { get; set; }

        private string Escape(string value)
        {
            return SecurityElement.Escape(value);
        }
    }

}
