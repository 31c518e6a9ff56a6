/*
 * Tests the session path against the site server that SessionFixture starts, resolving services
 * through JalsalixLocator as the fixture registered them. SignOn drives the sign-on flow by hand:
 * it stores user data, has DraftingWebsiteClient build the sign-on URL, requests it without
 * following the redirect, and copies the returned cookies into WinINet, where the client's later
 * requests find them. Script-facing calls report back through success and failure callbacks, which
 * Outcome turns into one (kind, value) pair. One fixture serves every test in the class, so the
 * site's sessions, the cookie store, the encrypted user store and the shared config carry over
 * from test to test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Jalsalix.Container.Inj;
using Jalsalix.Container.Inj.Triad;
using Jalsalix.Container.Inj.Triad.Injection;
using Jalsalix.Container.Inj.Triad.ManifestModels;
using Jalsalix.Utility;
using Minerex.Utility;
using Newtonsoft.Json;
using Xunit;

namespace Jalsalix.Tests.Session
{
    /// <summary>
    /// IClassFixture makes xUnit build one SessionFixture for the class and pass that same instance
    /// to each test's constructor.
    /// </summary>
    public class SessionTests : IClassFixture<SessionFixture>
    {
        private readonly SessionFixture fixture;

        public SessionTests(SessionFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// With no argument the client targets the fixture's site; passing another URI points it at
        /// a different or unreachable address.
        /// </summary>
        private DraftingWebsiteClient Client(string siteUri = null)
        {
            return new DraftingWebsiteClient(siteUri ?? fixture.Site.BaseUrl);
        }

        /// <summary>What page script is handed back: outcome "success"/"failure" and its value.</summary>
        private static Tuple<string, object> Outcome(Action<Action<object>, Action<object>> call)
        {
            // TrySetResult means whichever callback fires first decides the outcome, and any later
            // call is ignored.
            var outcome = new TaskCompletionSource<Tuple<string, object>>();
            call(r => outcome.TrySetResult(Tuple.Create("success", r)), e => outcome.TrySetResult(Tuple.Create("failure", e)));
            // The bounded wait turns a callback that never fires into a failed assertion instead
            // of a hung test.
            Assert.True(outcome.Task.Wait(TimeSpan.FromSeconds(20)));
            return outcome.Task.Result;
        }

        [Fact]
        public void UserData_RoundTripsThroughTheProductsEncryptedStore()
        {
            var auth = JalsalixLocator.Get<ProductAuthManager>();

            auth.StoreUserData(SessionFixture.Code, "{\"accessToken\":\"alice-token\",\"regKey\":\"DA-REG-0001\"}");

            // Reading through a separately constructed ProductAuthManager shows the data comes
            // back from the store and not from the instance that wrote it.
            var userData = JsonConvert.DeserializeObject<UserData>(new ProductAuthManager().RetrieveUserData(SessionFixture.Code));
            Assert.Equal("alice-token", userData.AccessToken);
            Assert.Equal("DA-REG-0001", userData.RegKey);
            // The store sits under the fixture's folder in Configs/<ProductId>/Data.dat, with
            // ProductId being the id that products.xml maps to DA.
            string store = Path.Combine(fixture.Folder, "TRIAD", "Configs", fixture.ProductId, "Data.dat");
            Assert.DoesNotContain("alice-token", File.ReadAllText(store));
        }

        /// <summary>
        /// Writes a cookie for a URL into WinINet's store; flags and reserved are both passed as 0.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern int InternetSetCookieEx(string url, string name, string data, int flags, int reserved);

        /// <summary>
        /// Signs on as the add-in does (SetNavigation): the stored user data buys a sign-on token from
        /// the site and the sign-on URL targets the site URI; the pane's browser follows it and, as IE
        /// does, keeps the site's cookies in WinINet. Returns the sign-on URL and where the site sent the browser.
        /// </summary>
        private Tuple<string, string> SignOn(string user, Uri siteUri)
        {
            var auth = JalsalixLocator.Get<ProductAuthManager>();
            // The user name serves as the access token, so the site records the session under that
            // name.
            auth.StoreUserData(SessionFixture.Code, "{\"accessToken\":\"" + user + "\",\"regKey\":\"DA-REG-0001\"}");
            var userData = JsonConvert.DeserializeObject<UserData>(auth.RetrieveUserData(SessionFixture.Code));
            var client = Client(siteUri.ToString());
            // The token URI fills {0} with the access token and {1} with the reg key; the sign-on
            // URI fills {0} with the token and {1} with the encoded target, as the first sign-on
            // test's assertions show.
            string url = Task.Run(() => client.GetSignOnUrl(
                client.GetSignonToken(userData, new Uri(fixture.Site.BaseUrl + "v1/session/token?accessToken={0}&regKey={1}")),
                new Uri(fixture.Site.BaseUrl + "signon?token={0}&target={1}"), siteUri)).Result;

            var browser = (HttpWebRequest)WebRequest.Create(url);
            // With redirects off, the Location header that the site sends back can be read and
            // returned instead of followed.
            browser.AllowAutoRedirect = false;
            // HttpWebResponse fills in response.Cookies only when the request has a
            // CookieContainer.
            browser.CookieContainer = new CookieContainer();
            using (var response = (HttpWebResponse)browser.GetResponse())
            {
                foreach (Cookie cookie in response.Cookies)
                {
                    // Each cookie is written for the sign-on URL as "name=value; path=...", so the
                    // IE-mode CookieManager reads it from WinINet later.
                    InternetSetCookieEx(url, null, cookie.Name + "=" + cookie.Value + "; path=" + cookie.Path, 0, 0);
                }
                return Tuple.Create(url, response.Headers[HttpResponseHeader.Location]);
            }
        }

        /// <summary>
        /// After sign-on the site holds a session for the user at the site URI (its query and fragment
        /// kept in the sign-on URL's target), and the client's requests carry its cookie: the session
        /// is alive and a transfer token is issued.
        /// </summary>
        [Fact]
        public void SignOn_StartsASessionThatStatusAndTransferTokenSee()
        {
            var siteUri = new Uri(fixture.Site.BaseUrl + "products/DraftingAssistant?view=full#cites");

            var signOn = SignOn("bob", siteUri);

            // The target keeps the path, query and fragment, percent-encoded with lowercase
            // escapes: "/products/DraftingAssistant?view=full#cites" becomes
            // "%2fproducts%2fDraftingAssistant%3fview%3dfull%23cites".
            Assert.EndsWith("&target=%2fproducts%2fDraftingAssistant%3fview%3dfull%23cites", signOn.Item1);
            Assert.Equal(siteUri.AbsoluteUri, signOn.Item2);
            // The site keys sessions by something of its own and stores the access token, here
            // "bob", as the value.
            Assert.Contains("bob", fixture.Site.Sessions.Values);
            var client = Client();
            // A fresh client with no sign-on of its own still sees the session, because it reads
            // the cookies that SignOn put in WinINet.
            Assert.Equal(Tuple.Create("success", (object)true), Outcome((success, failure) => client.HasActiveSessionJavaScript(10000, success, failure)));
            var transfer = Outcome((success, failure) => client.GetTransferTokenJavaScript(10000, "WLN", "/Document/1?view=full&part=2", success, failure));
            Assert.Equal("success", transfer.Item1);
            Assert.StartsWith(fixture.Site.BaseUrl + "Linkout/Transfer?domainKey=WLN&token=", (string)transfer.Item2);
            var browser = (HttpWebRequest)WebRequest.Create((string)transfer.Item2);
            browser.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)browser.GetResponse())
            {
                // The path "/Document/1?view=full&part=2" is appended to BaseUrl, which already
                // ends in "/", so the redirect lands on BaseUrl + "Document/1?view=full&part=2".
                Assert.Equal(fixture.Site.BaseUrl + "Document/1?view=full&part=2", response.Headers[HttpResponseHeader.Location]);
            }
        }

        /// <summary>
        /// Sign-off runs the methods of each stored product (one of them gives only cookie methods): the
        /// web API method ends the session at the site with its cookie, then the cookie method expires
        /// the cookie in WinINet. Then the session is gone and no transfer token is issued (401: a cancellation).
        /// </summary>
        [Fact]
        public void SignOff_EndsTheSessionAndExpiresItsCookie()
        {
            SignOn("dave", new Uri(fixture.Site.BaseUrl + "products/CiteCheck"));
            var storage = JalsalixLocator.Get<ManifestStorage>();
            // Shared clearcookie prefix left open at "names": the first product closes it with the
            // session cookie's name as a single string, the second with an array of two names.
            string clear = "\"clearcookie\":{\"url\":\"" + fixture.Site.BaseUrl + "\",\"path\":\"/\",\"domain\":\"localhost\",\"names\":";
            // Product "site" has both a DELETE web API call on v1/session and a clearcookie entry;
            // product "cookies" has only clearcookie.
            storage.AddProduct(JsonConvert.DeserializeObject<ProductModel>("{\"Manifest\":{\"Id\":\"site\"},\"Bootstrap\":{\"SignoffMethods\":{\"webapi\":{\"verb\":\"DELETE\",\"url\":\""
                + fixture.Site.BaseUrl + "v1/session\"}," + clear + "\"" + ProductSite.ProductSiteServer.SessionCookie + "\"}}}}"));
            storage.AddProduct(JsonConvert.DeserializeObject<ProductModel>("{\"Manifest\":{\"Id\":\"cookies\"},\"Bootstrap\":{\"SignoffMethods\":{" + clear + "[\"Pref\",\"Theme\"]}}}}"));

            Assert.True(Task.Run(() => storage.SignOff()).Result);

            Assert.DoesNotContain("dave", fixture.Site.Sessions.Values);
            // After sign-off no cookie is left for the site URL in the store that CookieManager
            // reads.
            Assert.Equal(0, Task.Run(() => CookieManager.GetCookie(fixture.Site.BaseUrl)).Result.Count);
            var client = Client();
            // The status call still succeeds, but its value is false because the session is gone.
            Assert.Equal(Tuple.Create("success", (object)false), Outcome((success, failure) => client.HasActiveSessionJavaScript(10000, success, failure)));
            Assert.Equal(Tuple.Create("failure", (object)"Operation timeout or cancellation"),
                Outcome((success, failure) => client.GetTransferTokenJavaScript(10000, "WLN", "/Document/1", success, failure)));
        }

        [Fact]
        public void SessionStatus_FromAnUnreachableSite_ReportsTheFailureToScript()
        {
            // Nothing in the fixture listens on port 1, so the request cannot reach a site.
            var client = Client("http://localhost:1/");

            Assert.Equal("failure", Outcome((success, failure) => client.HasActiveSessionJavaScript(10000, success, failure)).Item1);
        }

        /// <summary>In WebView2 mode script functions are called through their default dispatch member.</summary>
        [Fact]
        public void TransferToken_InWebView2Mode_ReachesTheScriptFunction()
        {
            var config = JalsalixLocator.Get<ITriadConfig>();
            // WebView2Mode is set on the config instance the container hands out, so the finally
            // block restores it for the other tests in the class.
            config.WebView2Mode = true;
            try
            {
                var client = Client("http://localhost:1/");
                // Each callback is wrapped in an InjectoidObject whose single method has an empty
                // name and invokes the callback, so the client reaches it through that member
                // rather than as a plain delegate.
                Func<Action<object>, object> disp = action => new InjectoidObject("function", null, new InjectoidMethod("", action, "Invoke"));

                Assert.Equal("failure", Outcome((success, failure) => client.GetTransferTokenJavaScript(10000, "WLN", "/Document/1", disp(success), disp(failure))).Item1);
            }
            finally
            {
                config.WebView2Mode = false;
            }
        }

        /// <summary>A sign-off web method is sent with the manifest's verb.</summary>
        [Fact]
        public void SignOff_SendsTheManifestsVerb()
        {
            var product = JsonConvert.DeserializeObject<ProductModel>("{\"Manifest\":{\"Id\":\"status\"},\"Bootstrap\":{\"SignoffMethods\":{\"webapi\":{\"verb\":\"GET\",\"url\":\""
                + fixture.Site.BaseUrl + "v1/session/status\"}}}}");

            // The product here is built straight from JSON and never added to ManifestStorage, and
            // its only sign-off method is a GET on the status URL.
            Assert.True(Task.Run(() => product.SignOff()).Result);
        }

        /// <summary>
        /// Records only the most recent operation name and its JSON arguments, and returns null to
        /// the caller.
        /// </summary>
        public class LogSink
        {
            public string Operation;
            public string Arguments;

            public object PerformSyncWsfBridgerOperation(string operationName, string argumentsJson)
            {
                Operation = operationName;
                Arguments = argumentsJson;
                return null;
            }
        }

        [Fact]
        public void EventDetails_AreLoggedThroughThePagesSynchronousSink()
        {
            var sink = new LogSink();
            JalsalixLocator.Get<IClientHostOperations>().RegisterSynchronousSink(sink);

            Client().GetEventDetails("DocumentOpened", "{\"pages\":3}");

            Assert.Equal("LogEventDetails", sink.Operation);
            // The arguments form a JSON array of the event name followed by the details, which are
            // embedded as an object and not as a quoted string.
            Assert.Equal("[\"DocumentOpened\",{\"pages\":3}]", sink.Arguments);
        }

        public class AsyncSink
        {
            /// <summary>
            /// Holds only the guid of the latest async operation, which the test needs in order to
            /// answer that operation.
            /// </summary>
            public string Guid;

            public void PerformAsyncWsfBridgerOperation(string operationName, string operationGuid, object[] arguments)
            {
                Guid = operationGuid;
            }
        }

        /// <summary>The page answers HasValidSession through the async bridge; a failure reads as no session.</summary>
        [Fact]
        public void HasValidSession_IsThePagesAnswerAndFalseOnItsFailure()
        {
            var sink = new AsyncSink();
            var host = JalsalixLocator.Get<IClientHostOperations>();
            host.RegisterAsynchronousSink(sink);
            var operations = JalsalixLocator.Get<IClientScriptOperations>();

            Task<bool> valid = operations.HasValidSession(TimeSpan.FromSeconds(10));
            // The answer must go out before the next HasValidSession call, because that call
            // overwrites sink.Guid.
            host.AsyncOperationSuccess("HasValidSession", sink.Guid, true);
            Task<bool> failed = operations.HasValidSession(TimeSpan.FromSeconds(10));
            host.AsyncOperationFailure("HasValidSession", sink.Guid, "expired");

            // Pumps this thread's message queue and sleeps 10 ms between checks, giving up after
            // 500 rounds (about 5 seconds), then lets the Result reads below report the outcome.
            for (int i = 0; i < 500 && !(valid.IsCompleted && failed.IsCompleted); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(valid.Result);
            Assert.False(failed.Result);
        }

        [Fact]
        public void BackgroundProduct_ConfiguredFeatureIsLoadedBack()
        {
            var background = JalsalixLocator.Get<BackgroundProduct>();

            // The arguments are the product code, then the manifest JSON, then the feature JSON
            // with its site and sign-on URIs, then two empty objects.
            background.ConfigureFeatureManifest(SessionFixture.Code, "{\"Manifest\":{\"Id\":\"" + fixture.ProductId + "\",\"Code\":\"DA\",\"Version\":\"1.0\"}}",
                "{\"Id\":\"" + fixture.ProductId + "\",\"ProductCode\":\"DA\",\"SiteUri\":\"" + fixture.Site.BaseUrl + "products/DraftingAssistant\",\"SignOnUri\":\"" + fixture.Site.BaseUrl + "signon?token={0}&target={1}\"}",
                "{}", "{}");

            BackgroundFeature feature = background.LoadFeature();
            Assert.Equal(fixture.ProductId, feature.Id);
            // The ProductId property reflects the manifest's Id once the manifest is configured
            // and the feature is loaded.
            Assert.Equal(fixture.ProductId, background.ProductId);
            Assert.Equal(new Uri(fixture.Site.BaseUrl + "products/DraftingAssistant"), feature.SiteUri);
            Assert.Equal(fixture.Site.BaseUrl + "signon?token={0}&target={1}", feature.SignOnUri.ToString());
        }
    }
}
