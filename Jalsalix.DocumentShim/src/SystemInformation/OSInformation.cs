using Newtonsoft.Json;

namespace Jalsalix.DocumentShim.SystemInformation
{
    /// <summary>
    /// Opt-in serialization means only the members marked JsonProperty are written. Any new
    /// property needs the attribute to be included.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class OSInformation
    {
        #region Properties
        /// <summary>
        /// Gets the operating system version.
        /// </summary>
        [JsonProperty]
        public string Version { get; set; }
        /// <summary>
        /// Gets operating system platform.
        /// </summary>
        [JsonProperty]
        public string Platform { get; set; }
        /// <summary>
        /// Gets the operating system service pack.
        /// </summary>
        [JsonProperty]
        public string ServicePack { get; set; }
        /// <summary>
        /// Gets the operating system bitness.
        /// </summary>
        [JsonProperty]
        public string Bitness { get; set; }
        /// <summary>
        /// Gets the operating system extended version.
        /// </summary>
        [JsonProperty]
        public string ExtendedVersion { get; set; }
        #endregion
    }
}
