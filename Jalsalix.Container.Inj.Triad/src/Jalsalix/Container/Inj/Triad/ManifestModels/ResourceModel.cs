/*
 * Newtonsoft.Json model of one manifest resource entry; each string property maps to the JSON key
 * of the same name and stays null when that key is absent.
 */
using Newtonsoft.Json;
using System;

namespace Jalsalix.Container.Inj.Triad.ManifestModels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ResourceModel
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Url")]
        public string Url { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Version")]
        public string Version { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }
    }
}
