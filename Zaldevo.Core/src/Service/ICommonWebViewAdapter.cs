using System.Net;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// The main page's web view as the view models see it.
    /// </summary>
    public interface ICommonWebViewAdapter
    {
        void CallJavaScript(string js);

        void StopFullScreen();

        /// <summary>
        /// Drops the page's cookies and history.
        /// </summary>
        void Clear();

        void Refresh();

        /// <summary>
        /// The cookies the web view holds for its current page.
        /// </summary>
        CookieCollection GetCookie();
    }
}
