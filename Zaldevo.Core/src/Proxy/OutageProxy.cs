/*
 * Gets an OutageResult through the shared BaseProxy call path, sending no request body and taking
 * its address from the "OutageUrl" argument given to the base.
 */
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Proxy
{
    public class OutageProxy : BaseProxy
    {
        /// <summary>
        /// Differs from the other proxies only in passing null where they pass a name such as
        /// "User", and "OutageUrl" in the last position.
        /// </summary>
        public OutageProxy(IMvxLog log, IPropertyReader propertyReader, IAuthenticator authenticator, IHeaderProvider headerProviders, IRestClientFactory restClientFactory, ICallFilter callFilter)
            : base(
                   log,
                   propertyReader,
                   null,
                   authenticator,
                   headerProviders,
                   restClientFactory,
                   callFilter,
                   "OutageUrl") { }

        public async Task<OutageResult> Check(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The extra false and empty-string arguments, which the other proxies here omit, go to
            // CallAsync unchanged.
            return await CallAsync<OutageResult>(null, cancellationToken, false, "");
        }
    }
}
