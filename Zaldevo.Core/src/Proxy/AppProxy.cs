using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Proxy for the "App" service (app start and the player's feed), under the "BaseUrl" key.
    /// </summary>
    public class AppProxy : BaseProxy
    {
        public AppProxy(
            IMvxLog log,
            IPropertyReader propertyReader,
            IAuthenticator authenticator,
            IHeaderProvider headerProviders,
            IRestClientFactory restClientFactory,
            ICallFilter callFilter)
            : base(
                   log,
                   propertyReader,
                   "App",
                   authenticator,
                   headerProviders,
                   restClientFactory,
                   callFilter,
                   "BaseUrl") { }

        /// <summary>
        /// Session data, menus, URLs and the session's player (none when not signed in).
        /// </summary>
        public Task<AppStartResult> Start(string appId, string build, CancellationToken cancellationToken = default)
        {
            return CallAsync<AppStartResult>(new { appId, build }, cancellationToken);
        }

        public Task<HubFeed> Feed(CancellationToken cancellationToken = default)
        {
            return CallAsync<HubFeed>(null, cancellationToken);
        }
    }
}
