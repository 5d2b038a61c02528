/*
 * Drives page loading for a HybridWebView: it shows and hides the loading indicator, reports
 * network and HTTP failures over the MvvmCross messenger, copies cookies from main-page responses
 * into the hybrid, and decides which navigations stay in the WebView, go to the external browser
 * or go to a request interceptor. The hybrid is held only by weak reference, so every step checks
 * that it is still alive. The redirect and loadingFinished flags, set by OnPageStarted,
 * ShouldOverrideUrlLoading and OnPageFinished together, keep the loading indicator up across
 * redirects. IsMainRequest is shared by the error and interception paths to single out HTML pages
 * of the hybrid's base URL.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Webkit;
using Java.Net;
using Java.Text;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Zaldevo.Core;
using Zaldevo.Core.Service;
using Zaldevo.Droid.Platform;

namespace Zaldevo.Droid.Control
{
    public class Client : WebViewClient
    {
        protected readonly WeakReference<HybridWebView> WebHybrid;
        private bool redirect;
        private bool loadingFinished = true;
        private long lastpagestart;
        private long now;
        private IDomainFilter _domainFilter;

        public Client()
        {
        }

        /// <summary>
        /// Without a hybrid, as with the parameterless constructor, every hybrid step is skipped
        /// and IsMainRequest treats any HTML URL as main.
        /// </summary>
        public Client(HybridWebView webHybrid) : this()
        {
            WebHybrid = new WeakReference<HybridWebView>(webHybrid);
        }


        /// <summary>
        /// Trace of a redirect: OnPageStarted clears loadingFinished, ShouldOverrideUrlLoading sees
        /// it still false and sets redirect, so the first OnPageFinished only resets redirect; the
        /// next finish sets loadingFinished and hides the loading indicator.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            if (!redirect)
            {
                loadingFinished = true;
            }

            if (loadingFinished && !redirect)
            {
                now = DateTime.Now.Ticks;
                RemoveLoading(view);
            }
            else
            {
                redirect = false;
            }
       
            if (WebHybrid != null && WebHybrid.TryGetTarget(out var hybrid))
            {
                if (!string.IsNullOrEmpty(hybrid.BaseUrl) && !url.Contains("javascript", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    var baseUrl = new Uri(hybrid.BaseUrl);
                    var loadingUrl = new Uri(url);
                    var comparisonResult = Uri.Compare(baseUrl, loadingUrl, UriComponents.Host | UriComponents.Path, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase);
                    if (comparisonResult != 0 && !hybrid.ChromeClient.KeepFullScreenOnUrlChange)
                    {
                        hybrid.ChromeClient.OnHideCustomView();
                    }
                }

                hybrid.OnPageFinished(url);
            }
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);

            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // Timeouts, failed host lookups and connection failures trigger a background network
            // check; Offline, or Outage with its URL, is published, and an available network
            // publishes nothing.
            if (error.ErrorCode == ClientError.Timeout || error.ErrorCode == ClientError.HostLookup || error.ErrorCode == ClientError.Connect)
            {
                var ns = Mvx.IoCProvider.Resolve<INetworkService>();
                Task.Factory.StartNew(async () =>
                {
                    var result = await ns.Check();

                    if (result.Status == NetworkServiceStatus.Offline)
                        messenger.Publish(new NetworkStatusMessage(this, result.Status));
                    else if (result.Status == NetworkServiceStatus.Outage)
                        messenger.Publish(new NetworkStatusMessage(this, result.Status,
                            result.Url));
                });
            }
            else
            {
                // Other errors on a main-frame GET of a main page are reported as Offline without
                // a check.
                var isGet = "GET".Equals(request.Method, StringComparison.InvariantCultureIgnoreCase);
                if (request.IsForMainFrame && isGet)
                {
                    if (IsMainRequest(request))
                        messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Offline));
                }
            }
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request,
            WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
            var isGet = "GET".Equals(request.Method, StringComparison.InvariantCultureIgnoreCase);
            // Only responses of 400 and up to main-frame GETs of the main page count. The network
            // check then tells them apart: a working network means the server failed, reported as
            // Error.
            if (errorResponse.StatusCode >= 400 && request.IsForMainFrame && isGet && IsMainRequest(request))
            {
                var ns = Mvx.IoCProvider.Resolve<INetworkService>();
                var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                Task.Factory.StartNew(async () =>
                {
                    var result = await ns.Check();

                    if (result.Status == NetworkServiceStatus.Available)
                        messenger.Publish(new NetworkStatusMessage(this,
                            NetworkServiceStatus.Error));
                    else if (result.Status == NetworkServiceStatus.Offline)
                        messenger.Publish(new NetworkStatusMessage(this, result.Status));
                    else if (result.Status == NetworkServiceStatus.Outage)
                        messenger.Publish(new NetworkStatusMessage(this, result.Status,
                            result.Url));
                });
            }
        }

        private void RemoveLoading(WebView view)
        {
            if (WebHybrid != null && WebHybrid.TryGetTarget(out var hybrid))
            {
                hybrid.OnHideLoading();
            }
        }

        private void ShowLoading(WebView view)
        {
            if (WebHybrid != null && WebHybrid.TryGetTarget(out var hybrid))
            {
                hybrid.OnShowLoading();
            }
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            loadingFinished = false;
            lastpagestart = DateTime.Now.Ticks;
            ShowLoading(view);
            base.OnPageStarted(view, url, favicon);
        }


        /// <summary>
        /// Only GET requests for http or https main pages are inspected; everything else, and every
        /// inspected request too, returns null so the WebView loads it itself.
        /// </summary>
        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            if (request == null || request.Url == null || !request.Method.Equals("get", StringComparison.InvariantCultureIgnoreCase))
                return null;

            var isMainRequest = IsMainRequest(request);
            var scheme = request.Url.Scheme.Trim();
            var url = request.Url.ToString();

            if (isMainRequest)
            {
                if (scheme.Equals("http", StringComparison.InvariantCultureIgnoreCase) ||
                    scheme.Equals("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ExecuteRequest(url);
                }
            }

            return null;
        }

        /// <summary>
        /// Opens a separate connection to the same URL only to read its Set-Cookie headers and add
        /// them to the hybrid's Cookie collection; it always returns null, and malformed URLs or
        /// I/O errors are printed and swallowed.
        /// </summary>
        private WebResourceResponse ExecuteRequest(string url)
        {
            URLConnection httpConnection = null;
            try
            {
                httpConnection = new URL(url).OpenConnection();
                
                if (!httpConnection.HeaderFields.ContainsKey("Set-Cookie"))
                    return null;

                var cookies = httpConnection.HeaderFields["Set-Cookie"];
                
                if (cookies != null && WebHybrid != null && WebHybrid.TryGetTarget(out var hybrid))
                {
                    var cookieCollection = new CookieCollection();
                    foreach (var c in cookies)
                    {
                        cookieCollection.Add(c.ToCookie());
                    }
                    hybrid.Cookie.Add(cookieCollection);
                }
            }
            catch (MalformedURLException e)
            {
                e.PrintStackTrace();
            }
            catch (Java.IO.IOException e)
            {
                e.PrintStackTrace();
            }
            finally
            {
                (httpConnection as HttpURLConnection)?.Disconnect();
            }
     
            return null;
        }

        private bool IsMainRequest(IWebResourceRequest request)
        {
            var result = true;
            if (WebHybrid != null && WebHybrid.TryGetTarget(out var hybrid))
            {
                if (!string.IsNullOrEmpty(hybrid.BaseUrl))
                {
                    var baseUrl = new Uri(hybrid.BaseUrl);
                    var loadingUrl = new Uri(request.Url.ToString());
                    var comparisonResult = Uri.Compare(baseUrl, loadingUrl, UriComponents.Host | UriComponents.Path, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase);
                    if (comparisonResult != 0)
                    {
                        result = false;
                    }
                }
            }

            if (result)
            {
                var fileExt = MimeTypeMap.GetFileExtensionFromUrl(request.Url.ToString());
                var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileExt);
                result = mimeType == null || mimeType.Contains("html", StringComparison.InvariantCultureIgnoreCase) ? result : false;
            }

            return result;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            // ModifyUrl may rewrite the URL and reports whether it was bridged; a null result is
            // treated as empty below.
            var bridged = DomainFilter.ModifyUrl(request?.Url?.ToString(), out var url);

            if (!loadingFinished)
            {
                redirect = true;
            }

            loadingFinished = false;

            if (url == null) url = string.Empty;

            // Network URLs that CheckDomain flags open in the external browser; bridged URLs are
            // loaded in the hybrid; the rest stay in the WebView.
            if (URLUtil.IsNetworkUrl(url))
            {
                if (DomainFilter.CheckDomain(url))
                {
                    DomainFilter.OpenInBrowser(url);
                    return true;
                }
                else if (bridged && WebHybrid != null && WebHybrid.TryGetTarget(out var hybrid))
                {
                    hybrid.LoadUrl(url);
                    return true;
                }

                return base.ShouldOverrideUrlLoading(view, url);

            }

            // Other schemes go to the IRequestInterceptor: Continue lets the WebView load, Handled
            // stops the navigation, and any other action loads the returned URL in the hybrid.
            var interceptor = Mvx.IoCProvider.Resolve<IRequestInterceptor>();
            var result = interceptor.ShouldIntercept(url);

            if (result.Action == ShouldInterceptResult.ResultAction.Continue)
                return base.ShouldOverrideUrlLoading(view, url);
            
            if(result.Action == ShouldInterceptResult.ResultAction.Handled)
                return true;

            if (WebHybrid != null && WebHybrid.TryGetTarget(out var h))
            {
                h.LoadUrl(result.Url);
                return true;
            }
            

            base.ShouldOverrideUrlLoading(view, url);
            return base.ShouldOverrideUrlLoading(view, request);
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            // Every certificate error is logged at trace level and the load is cancelled; no SSL
            // error is ever let through.
            Mvx.IoCProvider.Resolve<IMvxLog>()?.Trace("SSl ERROR: " + error.PrimaryError);
            handler.Cancel();
        }

        /// <summary>
        /// Resolved on first use and cached.
        /// </summary>
        private IDomainFilter DomainFilter => _domainFilter ?? (_domainFilter = Mvx.IoCProvider.Resolve<IDomainFilter>());

        public override void DoUpdateVisitedHistory(WebView view, string url, bool isReload)
        {
            base.DoUpdateVisitedHistory(view, url, isReload);

            if (WebHybrid != null && WebHybrid.TryGetTarget(out var hybrid))
            {
                if (!string.IsNullOrEmpty(hybrid.BaseUrl))
                {
                    // When the hybrid keeps full-screen across URL changes, each new history entry
                    // other than about:blank asks the page, through injected JavaScript, to enter
                    // full-screen again.
                    if (hybrid.KeepFullScreenOnUrlChange && !"about:blank".Equals(url, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string js = "javascript:var docElm = document.documentElement;" +
                            "docElm.webkitRequestFullScreen();";
                        hybrid.SilentLoadUrl(js);
                    }
                }
            }
        }
    }
}
