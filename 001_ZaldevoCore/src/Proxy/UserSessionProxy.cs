using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// The "User" service's session calls besides Login, under the "BaseUrl" key.
    /// </summary>
    public class UserSessionProxy : BaseProxy
    {
        public UserSessionProxy(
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
