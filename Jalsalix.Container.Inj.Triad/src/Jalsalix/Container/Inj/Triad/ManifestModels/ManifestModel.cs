/*
 * Json.NET models for manifest data: product identity, a bootstrap section with a URL and an
 * image, and the sign-off actions. Sign-off actions split into web API calls and cookie clears.
 * Every class uses opt-in serialization, so only attributed properties are read or written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Jalsalix.Container.Inj.Triad.ManifestModels.SignOffModels;

namespace Jalsalix.Container.Inj.Triad.ManifestModels
{

    /// <summary>
    /// Product identity. The JSON keys are the capitalized property names exactly.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ManifestModel
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Bootstrap section with lowercase url and image keys. SignoffMethods holds the steps to run
    /// at sign-off.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BootstrapModel
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("SignoffMethods")]
        public SignoffMethods SignoffMethods { get; set; }

    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SignoffMethods

    {
        /// <summary>
        /// The converter lets the manifest give either one object or an array; both end up as a
        /// list; an absent key leaves it empty.
        /// </summary>
        [JsonProperty("webapi")]
        [JsonConverter(typeof(SingleOrArrayConverter<WebApiSignOffModel>))]
        public List<WebApiSignOffModel> WebApiMethods { get; set; } = new List<WebApiSignOffModel>();

        /// <summary>
        /// Each entry expires a set of cookies; see ClearCookieSignOffModel.SignOff.
        /// </summary>
        [JsonProperty("clearcookie")]
        [JsonConverter(typeof(SingleOrArrayConverter<ClearCookieSignOffModel>))]
        public List<ClearCookieSignOffModel> ClearCookieMethods { get; set; } = new List<ClearCookieSignOffModel>();
    }
}
