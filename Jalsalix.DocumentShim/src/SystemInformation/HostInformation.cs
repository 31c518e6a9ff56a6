using Newtonsoft.Json;

namespace Jalsalix.DocumentShim.SystemInformation
{
    /// <summary>
    /// Host Machine Information
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HostInformation
    {
        #region Properties
        /// <summary>
        /// Gets the MS Word language id.
        /// </summary>
        [JsonProperty]
        public string Language { get; set; }
        /// <summary>
        /// Gets the MS Word version
        /// </summary>
        [JsonProperty]
        public string Version { get; set; }
        /// <summary>
        /// Gets the MS Word Name (full name)
        /// </summary>
        [JsonProperty]
        public string Name { get; set; }
        /// <summary>
        /// Gets the MS Word Build
        /// </summary>
        [JsonProperty]
        public string Build { get; set; }
        /// <summary>
        /// Gets the MS Word bitness
        /// </summary>
        [JsonProperty]
        public string Bitness { get; set; }
        #endregion
    }
}
