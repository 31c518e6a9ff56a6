/*
 * Sign-off step that sends one HTTP request to a URL taken from the manifest, with the cookies
 * stored for that URL attached. It reports true when the status code is in the 2xx range. The JSON
 * key verb binds to Protocol.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad.ManifestModels.SignOffModels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WebApiSignOffModel
    {
        [JsonProperty("verb")]
        public string Protocol { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        public async Task<bool> SignOff()
        {
            // The call sends the verb field's method, DELETE when the field is absent.
            return (await SendAsync(Url, Protocol)).IsSuccessStatusCode;
        }
        /// <summary>
        /// Before sending, it loads the handler's CookieContainer from CookieManager for this url,
        /// so the request carries those cookies.
        /// </summary>
        async private Task<HttpResponseMessage> SendAsync(string url, string method)
        {
            HttpClientHandler httpHandler = new HttpClientHandler
            {
                CookieContainer = await CookieManager.GetCookie(url)
            };

            HttpClient httpClient = new HttpClient(httpHandler);

            return await httpClient.SendAsync(new HttpRequestMessage(new HttpMethod(method ?? "DELETE"), url));
        }
    }
}
