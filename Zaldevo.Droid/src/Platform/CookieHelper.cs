/*
 * Keeps cookies in step between the Android web view's CookieManager and the cookie container from
 * the REST client factory, which is resolved through MvvmCross. EnsureChannel sets the channel
 * cookie on the host's last two labels. The Sync2Http overloads copy one named cookie into the
 * HTTP container, and Sync2Web writes HTTP cookies back into the web view. Both stores are shared
 * across the process, so every method changes shared state.
 */
using System;
using MvvmCross;
using Zaldevo.Core.Proxy;
using Android.Webkit;
using System.Net;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross.Logging;
using RestSharp;

namespace Zaldevo.Droid.Platform
{
    public class CookieHelper : ICookieHelper
    {
        public void EnsureChannel(string url)
        {
            var cookies = CookieManager.Instance;

            var uri = new Uri(url);
            var hostPart = uri.Host.Split('.');
            var domain = uri.Host;
            if (hostPart.Length >= 2)
            {
                domain = hostPart[hostPart.Length - 2] + "." + hostPart[hostPart.Length - 1];
            }

            cookies.SetCookie(domain, $"{ChannelCookieName}=1;Domain=.{domain}");
        }

        public static readonly string ChannelCookieName = "ChannelType";

        public string GetDomain(string url)
        {
            var urlParts = new Uri(url).GetLeftPart(UriPartial.Authority).Split('.');
            if (urlParts.Length > 2)
                return urlParts[urlParts.Length - 2] + "." + urlParts[urlParts.Length - 1];
            else
                return new Uri(url).Host;
        }

        public void Sync2Http(String url, String cookiename)
        {
            var cookieManager = CookieManager.Instance;
            var httpcookie = Mvx.IoCProvider.Resolve<IRestClientFactory>().GetCookieContainer();
            // GetCookie returns every pair for the URL joined by semicolons, or null when there
            // are none, and an empty string then matches nothing.
            var cookies = (cookieManager.GetCookie(url) ?? string.Empty).Split(";");

            foreach (var cookieraw in cookies)
            {
                // The name is matched case-insensitively anywhere in the raw name=value text.
                if (cookieraw.Contains(cookiename, StringComparison.OrdinalIgnoreCase))
                {
                    var val = cookieraw.Split("=", 2)[1];
                    httpcookie.SetCookies(new Uri(url), cookieraw);
                    // Only the first match is copied, once as a raw header for the URL and once as
                    // a cookie on the host with path /.
                    httpcookie.Add(new Cookie(cookiename, val, "/", new Uri(url).Host));
                    return;
                }
            }
        }

        public void Sync2Http(CookieCollection cookies, String cookiename)
        {
            var httpcookie = Mvx.IoCProvider.Resolve<IRestClientFactory>().GetCookieContainer();
            foreach (System.Net.Cookie cookie in cookies)
            {
                if (cookie.Name.Contains(cookiename, StringComparison.OrdinalIgnoreCase))
                {
                    httpcookie.Add(cookie);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes each cookie into the web view's store under its own domain and path.
        /// </summary>
        public void Sync2Web(CookieCollection cookies)
        {
            var cookieManager = CookieManager.Instance;
            foreach (System.Net.Cookie cookie in cookies)
            {
                var host = cookie.Domain.TrimStart('.');
                var url = (cookie.Secure ? "https://" : "http://") + host + cookie.Path;
                cookieManager.SetCookie(url, $"{cookie.Name}={cookie.Value}; Domain={cookie.Domain}; Path={cookie.Path}");
            }
        }

    }
}
