/*
 * Json.NET model for a background feature entry. Opt-in serialization means only the attributed
 * properties bind, each under its own property name. The three Uri properties are parsed from JSON
 * strings into System.Uri values.
 */
using System;
using Newtonsoft.Json;

namespace Jalsalix.Container.Inj.Triad.ManifestModels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BackgroundFeature
    {
        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public string ProductCode { get; set; }

        [JsonProperty]
        public string ProductVersion { get; set; }

        [JsonProperty]
        public Uri SiteUri { get; set; }

        [JsonProperty]
        public Uri SignOnTokenUri { get; set; }

        [JsonProperty]
        public Uri SignOnUri { get; set; }

        [JsonProperty]
        public bool IsIndexingSession { get; set; }
    }
}
