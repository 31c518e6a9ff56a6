using Microsoft.Office.Interop.Word;
using static Jalsalix.DocumentShim.DocumentChunk.Chunk;
using Newtonsoft.Json;
using System;

namespace Jalsalix.DocumentShim.DocumentCitations
{
    /// <summary>
    /// A citation found in a drafting document
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CobaltDraftingCitation : MarshalByRefObject
    {
        /// <summary>
        /// MarshalByRefObject means that across AppDomains callers get a proxy, so each property
        /// access is a remote call.
        /// </summary>
        [JsonProperty]
        public string CiteId { get; set; }
        [JsonProperty]
        public int SequenceNumber { get; set; }
        [JsonProperty]
        public int Offset { get; set; }
        [JsonProperty]
        public int Length { get; set; }
        [JsonProperty]
        public FlagInfo[] FlagInfos { get; set; }
        [JsonProperty]
        public string Text { get; set; }
        /// <summary>
        /// Word interop Range is a COM object, so it is left out of JSON: serializing it would walk
        /// the live object graph through COM.
        /// </summary>
        [JsonIgnore]
        public Range Range { get; set; }
        [JsonProperty]
        public Location Location { get; set; }
        // displayed rectangle in screen coordinates
        [JsonProperty]
        public int Left { get; set; }
        [JsonProperty]
        public int Right { get; set; }
        [JsonProperty]
        public int Top { get; set; }
        [JsonProperty]
        public int Height { get; set; }
    }
}
