namespace Zaldevo.Core.Configuration
{
    /// <summary>
    /// Reads the app's configuration (BaseUrl, OutageUrl, EBet, ...) and its identity.
    /// </summary>
    public interface IPropertyReader
    {
        /// <summary>
        /// The configured value for key, or null.
        /// </summary>
        string GetProperty(string key);

        string GetAppId();

        string GetAppVersion();

        /// <summary>
        /// The build number, compared with the latest build that app start reports.
        /// </summary>
        string GetBundleVersion();
    }
}
