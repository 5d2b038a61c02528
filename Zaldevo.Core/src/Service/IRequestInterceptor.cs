namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Handles URLs the web view should not load itself, such as tel: and mailto:.
    /// </summary>
    public interface IRequestInterceptor
    {
        ShouldInterceptResult ShouldIntercept(string requesturl = null);
    }
}
