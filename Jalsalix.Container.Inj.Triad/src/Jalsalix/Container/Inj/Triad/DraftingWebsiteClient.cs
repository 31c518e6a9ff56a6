/*
 * Lets script callers query a site, given by a base URI, for session state, link-out transfer
 * tokens and sign-on tokens, and passes page events on to a logger. Every HTTP call goes through
 * SendAsync, which attaches CookieManager cookies and applies the timeout. The Task-returning
 * methods then read the body on the default scheduler. The JavaScript variants wrap those tasks
 * and report the outcome by calling the script's success or failure callback instead of returning
 * a value.
 */
using System.Net;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Jalsalix.Utility;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Linq;
using System.Threading;
using System.Web;
using Minerex.Utility;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Microsoft.CSharp.RuntimeBinder;


namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// ComVisible makes the class and its public methods visible to COM, so a script host can reach
    /// them.
    /// </summary>
    [ComVisible(true)]
    public class DraftingWebsiteClient
    {
        /// <summary>
        /// TaskScheduler.Default makes every continuation here run on the thread pool, never on a
        /// caller's UI synchronization context.
        /// </summary>
        private TaskScheduler scheduler;
        private ILogger logger = LoggerFactory.GetLogger(typeof(DraftingWebsiteClient));
        private IClientScriptOperations scriptOperations = JalsalixLocator.Get<IClientScriptOperations>();
        private ITriadConfig config = JalsalixLocator.Get<ITriadConfig>();
        /// <summary>
        /// Each method builds its request from this URI through UriBuilder and replaces its Path.
        /// </summary>
        private string activatingBaseUri = null;

        public DraftingWebsiteClient(string baseUri)
        {
            scheduler = TaskScheduler.Default;
            activatingBaseUri = baseUri;
        }

        /// <summary>
        /// The result is true only when the status request returns 200 and the JSON body has
        /// IsAlive true; any other status gives false. The continuation is OnlyOnRanToCompletion,
        /// so a send that faults or times out cancels it, and the returned task ends Canceled
        /// rather than Faulted. A 2.5 s timeout becomes 2500 ms, and the cast truncates fractions
        /// of a millisecond.
        /// </summary>
        public Task<bool> HasActiveSession(TimeSpan timeout)
        {
            var request = WebRequest.Create(
                new UriBuilder(activatingBaseUri)
                {
                    Path = "/v1/session/status"
                }
                .ToString()) as HttpWebRequest;

            request.Method = "GET";

            return SendAsync(request, (int)timeout.TotalMilliseconds).ContinueWith(
                sendTask => {
                    if (sendTask.Result.StatusCode != HttpStatusCode.OK) {
                        return Task.Factory.StartNew(() => {
                            return false;
                        }, TaskCreationOptions.AttachedToParent);
                    }

                    return Task.Factory.StartNew(() => {
                        using (var stream = new StreamReader(sendTask.Result.GetResponseStream()))
                        {
                            // Expects a body such as {"IsAlive":true}.
                            var response = JsonSerializer<SessionResponse>.Parse(stream.ReadToEnd());
                            return response.IsAlive;
                        }
                    }, TaskCreationOptions.AttachedToParent);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, scheduler).Unwrap();
        }

        /// <summary>
        /// A canceled task, which includes any failed or timed-out send, calls failureFunction with
        /// a fixed message. A fault from the parsing step passes the exception message, and
        /// otherwise successFunction gets the bool. In WebView2 mode each callback goes through
        /// InvokeDispMethod on a separate thread-pool task instead of a direct dynamic call. In
        /// both modes the callback runs after this method has returned.
        /// </summary>
        public void HasActiveSessionJavaScript(int timeoutInMs, dynamic successFunction, dynamic failureFunction)
        {
            bool WebView2Mode = JalsalixLocator.Get<ITriadConfig>().WebView2Mode;
            HasActiveSession(TimeSpan.FromMilliseconds(timeoutInMs)).ContinueWith(task => {
                if(task.IsCanceled)
                {
                    if (WebView2Mode)
                        Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(failureFunction, null, "Operation timeout or cancellation"); });
                    else
                        failureFunction("Operation timeout or cancellation");

                    return;
                }

                if(task.IsFaulted)
                {
                    if (WebView2Mode)
                        Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(failureFunction, null, task.Exception.Message); });
                    else
                        failureFunction(task.Exception.Message);

                    return;
                }

                if (WebView2Mode)
                    Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(successFunction, null, task.Result); });
                else
                    successFunction(task.Result);
            }, scheduler);
        }

        /// <summary>
        /// Both query values are URL-encoded, so domainKey "a b" is sent as "a+b". The raw body is
        /// returned without parsing, and a non-200 status gives an empty string. A failed or
        /// timed-out send leaves the task Canceled, as in HasActiveSession.
        /// </summary>
        public Task<string> GetTransferToken(TimeSpan timeout, string domainKey, string relativeLinkoutPath)
        {
            var request = WebRequest.Create(
                new UriBuilder(activatingBaseUri)
                {
                    Path = "/Linkout/TransferUrl",
                    Query = "domainKey=" + HttpUtility.UrlEncode(domainKey) + "&uri=" + HttpUtility.UrlEncode(relativeLinkoutPath)
                }
                .ToString()) as HttpWebRequest;

            request.Method = "GET";

            return SendAsync(request, (int)timeout.TotalMilliseconds).ContinueWith(
                sendTask => {
                    if (sendTask.Result.StatusCode != HttpStatusCode.OK)
                    {
                        return Task.Factory.StartNew(() => {
                            return string.Empty;
                        }, TaskCreationOptions.AttachedToParent);
                    }

                    return Task.Factory.StartNew(() =>
                    {
                        using (var stream = new StreamReader(sendTask.Result.GetResponseStream()))
                        {
                            return stream.ReadToEnd();
                        }
                    }, TaskCreationOptions.AttachedToParent);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, scheduler).Unwrap();
        }

        /// <summary>
        /// Uses the same callback contract as HasActiveSessionJavaScript, passing the token string
        /// to successFunction. An empty string there means a non-200 reply, not a failure.
        /// </summary>
        public void GetTransferTokenJavaScript(int timeoutInMs, string domainKey, string relativeLinkoutPath
            , dynamic successFunction, dynamic failureFunction)
        {
            bool WebView2Mode = JalsalixLocator.Get<ITriadConfig>().WebView2Mode;
            GetTransferToken(TimeSpan.FromMilliseconds(timeoutInMs), domainKey, relativeLinkoutPath).ContinueWith(task => {
                if (task.IsCanceled)
                {
                    if (WebView2Mode)
                        Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(failureFunction, null, "Operation timeout or cancellation"); });
                    else
                        failureFunction("Operation timeout or cancellation");

                    return;
                }

                if (task.IsFaulted)
                {
                    if (WebView2Mode)
                        Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(failureFunction, null, task.Exception.Message); });
                    else
                        failureFunction(task.Exception.Message);

                    return;
                }

                if (WebView2Mode)
                    Task.Run(() => { InvokeMemberHelper.InvokeDispMethod(successFunction, null, task.Result); });
                else
                    successFunction(task.Result);
            }, scheduler);
        }

        /// <summary>
        /// Any exception from scriptOperations is logged and swallowed, so it never reaches the
        /// script caller.
        /// </summary>
        public void GetEventDetails(string eventName, string eventArgs)
        {
            try
            {
                scriptOperations.LogEventDetails(eventName, eventArgs);
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to log event details", ex);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Uri.#ctor(System.String)", Justification = "Not on Mono")]
        public string GetSignonToken(UserData userData, Uri signOnTokenUri)
        {
            HttpWebRequest request = WebRequest.Create(string.Format(signOnTokenUri.ToString(), userData.AccessToken, userData.RegKey)) as HttpWebRequest;
            request.Method = "GET";
            // ServicePointManager.SecurityProtocol is process-wide, so this also sets the TLS
            // versions for later connections made elsewhere in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Closed when read, or it holds its connection and the site's later requests wait for one.
            using (HttpWebResponse response = SendAsync(request, (int)TimeSpan.FromSeconds(10).TotalMilliseconds).Result)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }

                using (var stream = new StreamReader(response.GetResponseStream()))
                {
                    return stream.ReadToEnd();
                }
            }
        }

        public string GetSignOnUrl(string signOnToken, Uri signOnUri, Uri siteUri)
        {
            return string.Format(signOnUri.ToString(), signOnToken, HttpUtility.UrlEncode(siteUri.PathAndQuery + siteUri.Fragment));
        }

        /// <summary>
        /// Attaches the cookies CookieManager holds for the request URI and writes a UTF-8 body
        /// only when data is non-empty; contentType applies only together with a body. It then
        /// blocks a thread for up to timeout ms while waiting on the response.
        /// </summary>
        private async Task<HttpWebResponse> SendAsync(HttpWebRequest request, int timeout, string contentType = null, string data = null)
        {
            request.Timeout = timeout;
            // The cookies are set before GetRequestStream, because that call starts sending the
            // request.
            request.CookieContainer = await CookieManager.GetCookie(request.RequestUri.ToString());
            if (!string.IsNullOrEmpty(data))
            {
                byte[] bits = Encoding.UTF8.GetBytes(data);
                request.ContentType = contentType;
                // ContentLength is the UTF-8 byte count, not the character count; "é" counts as 2.
                request.ContentLength = bits.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bits, 0, bits.Length);
                }
            }

            // request.Timeout covers synchronous calls only: the response is awaited at most timeout
            // ms, then the request is aborted and Result throws the abort's WebException.
            var response = Task.Factory.FromAsync(request.BeginGetResponse, asyncResult => request.EndGetResponse(asyncResult) as HttpWebResponse, null);
            if (!response.Wait(timeout))
            {
                request.Abort();
            }

            return response.Result;
        }

        /// <summary>
        /// Converts between JSON text and TType through DataContractJsonSerializer, using
        /// Encoding.Default for the text-to-byte step in both directions.
        /// </summary>
        private static class JsonSerializer<TType> where TType : class
        {
            public static string Serialize(TType instance)
            {
                var serializer = new DataContractJsonSerializer(typeof(TType));
                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, instance);
                    return Encoding.Default.GetString(stream.ToArray());
                }
            }

            public static TType Parse(string json)
            {
                using (var stream = new MemoryStream(Encoding.Default.GetBytes(json)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(TType));
                    return serializer.ReadObject(stream) as TType;
                }
            }
        }

        /// <summary>
        /// Only IsAlive is mapped, and a body without it reads as false.
        /// </summary>
        [DataContract]
        private class SessionResponse
        {
            [DataMember]
            public bool IsAlive { get; set; }
        }
    }
}
