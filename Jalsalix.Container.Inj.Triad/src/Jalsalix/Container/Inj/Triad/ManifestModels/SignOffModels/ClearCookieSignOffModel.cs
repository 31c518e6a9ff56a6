/*
 * Sign-off step that expires named cookies for a URL, path and domain read from the manifest.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad.ManifestModels.SignOffModels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ClearCookieSignOffModel
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("names")]
        [JsonConverter(typeof(SingleOrArrayConverter<string>))]
        public List<string> Names { get; set; }

        /// <summary>
        /// Tries every name even after a failure. It returns true only when each SetCookie call is
        /// accepted, and an empty Names list gives true.
        /// </summary>
        public bool SignOff()
        {
            bool ok = true;
            foreach (string name in Names)
            {
                // Writes each cookie with an expiry date in the past, which tells the cookie store
                // to drop it.
                if (CookieManager.SetCookie(Url, name, Path, Domain, "Fri, 31 Dec 1999 23:59:59 GMT") != CookieManager.InternetCookieState.COOKIE_STATE_ACCEPT)
                {
                    ok = false;
                }
            }

            return ok;
        }
    }
}
