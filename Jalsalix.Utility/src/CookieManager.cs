/*
 * Reads and writes browser cookies through one of two back ends. The first is the WebView2 control
 * returned by the WebView2ByWindow delegate from JalsalixLocator. The second, used when that
 * yields nothing, is the WinINet cookie store via P/Invoke. WebView2 work is marshalled onto the
 * static Dispatcher, which must be assigned before GetCookie or SetCookie reaches a WebView2.
 * CookieExists uses WinINet only; CookieExistsAsync and GetCookie prefer WebView2, and GetCookie
 * returns a System.Net CookieContainer. With its default past expiry date, SetCookie writes an
 * empty, already expired cookie.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Minerex.Utility;

namespace Jalsalix.Utility
{
    public static class CookieManager
    {
        private static ILogger logger = LoggerFactory.GetLogger(typeof(CookieManager));
        /// <summary>
        /// Dispatcher of the thread that owns the WebView2 control. GetCookie and SetCookie post to
        /// it, so it has to be set before either one meets a WebView2.
        /// </summary>
        public static Dispatcher Dispatcher;

        /// <summary>
        /// Result values of InternetSetCookieEx; COOKIE_STATE_MAX aliases REJECT as the highest
        /// defined value.
        /// </summary>
        public enum InternetCookieState : int
        {
            COOKIE_STATE_UNKNOWN = 0x0,
            COOKIE_STATE_ACCEPT = 0x1,
            COOKIE_STATE_PROMPT = 0x2,
            COOKIE_STATE_LEASH = 0x3,
            COOKIE_STATE_DOWNGRADE = 0x4,
            COOKIE_STATE_REJECT = 0x5,
            COOKIE_STATE_MAX = COOKIE_STATE_REJECT
        }
        private const int INTERNET_COOKIE_THIRD_PARTY = 0x00000010;
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;
        private const int INTERNET_FLAG_RESTRICTED_ZONE = 0x00020000;
        private const Int32 ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// SetLastError lets GetCookie read the failure code with Marshal.GetLastWin32Error; the
        /// setter import does not request it.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetCookieEx", SetLastError = true)]
        private static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, Int32 flags, IntPtr pReserved);

        [DllImport("wininet.dll", EntryPoint = "InternetSetCookieEx")]
        static extern InternetCookieState InternetSetCookieEx(string lpszURL, string lpszCookieName, string lpszCookieData, int dwFlags, int dwReserved);

        /// <summary>
        /// Checks if a cookie exists
        /// </summary>
        /// <param name="url">Url associated with cookies</param>
        /// <param name="cookieName">Name of the cookie expected</param>
        /// <returns>true if the cookie exists. False if it doesn't</returns>
        public static bool CookieExists(string url, string cookieName)
        {
            //With WebView2, will always go down the Windows implementation until we change our WebView1 detection
            string lpCookieData = string.Empty;

            int pchCookieData = 0;
            // The HTTP-only flag makes WinINet include cookies marked HttpOnly in the returned
            // text.
            int dwFlags = INTERNET_COOKIE_HTTPONLY;

            //get the cookie size
            if (InternetGetCookieEx(url, null, null, ref pchCookieData, dwFlags, IntPtr.Zero))
            {
                StringBuilder sb = new StringBuilder(pchCookieData);

                if (InternetGetCookieEx(url, null, sb, ref pchCookieData, dwFlags, IntPtr.Zero))
                {
                    lpCookieData = sb.ToString();
                }
            }

            // A substring test on the whole 'name=value; name2=value2' text, so the name is
            // matched against names and values alike.
            return lpCookieData.Contains(cookieName);
        }

        /// <summary>
        /// Checks if a cookie exists
        /// </summary>
        /// <param name="url">Url associated with cookies</param>
        /// <param name="cookieName">Name of the cookie expected</param>
        /// <returns>true if the cookie exists. False if it doesn't</returns>
        public static async Task<bool> CookieExistsAsync(string url, string cookieName)
        {
            var webView = JalsalixLocator.Get<WebView2ByWindow>().Invoke();
            // A WebView2 whose CoreWebView2 is not yet initialized falls back to WinINet, the same
            // as having no WebView2.
            if (webView != null && webView.CoreWebView2 != null)
            {
                var webViewCookies = await webView.CoreWebView2.CookieManager.GetCookiesAsync(url);
                foreach (var cookie in webViewCookies)
                {
                    // Exact, case-sensitive name comparison, unlike the substring test in the
                    // WinINet branch.
                    if (cookie.Name.Equals(cookieName))
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                string lpCookieData = string.Empty;

                int pchCookieData = 0;
                int dwFlags = INTERNET_COOKIE_HTTPONLY;

                //get the cookie size
                if (InternetGetCookieEx(url, null, null, ref pchCookieData, dwFlags, IntPtr.Zero))
                {
                    StringBuilder sb = new StringBuilder(pchCookieData);

                    if (InternetGetCookieEx(url, null, sb, ref pchCookieData, dwFlags, IntPtr.Zero))
                    {
                        lpCookieData = sb.ToString();
                    }
                }

                return lpCookieData.Contains(cookieName);
            }
        }

        /// <summary>
        /// Gets all cookies for url
        /// </summary>
        /// <param name="url">Url associated with cookies</param>
        public static async Task<CookieContainer> GetCookie(string url)
        {
            var webView = JalsalixLocator.Get<WebView2ByWindow>().Invoke();
            CookieContainer cookies = new CookieContainer();
            if (webView != null)
            {
                TaskCompletionSource<bool> tcsCookies = null;
                // WebView2's cookie manager is called on the dispatcher thread at Send priority.
                // BeginInvoke's task completes when the async lambda returns its Task, not when
                // that Task finishes, so this await alone does not mean the cookies are loaded.
                await Dispatcher.BeginInvoke(DispatcherPriority.Send, new Func<Task>(async () =>
                {
                    if (webView.CoreWebView2 != null)
                    {
                        // Created before the lambda's first await, so the caller can see it once
                        // the dispatcher operation completes. It stays null if CoreWebView2 was
                        // not ready.
                        tcsCookies = new TaskCompletionSource<bool>();
                        var webViewCookies = await webView.CoreWebView2.CookieManager.GetCookiesAsync(url);

                        foreach (var webViewCookie in webViewCookies)
                        {
                            cookies.Add(webViewCookie.ToSystemNetCookie());
                        }

                        tcsCookies.SetResult(true);
                    }
                })).Task;

                // Null means CoreWebView2 was not ready, and the container is returned empty.
                if (tcsCookies != null)
                {
                    // Awaited, not blocked on: the inner read resumes on the dispatcher thread, which
                    // may be this caller's own.
                    await tcsCookies.Task;
                    return cookies;
                }
                else
                {
                    return cookies;
                }
            }
            else
            {
                string lpCookieData = string.Empty;

                int pchCookieData = 0;
                int dwFlags = INTERNET_COOKIE_HTTPONLY;

                bool status = true;
                // Assigning inside the condition keeps the result of whichever call ran last, for
                // the error check below.
                if (status = InternetGetCookieEx(url, null, null, ref pchCookieData, dwFlags, IntPtr.Zero))
                {
                    StringBuilder sb = new StringBuilder(pchCookieData);

                    if (status = InternetGetCookieEx(url, null, sb, ref pchCookieData, dwFlags, IntPtr.Zero))
                    {
                        lpCookieData = sb.ToString();
                    }
                }

                // Read straight after the P/Invoke calls, before other code can change the last
                // error. It is only examined when a call failed. ERROR_NO_MORE_ITEMS means there
                // is no cookie for the URL and is not logged.
                Int32 err = Marshal.GetLastWin32Error();
                if (status == false && err != ERROR_NO_MORE_ITEMS)
                {
                    var reason = new Win32Exception(err).Message;

                    logger.LogError(nameof(GetCookie), $"Unexpected failure acquiring session cookies: {reason}");
                }

                if (!String.IsNullOrEmpty(lpCookieData))
                {
                    Uri cookieURI = new Uri(url);

                    // Splits the text on ';' and ',' and then on '='. Rejoining the parts after
                    // the first one keeps '=' inside values; for example ' a=b=c' gives name 'a'
                    // and value 'b=c'. IndexOf > 0 skips pieces with no '=' or an empty name.
                    foreach (var cookieValueString in lpCookieData.Split(';',','))
                    {
                        if (cookieValueString.IndexOf("=") > 0)
                        {
                            var cookieValueArray = cookieValueString.Split('=');
                            string cookieName = cookieValueArray[0].Trim();
                            string cookieValue = string.Join("=", cookieValueArray.Skip(1).ToArray()).Trim();

                            Cookie cookie = new Cookie(cookieName, cookieValue);
                            // The WinINet text carries no domain or path, so each cookie is bound
                            // to the URI that was queried.
                            cookies.Add(cookieURI, cookie);
                        }
                    }
                }
            }

            return cookies;
        }

        /// <summary>
        /// Sets a cookie
        /// </summary>
        /// <param name="url">Url associated with cookie</param>
        /// <param name="name">Name of the cookie</param>
        /// <param name="path">Path of the cookie</param>
        /// <param name="domain">Domain of the cookie</param>
        /// <param name="dateStr">Default expiration time</param>
        public static InternetCookieState SetCookie(string url, string name, string path, string domain, string dateStr = "Fri, 31 Dec 1999 23:59:59 GMT")
        {
            var webView = JalsalixLocator.Get<WebView2ByWindow>().Invoke();
            if (webView != null)
            {
                // Invoke blocks until the lambda has run on the dispatcher thread. The method
                // reports COOKIE_STATE_ACCEPT whenever a WebView2 is present, whether or not
                // CoreWebView2 was ready.
                Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    if (webView.CoreWebView2 != null)
                    {
                        // The cookie gets an empty value and the given expiry; with the default
                        // 1999 date it is already expired.
                        var cookie = webView.CoreWebView2.CookieManager.CreateCookie(name, "", domain, path);
                        DateTime expireDate = DateTime.MinValue;
                        // If dateStr does not parse, TryParse sets expireDate to
                        // DateTime.MinValue.
                        DateTime.TryParse(dateStr, out expireDate);
                        cookie.Expires = expireDate;
                        webView.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
                    }
                }));

                return InternetCookieState.COOKIE_STATE_ACCEPT;
            }
            else
            {
                // WinINet takes the cookie as one header-style string; for example name 'sid',
                // path '/' and the default date give 'sid=;expires=Fri, 31 Dec 1999 23:59:59
                // GMT;path=/;domain=' followed by the domain.
                return InternetSetCookieEx(
                    url,
                    null,
                    String.Format("{0}=;expires={1};path={2};domain={3}", name, dateStr, path, domain),
                    INTERNET_COOKIE_HTTPONLY,
                    0
                    );
            }
        }
    }
}
