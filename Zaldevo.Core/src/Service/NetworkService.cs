/*
 * Maps the outage check and its exceptions to a single availability status, with the outage page
 * URL where one is given.
 */
using System.Threading.Tasks;
using Zaldevo.Core.Proxy;

namespace Zaldevo.Core.Service
{
    public class NetworkService : INetworkService
    {
        private readonly OutageProxy _outageProxy;

        public NetworkService(OutageProxy outageProxy)
        {
            _outageProxy = outageProxy;
        }

        public async Task<NetworkCheckResult> Check()
        {
            try
            {
                var res = await _outageProxy.Check().ConfigureAwait(false);
                // A reply that reports no outage, or no reply at all, falls through to Available.
                if (res != null && res.IsOutage)
                    return new NetworkCheckResult { Status = NetworkServiceStatus.Outage, Url = res.Url };
            }
            catch (OfflineException)
            {
                return new NetworkCheckResult { Status = NetworkServiceStatus.Offline };
            }
            catch (OutageException oe)
            {
                return new NetworkCheckResult { Status = NetworkServiceStatus.Outage, Url = oe.Url };
            }
            catch (ProxyException)
            {
                // The backend answered, if with an error.
            }
            // Reached after a normal non-outage reply or a ProxyException; exceptions of other
            // types still reach the caller.
            return new NetworkCheckResult { Status = NetworkServiceStatus.Available };
        }
    }
}
