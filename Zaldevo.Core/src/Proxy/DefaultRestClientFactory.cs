using System.Net;
using MvvmCross;
using RestSharp;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Builds REST clients that all share one cookie container, so the backend session cookie
    /// follows every proxy.
    /// </summary>
    public class DefaultRestClientFactory : IRestClientFactory
    {
        private static readonly CookieContainer Cookies = new CookieContainer();

        public IRestClient Create(string baseUrl)
        {
            return new RestClient(baseUrl)
            {
                CookieContainer = Cookies,
                Timeout = 15000
            };
        }

        public CookieContainer GetCookieContainer()
        {
            return Cookies;
        }

        /// <summary>
        /// Hands the shared cookies to the web view's cookie store through the platform's ICookieHelper.
        /// </summary>
        public static void CopyToCM()
        {
            if (Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<ICookieHelper>(out var helper))
                helper.Sync2Web(Cookies.GetAllCookies());
        }
    }
}
