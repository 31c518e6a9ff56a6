/*
 * Holds one table-of-authorities tag as a JSON record: its full text, its long and short forms in
 * plain and formatted variants, its category and its range. Every property is virtual, so
 * subclasses may override any of them.
 */
using Jalsalix.DocumentShim.DocumentObjects;
using Newtonsoft.Json;
using System;

namespace Jalsalix.DocumentShim.TableOfAuthority
{
    /// <summary>
    /// Json.NET's default opt-out mode already serializes every public property, so the
    /// JsonProperty markers only make that explicit.
    /// </summary>
    [JsonObject]
    public class ToaTag
    {
        #region Public Properties

        [JsonProperty]
        public virtual string FullText { get; set; }

        [JsonProperty]
        public virtual string LongForm { get; set; }

        [JsonProperty]
        public virtual string LongFormFormatted { get; set; }

        [JsonProperty]
        public virtual string ShortForm { get; set; }

        [JsonProperty]
        public virtual string ShortFormFormatted { get; set; }

        [JsonProperty]
        public virtual string Category { get; set; }

        [JsonProperty]
        public virtual JalsalixRange Range { get; set; }

        #endregion Public Properties
    }
}
