namespace Zaldevo.Core.Service
{
    /// <summary>
    /// The settings page's web view as LocalSettingsViewModel sees it.
    /// </summary>
    public interface ISettingsWebViewAdapter
    {
        void CallJavaScript(string js);
    }
}
