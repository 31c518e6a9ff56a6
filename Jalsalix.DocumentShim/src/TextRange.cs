/*
 * JSON-serialized span with lowercase property names, e.g. {"offset":5,"length":3} for offset 5
 * and length 3.
 */
using Newtonsoft.Json;

namespace Jalsalix.DocumentShim
{
    [JsonObject]
    public class TextRange
    {
        [JsonProperty(PropertyName = "offset")]
        public int Offset { get; set; }

        [JsonProperty(PropertyName = "length")]
        public int Length { get; set; }
    }
}
