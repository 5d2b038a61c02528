/*
 * Acts as a REST call filter that copies a response's cookies into the Android web view's
 * CookieManager after each request. BeforeRequest does nothing, and ShouldRetry always declines a
 * retry. Reset clears the web view's whole cookie store.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.Threading.Tasks;
using Android.Webkit;
using Polly;
using RestSharp;
using Zaldevo.Core.Proxy;
namespace Zaldevo.Droid.Platform
{
    public class CopyCookieCallFilter : ICallFilter
    {
        /// <summary>
        /// Takes the process-wide CookieManager when the filter is built, and all writes and Reset
        /// go through it.
        /// </summary>
        protected CookieManager _cookieManager = CookieManager.Instance;

        public async Task AfterRequest(IRestResponse restResponse, IRestRequest restRequest)
        {
            // When ResponseUri is null, CopyCookies returns without writing anything.
            CopyCookies(restResponse, restResponse.ResponseUri);
        }

        public async Task BeforeRequest(IRestRequest restRequest)
        {
        }

        public bool ShouldRetry<T>(IRestResponse<T> response, IRestRequest request)
        {
            return false;
        }

        void CopyCookies(IRestResponse result, Uri uri)
        {
            if (uri != null)
            {
                foreach (var cookie in result.Cookies)
                {
                    _cookieManager.SetCookie(uri.Scheme + "://" + uri.Host, cookie.Name + "=" + cookie.Value);
                }

                foreach (var item in result.Headers)
                {
                    // Header names are matched case-insensitively. The value is split on & and
                    // each piece is written as a separate cookie string.
                    if (item.Name.ToLower() == "set-cookie")
                    {
                        foreach (var val in item.Value.ToString().Split("&"))
                        {
                            _cookieManager.SetCookie(uri.Scheme + "://" + uri.Host, val);
                        }
                    }
                }

                // Trims the host to its last two labels, as CookieHelper.EnsureChannel does, then
                // sets the channel cookie for that domain and its subdomains.
                var hostPart = uri.Host.Split('.');
                var domain = uri.Host;
                if (hostPart.Length >= 2)
                {
                    domain = hostPart[hostPart.Length - 2] + "." + hostPart[hostPart.Length - 1];
                }

                _cookieManager.SetCookie(domain, CookieHelper.ChannelCookieName + $"=1;Domain=.{domain}");
            }
        }

        private IEnumerable<Cookie> GetAllCookies(CookieContainer cookieContainer)
        {
            var policy = Policy
                .Handle<InvalidOperationException>()
                .WaitAndRetry(new[]
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1),
                });

            Hashtable domains = (Hashtable)(cookieContainer).GetType().GetField("m_domainTable",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(cookieContainer);

            IList<Cookie> cookies = new List<Cookie>();
            return policy.Execute(()=>
            {
                
            foreach (DictionaryEntry item in domains)
            {
                foreach (DictionaryEntry pathList
                    in
                        (SortedList)
                            (item.Value.GetType().GetField("m_list",
                                System.Reflection.BindingFlags.NonPublic |
                                System.Reflection.BindingFlags.Instance).GetValue(item.Value)))
                {
                    foreach (Cookie c in (CookieCollection)pathList.Value)
                    {
                        cookies.Add(c);
                    }
                }
            }

            return cookies;
            });
        }

        public void Reset()
        {
            // Removes every cookie in the web view store, not only those this filter copied.
            _cookieManager.RemoveAllCookie();
        }
    }
}
