/*
 * Holds one product's short description as read from or written to JSON; the "url" field maps to
 * ManifestUrl.
 */
using Newtonsoft.Json;

namespace Jalsalix.Container.Inj.Triad
{
    public class TriadShortProductInfoModel
    {
        [JsonProperty("code")]
        public string Code {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        [JsonProperty("regKey")]
        public string RegKey {get;set;}
        [JsonProperty("url")]
        public string ManifestUrl {get;set;}
        [JsonProperty("order")]
        public int Order {get;set;}
    }
}
