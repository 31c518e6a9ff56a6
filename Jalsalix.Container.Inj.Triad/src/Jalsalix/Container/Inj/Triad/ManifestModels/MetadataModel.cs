/*
 * Newtonsoft.Json model of a manifest's Metadata section; under opt-in serialization only
 * Resources is read or written, through SingleOrArrayConverter.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Jalsalix.Container.Inj.Triad.ManifestModels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MetadataModel
    {
        [JsonConverter(typeof(SingleOrArrayConverter<ResourceModel>))]
        [JsonProperty("Resources")]
        public List<ResourceModel> Resources { get; set; }
    }
}
