using System.Threading.Tasks;
using RestSharp;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Platform hook around every proxy call.
    /// </summary>
    public interface ICallFilter
    {
        Task BeforeRequest(IRestRequest request);

        Task AfterRequest(IRestResponse response, IRestRequest request);

        /// <summary>
        /// True to send the request again (a few times at most).
        /// </summary>
        bool ShouldRetry<T>(IRestResponse<T> response, IRestRequest request);
    }
}
