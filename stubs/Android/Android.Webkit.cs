// Stand-in for Mono.Android's Android.Webkit: a WebView that loads pages with a real HTTP GET
// and calls its WebViewClient as Android does, cookies kept per host by CookieManager, JavaScript
// interfaces the host calls by name, and the JavaScript the app sends kept in a list (none is run).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Interop;

namespace Android.Webkit;

[AttributeUsage(AttributeTargets.Method)]
public sealed class JavascriptInterfaceAttribute : Attribute
{
}

public interface IValueCallback
{
    void OnReceiveValue(Java.Lang.Object value);
}

public enum CacheModes
{
    Normal = 0,
}

public enum ClientError
{
    Unknown = -1,
    HostLookup = -2,
    Connect = -6,
    Timeout = -8,
    UnsupportedScheme = -10,
    FileNotFound = -14,
}

/// <summary>
/// None of these settings changes a load in this stub, and pages never run JavaScript whatever
/// JavaScriptEnabled says, unlike Android.
/// </summary>
public class WebSettings : Java.Lang.Object
{
    public bool JavaScriptEnabled { get; set; }
    public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
    public bool AllowContentAccess { get; set; }
    public bool AllowFileAccess { get; set; }
    public CacheModes CacheMode { get; set; }
    public bool DomStorageEnabled { get; set; }
    public bool LoadWithOverviewMode { get; set; }
    public bool UseWideViewPort { get; set; }
    public bool DisplayZoomControls { get; set; }
    public bool BuiltInZoomControls { get; set; }

    public void SetAppCacheEnabled(bool flag)
    {
    }

    public void SetSupportZoom(bool support)
    {
    }
}

public interface IWebResourceRequest
{
    Android.Net.Uri Url { get; }
    bool IsForMainFrame { get; }
    string Method { get; }
}

internal class WebResourceRequest(string url) : Java.Lang.Object, IWebResourceRequest
{
    public Android.Net.Uri Url { get; } = Android.Net.Uri.Parse(url);
    /// <summary>
    /// Every request is reported as a main-frame GET in this stub; Android reports the real frame
    /// and method.
    /// </summary>
    public bool IsForMainFrame => true;
    public string Method => "GET";
}

public class WebResourceError(ClientError errorCode) : Java.Lang.Object
{
    public ClientError ErrorCode { get; } = errorCode;
}

public class WebResourceResponse(int statusCode) : Java.Lang.Object
{
    public int StatusCode { get; } = statusCode;
}

public class SslErrorHandler : Java.Lang.Object
{
    /// <summary>
    /// Does nothing in this stub; Android cancels the load that hit the SSL error.
    /// </summary>
    public void Cancel()
    {
    }
}

public class GeolocationPermissions : Java.Lang.Object
{
    public interface ICallback
    {
        void Invoke(string origin, bool allow, bool retain);
    }
}

public class WebViewClient : Java.Lang.Object
{
    public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
    {
    }

    public virtual void OnPageFinished(WebView view, string url)
    {
    }

    public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
    {
    }

    public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
    {
    }

    public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
    public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
    public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

    public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
    {
    }

    public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload)
    {
    }
}

public class WebChromeClient : Java.Lang.Object
{
    public virtual void OnShowCustomView(View view, ICustomViewCallback callback)
    {
    }

    public virtual void OnHideCustomView()
    {
    }

    public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

    public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
    {
    }

    public interface ICustomViewCallback
    {
        void OnCustomViewHidden();
    }

    public class FileChooserParams : Java.Lang.Object
    {
        public Intent CreateIntent() => new Intent(Intent.ActionGetContent);

        // The picked file's uri from a picker's result, or null.
        public static Android.Net.Uri[] ParseResult(int resultCode, Intent data) => resultCode == (int)Android.App.Result.Ok && data?.Data != null ? new[] { data.Data } : null;
    }
}

// The web view's cookie store: "name=value" cookies per host, or per domain with Domain=.
public class CookieManager : Java.Lang.Object
{
    private readonly List<(string name, string value, string domain, bool hostOnly)> _cookies = new();

    public static CookieManager Instance { get; private set; } = new();

    internal static void Reset() => Instance = new();

    private static string HostOf(string url) => System.Uri.TryCreate(url, UriKind.Absolute, out var u) && u.Host.Length > 0 ? u.Host
        : System.Uri.TryCreate("http://" + url, UriKind.Absolute, out u) ? u.Host : null;

    // A Set-Cookie value: "name=value; Domain=...; Expires=...; Max-Age=...".
    public void SetCookie(string url, string value)
    {
        var host = HostOf(url);
        // The Path, Secure and HttpOnly attributes are not kept in this stub, so a cookie goes to
        // every path and scheme of its host; Android honours them.
        var parts = (value ?? "").Split(';').Select(p => p.Trim().Split('=', 2)).ToList();
        var attrs = parts.Skip(1).GroupBy(p => p[0].ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First().Last());
        var domain = attrs.GetValueOrDefault("domain")?.TrimStart('.').ToLowerInvariant() ?? host;
        if (host == null || (host != domain && !host.EndsWith("." + domain)))
            return;
        var name = parts[0].Length == 2 ? parts[0][0] : "";
        var expired = attrs.GetValueOrDefault("max-age")?.StartsWith("0") == true || attrs.GetValueOrDefault("max-age")?.StartsWith("-") == true
            || (DateTime.TryParse(attrs.GetValueOrDefault("expires"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var at) && at < DateTime.UtcNow);
        lock (_cookies)
        {
            _cookies.RemoveAll(c => c.name == name && c.domain == domain);
            if (!expired)
                _cookies.Add((name, parts[0].Last(), domain, !attrs.ContainsKey("domain")));
        }
    }

    // The "name=value; name2=value2" cookies sent to that url, or null.
    public string GetCookie(string url)
    {
        var host = HostOf(url);
        lock (_cookies)
        {
            var sent = _cookies.Where(c => host == c.domain || (!c.hostOnly && host?.EndsWith("." + c.domain) == true)).Select(c => c.name.Length == 0 ? c.value : c.name + "=" + c.value).ToList();
            return sent.Count == 0 ? null : string.Join("; ", sent);
        }
    }

    public void RemoveAllCookie()
    {
        lock (_cookies)
            _cookies.Clear();
    }
}

public class MimeTypeMap : Java.Lang.Object
{
    /// <summary>
    /// This stub knows only these few extensions and gives null for any other; Android's table
    /// covers many more types.
    /// </summary>
    private static readonly Dictionary<string, string> _types = new(StringComparer.OrdinalIgnoreCase)
    {
        ["html"] = "text/html", ["htm"] = "text/html", ["css"] = "text/css", ["js"] = "application/javascript", ["json"] = "application/json",
        ["pdf"] = "application/pdf", ["png"] = "image/png", ["jpg"] = "image/jpeg", ["apk"] = "application/vnd.android.package-archive",
    };

    public static MimeTypeMap Singleton { get; } = new();

    // The extension of the url's last path segment; "" when there is none or the name holds odd characters.
    public static string GetFileExtensionFromUrl(string url) => Regex.Match(url ?? "", @"/[\w\.\-\(\)%]*\.([\w\-\(\)%]+)(?:[?#].*)?$").Groups[1].Value;

    public string GetMimeTypeFromExtension(string extension) => _types.GetValueOrDefault(extension ?? "");
}

public static class URLUtil
{
    public static bool IsNetworkUrl(string url) => Regex.IsMatch(url ?? "", "^https?://.", RegexOptions.IgnoreCase);
}

// A web view. A load runs on a worker (ShouldInterceptRequest, then a real GET with the cookies of
// CookieManager; a redirect asks ShouldOverrideUrlLoading); the client then hears OnPageStarted,
// OnReceivedError / OnReceivedHttpError (status 400 or more), DoUpdateVisitedHistory and
// OnPageFinished on the main looper.
public class WebView(Context context, IAttributeSet attrs = null) : ViewGroup(context, attrs)
{
    private readonly Dictionary<string, Java.Lang.Object> _interfaces = new();
    private readonly List<string> _javaScript = new();
    private readonly List<string> _history = new();
    private int _generation;

    /// <summary>
    /// In this stub defStyleAttr and privateBrowsing are ignored.
    /// </summary>
    public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
    {
    }

    public WebView(Context context, IAttributeSet attrs, int defStyleAttr, bool privateBrowsing) : this(context, attrs)
    {
    }

    public WebSettings Settings { get; } = new();
    public WebChromeClient WebChromeClient { get; private set; }
    public string Url { get; private set; }
    // Host API: the body and HTTP status (0 on a load error) of the page shown.
    public string PageContent { get; private set; }
    public int PageStatus { get; private set; }
    // Host API: what the app answered to the last file chooser (null when cancelled).
    public Android.Net.Uri[] FileChooserResult { get; private set; }
    private WebViewClient Client { get; set; }

    // Host API: every script the app sent (EvaluateJavascript, javascript: urls), in order.
    public List<string> SentJavaScript
    {
        get
        {
            lock (_javaScript)
                return _javaScript.ToList();
        }
    }

    public void SetWebViewClient(WebViewClient client) => Client = client;
    public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
    public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => _interfaces[interfaceName] = obj;
    public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);
    public bool CanGoBack() => _history.Count > 1;
    public void StopLoading() => _generation++;
    public void Destroy() => _generation++;
    public void ClearHistory() => _history.RemoveRange(0, Math.Max(0, _history.Count - 1));
    /// <summary>
    /// In this stub both methods return null and neither saves nor restores anything; Android saves
    /// and restores the back/forward list in the bundle.
    /// </summary>
    public object SaveState(Bundle outState) => null;
    public object RestoreState(Bundle inState) => null;

    /// <summary>
    /// Ignored in this stub; Android pauses and resumes the page's timers and media.
    /// </summary>
    public void OnPause()
    {
    }

    public void OnResume()
    {
    }

    /// <summary>
    /// Ignored in this stub; Android sets the initial zoom.
    /// </summary>
    public void SetInitialScale(int scaleInPercent)
    {
    }

    public static void SetWebContentsDebuggingEnabled(bool enabled)
    {
    }

    /// <summary>
    /// Ignored in this stub; Android clears the resource cache.
    /// </summary>
    public void ClearCache(bool includeDiskFiles)
    {
    }

    public virtual void LoadUrl(string url)
    {
        if (url?.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) == true)
            EvaluateJavascript(url.Substring(11), null);
        else if (url != null)
            Navigate(url);
    }

    /// <summary>
    /// In this stub the script is only recorded and resultCallback is never called; Android runs
    /// the script in the page and hands its result to the callback.
    /// </summary>
    public void EvaluateJavascript(string script, IValueCallback resultCallback)
    {
        lock (_javaScript)
            _javaScript.Add(script);
    }

    public void GoBack()
    {
        if (CanGoBack())
        {
            _history.RemoveAt(_history.Count - 1);
            Navigate(_history[^1], false);
        }
    }

    // Host API: the page navigates (a link tapped); the client may take it over, else it loads here.
    public void ClickLink(string url) => AndroidDevice.RunOnMain(() =>
    {
        if (Client?.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)) != true)
            Navigate(url);
    });

    // Host API: calls a [JavascriptInterface]/[Export] method of window.name with string arguments, on a worker as the JavaBridge does.
    public string CallJavascriptInterface(string name, string method, params string[] args)
    {
        var target = _interfaces.GetValueOrDefault(name) ?? throw new InvalidOperationException("No JavaScript interface " + name);
        var found = target.GetType().GetMethods().FirstOrDefault(m => m.IsDefined(typeof(JavascriptInterfaceAttribute))
            && (m.GetCustomAttribute<ExportAttribute>()?.Name ?? m.Name) == method && m.GetParameters().Length == args.Length)
            ?? throw new MissingMethodException(name, method);
        var values = found.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        object result = null;
        AndroidDevice.RunWork(() =>
        {
            try
            {
                result = found.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
            }
        });
        return result?.ToString();
    }

    // Host API: true while the page's video is full screen.
    public bool VideoFullScreen { get; private set; }

    // Host API: the page's video goes full screen (the engine hands its view to the chrome client) or leaves it.
    public void SetVideoFullScreen(bool on) => AndroidDevice.RunOnMain(() =>
    {
        if (on)
        {
            VideoFullScreen = true;
            WebChromeClient?.OnShowCustomView(new Android.Widget.TextView(Context) { Text = "video" }, new VideoCallback(this));
        }
        else if (VideoFullScreen)
            WebChromeClient?.OnHideCustomView();
    });

    private sealed class VideoCallback(WebView view) : Java.Lang.Object, WebChromeClient.ICustomViewCallback
    {
        public void OnCustomViewHidden() => view.VideoFullScreen = false;
    }

    // Host API: the page asks for a file (input type=file); true when the chrome client shows a chooser.
    public bool ShowFileChooser() => AndroidDevice.RunOnMain(() => WebChromeClient?.OnShowFileChooser(this, new FileCallback(this), new WebChromeClient.FileChooserParams()) == true);

    private sealed class FileCallback(WebView view) : Java.Lang.Object, IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object value) => view.FileChooserResult = (value?.Value as Java.Lang.Object[])?.OfType<Android.Net.Uri>().ToArray();
    }

    private void Navigate(string url, bool newEntry = true)
    {
        var generation = ++_generation;
        AndroidDevice.StartWork(() => Fetch(url, generation, newEntry));
    }

    private void Fetch(string url, int generation, bool newEntry)
    {
        var request = new WebResourceRequest(url);
        var intercepted = Client?.ShouldInterceptRequest(this, request);
        var status = intercepted?.StatusCode ?? 200;
        var body = "";
        var error = intercepted != null ? (ClientError?)null : url.StartsWith("file:///android_asset/") ? ClientError.FileNotFound
            : URLUtil.IsNetworkUrl(url) ? null : url == "about:blank" ? null : ClientError.UnsupportedScheme;
        if (error == ClientError.FileNotFound && AppResources.AssetPath(url.Substring(22)) is string path)
            (error, body) = (null, File.ReadAllText(path));
        // The stand-in device's network reaches this machine only: other hosts are not found.
        if (intercepted == null && URLUtil.IsNetworkUrl(url) && !new System.Uri(url).IsLoopback)
            error = ClientError.HostLookup;
        else if (intercepted == null && URLUtil.IsNetworkUrl(url))
        {
            try
            {
                using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
                using var message = new HttpRequestMessage(HttpMethod.Get, url);
                if (CookieManager.Instance.GetCookie(url) is string cookie)
                    message.Headers.TryAddWithoutValidation("Cookie", cookie);
                using var response = client.Send(message);
                foreach (var set in response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies : new string[0])
                    CookieManager.Instance.SetCookie(url, set);
                status = (int)response.StatusCode;
                if (response.Headers.Location != null && status >= 300 && status < 400)
                {
                    var next = new System.Uri(new System.Uri(url), response.Headers.Location).ToString();
                    AndroidDevice.Post(() =>
                    {
                        if (generation == _generation && Client?.ShouldOverrideUrlLoading(this, new WebResourceRequest(next)) != true)
                            AndroidDevice.StartWork(() => Fetch(next, generation, newEntry));
                    });
                    return;
                }
                body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                var socket = (e.InnerException as SocketException)?.SocketErrorCode;
                error = e is TaskCanceledException ? ClientError.Timeout : socket == SocketError.HostNotFound ? ClientError.HostLookup : socket != null ? ClientError.Connect : ClientError.Unknown;
            }
        }
        AndroidDevice.Post(() =>
        {
            if (generation != _generation)
                return;
            Url = url;
            Client?.OnPageStarted(this, url, null);
            if (error != null)
                Client?.OnReceivedError(this, request, new WebResourceError(error.Value));
            else if (status >= 400)
                Client?.OnReceivedHttpError(this, request, new WebResourceResponse(status));
            (PageStatus, PageContent) = (error == null ? status : 0, body);
            if (newEntry)
                _history.Add(url);
            Client?.DoUpdateVisitedHistory(this, url, false);
            Client?.OnPageFinished(this, url);
        });
    }

    internal override string Describe() => base.Describe() + " " + Url + (PageStatus >= 400 ? " [HTTP " + PageStatus + "]" : "")
        + " \"" + Regex.Match(PageContent ?? "", "<title>(.*?)</title>").Groups[1].Value + "\"";
}
