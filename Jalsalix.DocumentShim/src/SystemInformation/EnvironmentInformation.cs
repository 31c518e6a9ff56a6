using Newtonsoft.Json;

namespace Jalsalix.DocumentShim.SystemInformation
{
    /// <summary>
    /// Environment information
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EnvironmentInformation
    {
        #region Properties
        /// <summary>
        /// Gets or sets the .NET runtime version.
        /// </summary>
        [JsonProperty]
        public string DotNetRuntimeVersion { get; set; }
        /// <summary>
        /// Gets or sets the install path.
        /// </summary>
        [JsonProperty]
        public string InstallPath { get; set; }
        /// <summary>
        /// Gets or sets the shim version.
        /// </summary>
        [JsonProperty]
        public string ShimVersion { get; set; }
        /// <summary>
        /// Gets or sets the drafting version.
        /// </summary>
        [JsonProperty]
        public string DraftingVersion { get; set; }
        #endregion
    }
}
