/*
 * Turns a caller's token, id and language into a ResponsibleGamingQuery and sends it through the
 * shared BaseProxy call path, returning the ResponsibleGamingResult.
 */
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Proxy
{
    public class ResponsibleGamingProxy : BaseProxy
    {
        /// <summary>
        /// Passes the same dependencies as the other proxies, plus "ResponsibleGaming" and "EBet"
        /// as the two string arguments to BaseProxy.
        /// </summary>
        public ResponsibleGamingProxy(
            IMvxLog        log,
            IPropertyReader propertyReader,
            IAuthenticator authenticator,
            IHeaderProvider headerProviders,
            IRestClientFactory restClientFactory,
            ICallFilter callFilter)
            : base(
                   log,
                   propertyReader,
                   "ResponsibleGaming",
                   authenticator,
                   headerProviders,
                   restClientFactory,
                   callFilter,
                   "EBet") { }


        public async Task<ResponsibleGamingResult> ResponsibleGamingEvent(string token, string secureid, string lng, CancellationToken cancellationToken = default)
        {
            // Channel is fixed at 2 for every request. The argument order token, secureid, lng
            // does not match the property order: secureid becomes CustomerId and token becomes
            // SecureToken.
            var req = new ResponsibleGamingQuery
            {
                Channel = 2,
                Language = lng,
                CustomerId = secureid,
                SecureToken = token
            };
            return await CallAsync<ResponsibleGamingResult>(req, cancellationToken);
        }

    }

}
