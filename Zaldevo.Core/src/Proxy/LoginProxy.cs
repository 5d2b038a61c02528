using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Dto;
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
            return Call<bool>(new { username, password });
        }

        /// <summary>
        /// The player of the session named by token, or of the session cookie when token is null;
        /// the backend sets the session cookie to that session.
        /// </summary>
        public Task<PlayerInfo> ReSignIn(string token, CancellationToken cancellationToken = default)
        {
            return CallAsync<PlayerInfo>(new { token }, cancellationToken);
        }

        public Task<bool> SignOut(CancellationToken cancellationToken = default)
        {
            return CallAsync<bool>(null, cancellationToken);
        }
    }
}
