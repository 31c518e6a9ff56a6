// Stand-in for the maker's product site, which can't be had here: the product list (api/product),
// the product pages at the URLs that list gives, the login page and the session endpoints that
// Jalsalix.Container.Inj.Triad.DraftingWebsiteClient and the sign-off models call. It keeps real
// state: the sign-on tokens, sessions and transfer tokens it issued.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProductSite
{
    public class ProductSiteServer : IDisposable
    {
        public const string SessionCookie = "JalsalixSession";

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFile;
        private readonly ConcurrentDictionary<string, string> signOnTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Tuple<string, string>> transferTokens = new ConcurrentDictionary<string, Tuple<string, string>>();

        public ProductSiteServer(int port, string dataFile)
        {
            Port = port;
            this.dataFile = dataFile;
            BaseUrl = "http://localhost:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        public int Port { get; }

        public string BaseUrl { get; }

        /// <summary>Sessions issued and not ended (session id, user).</summary>
        public IReadOnlyDictionary<string, string> Sessions => sessions;

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            try { listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // listener closed
            }

            try
            {
                Handle(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Write(context.Response, 500, "text/plain", ex.Message);
            }
        }

        /// <summary>The products of the data file; relative URLs are made absolute on this site.</summary>
        public JArray Products()
        {
            var products = JArray.Parse(File.ReadAllText(dataFile));
            foreach (JObject product in products)
            {
                product["url"] = new Uri(new Uri(BaseUrl), (string)product["url"]).AbsoluteUri;
            }
            return products;
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            var query = request.QueryString;
            string session = request.Cookies[SessionCookie]?.Value;
            bool alive = session != null && sessions.ContainsKey(session);

            switch (request.HttpMethod + " " + path)
            {
                case "GET /api/product":
                    Write(response, 200, "application/json", Products().ToString(Formatting.None));
                    return;
                case "GET /login":
                    Write(response, 200, "text/html", Page("Login",
                        "<form method=\"post\" action=\"/login\"><input name=\"Username\" /><input name=\"Password\" type=\"password\" />" +
                        "<input type=\"hidden\" name=\"target\" value=\"" + HttpUtility.HtmlAttributeEncode(query["target"] ?? "/") + "\" /><input type=\"submit\" /></form>"));
                    return;
                case "POST /login":
                    {
                        var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                        if (string.IsNullOrEmpty(form["Username"]))
                        {
                            Write(response, 401, "text/plain", "Username required");
                            return;
                        }
                        StartSession(response, form["Username"], form["target"]);
                        return;
                    }
                case "GET /v1/session/token":
                    {
                        // The sign-on token is the response body, where GetSignonToken reads it.
                        string regKey = query["regKey"];
                        if (string.IsNullOrEmpty(query["accessToken"]) || !Products().Any(p => (string)p["regKey"] == regKey))
                        {
                            Write(response, 401, "text/plain", "Unknown access token or registration key");
                            return;
                        }
                        string token = Guid.NewGuid().ToString("N");
                        signOnTokens[token] = query["accessToken"];
                        Write(response, 200, "text/plain", token);
                        return;
                    }
                case "GET /signon":
                    {
                        if (query["token"] == null || !signOnTokens.TryRemove(query["token"], out string user))
                        {
                            Write(response, 401, "text/plain", "Invalid sign-on token");
                            return;
                        }
                        StartSession(response, user, query["target"]);
                        return;
                    }
                case "GET /v1/session/status":
                    Write(response, 200, "application/json", JsonConvert.SerializeObject(new { IsAlive = alive }));
                    return;
                case "DELETE /v1/session":
                    if (!alive)
                    {
                        Write(response, 401, "text/plain", "No session");
                        return;
                    }
                    sessions.TryRemove(session, out _);
                    response.Cookies.Add(new Cookie(SessionCookie, "") { Path = "/", Expires = DateTime.UtcNow.AddDays(-1) });
                    Write(response, 200, "text/plain", "Signed off");
                    return;
                case "GET /Linkout/TransferUrl":
                    {
                        if (!alive)
                        {
                            Write(response, 401, "text/plain", "No session");
                            return;
                        }
                        string token = Guid.NewGuid().ToString("N");
                        transferTokens[token] = Tuple.Create(sessions[session], query["uri"] ?? "/");
                        Write(response, 200, "text/plain", BaseUrl + "Linkout/Transfer?domainKey=" + HttpUtility.UrlEncode(query["domainKey"] ?? "") + "&token=" + token);
                        return;
                    }
                case "GET /Linkout/Transfer":
                    {
                        if (query["token"] == null || !transferTokens.TryRemove(query["token"], out var transfer))
                        {
                            Write(response, 401, "text/plain", "Invalid transfer token");
                            return;
                        }
                        StartSession(response, transfer.Item1, transfer.Item2);
                        return;
                    }
            }

            if (request.HttpMethod == "GET" && path.StartsWith("/products/"))
            {
                string code = path.Substring("/products/".Length);
                var product = Products().FirstOrDefault(p => string.Equals((string)p["code"], code, StringComparison.OrdinalIgnoreCase));
                if (product != null)
                {
                    Write(response, 200, "text/html", Page((string)product["name"],
                        "<h1>" + HttpUtility.HtmlEncode((string)product["name"]) + "</h1><p id=\"session\">" + (alive ? "Signed in as " + HttpUtility.HtmlEncode(sessions[session]) : "Not signed in") + "</p>"));
                    return;
                }
            }

            Write(response, 404, "text/plain", "Not found");
        }

        private void StartSession(HttpListenerResponse response, string user, string target)
        {
            string id = Guid.NewGuid().ToString("N");
            sessions[id] = user;
            response.Cookies.Add(new Cookie(SessionCookie, id) { Path = "/" });
            response.Redirect(new Uri(new Uri(BaseUrl), string.IsNullOrEmpty(target) ? "/" : target).AbsoluteUri);
            response.Close();
        }

        private static string Page(string title, string body)
        {
            return "<!DOCTYPE html><html><head><title>" + HttpUtility.HtmlEncode(title) + "</title></head><body>" + body + "</body></html>";
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
