using System;
using Newtonsoft.Json;

namespace Jalsalix.DocumentShim.DocumentCitations
{
    // allows us to pass flag info through jalsalix...
    [JsonObject(MemberSerialization.OptIn)]
    public class FlagInfo : MarshalByRefObject
    {
        /// <summary>
        /// image url property
        /// </summary>
        [JsonProperty]
        public string ImageUrl { get; set; }

        /// <summary>
        /// description property
        /// </summary>
        [JsonProperty]
        public string Text { get; set; }

        /// <summary>
        /// link property
        /// </summary>
        [JsonProperty]
        public string Link { get; set; }
    }
}
