using System.Net;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Moves cookies between the REST clients' container and the web view's cookie store.
    /// </summary>
    public interface ICookieHelper
    {
        /// <summary>
        /// Marks the url's domain as visited from the app (channel cookie in the web view).
        /// </summary>
        void EnsureChannel(string url);

        string GetDomain(string url);

        /// <summary>
        /// Copies the web view's cookie named cookieName for url into the REST cookie container.
        /// </summary>
        void Sync2Http(string url, string cookieName);

        /// <summary>
        /// Copies the cookie named cookieName out of cookies into the REST cookie container.
        /// </summary>
        void Sync2Http(CookieCollection cookies, string cookieName);

        /// <summary>
        /// Copies cookies into the web view's cookie store.
        /// </summary>
        void Sync2Web(CookieCollection cookies);
    }
}
