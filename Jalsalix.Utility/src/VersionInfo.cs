/*
 * Data holder whose opt-in JSON contract serializes only members marked JsonProperty, here Word's
 * bitness, click-to-run identifier and version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Jalsalix.Utility
{
    [JsonObject(MemberSerialization.OptIn)]
    public class VersionInfo
    {
        [JsonProperty]
        public int WordBitness { get; set; }

        [JsonProperty]
        public string ClickToRunIdent { get; set; }

        [JsonProperty]
        public string WordVersion { get; set; }
    }
}
