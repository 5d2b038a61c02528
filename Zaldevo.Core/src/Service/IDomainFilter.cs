namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Decides which URLs leave the app for the browser, and rewrites those that need a viewer.
    /// </summary>
    public interface IDomainFilter
    {
        /// <summary>
        /// True when the URL is outside the app's domains.
        /// </summary>
        bool CheckDomain(string url = null);

        void OpenInBrowser(string url);

        /// <summary>
        /// True when the URL was rewritten into newUrl.
        /// </summary>
        bool ModifyUrl(string url, out string newUrl);
    }
}
