using System.Net;
using RestSharp;

namespace Zaldevo.Core.Proxy
{
    public interface IRestClientFactory
    {
        /// <summary>
        /// A client for baseUrl that uses the shared cookie container.
        /// </summary>
        IRestClient Create(string baseUrl);

        CookieContainer GetCookieContainer();
    }
}
