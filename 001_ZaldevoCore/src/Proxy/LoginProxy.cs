using MvvmCross.Logging;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Models;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Proxy for the "User" service, addressed through the "BaseUrl" configuration key.
    /// </summary>
    public class LoginProxy : BaseProxy
    {
        public LoginProxy(
            IMvxLog log,
            IPropertyReader propertyReader,
            IAuthenticator authenticator,
            IHeaderProvider headerProviders,
            IRestClientFactory restClientFactory,
            ICallFilter callFilter)
            : base(
                   log,
                   propertyReader,
                   "User",
                   authenticator,
                   headerProviders,
                   restClientFactory,
                   callFilter,
                   "BaseUrl") { }

        /// <summary>
        /// Blocking call; the service's boolean reply is returned as the login result, with
        /// credentials sent as an anonymous object.
        /// </summary>
        public bool Login(string username, string password)
        {
            var response = Call<bool>(new { username, password });
            return response;
        }
    }
}
