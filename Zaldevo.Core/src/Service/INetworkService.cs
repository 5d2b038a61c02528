using System.Threading.Tasks;

namespace Zaldevo.Core.Service
{
    public interface INetworkService
    {
        /// <summary>
        /// Offline when the backend cannot be reached, Outage with the outage page's URL, else Available.
        /// </summary>
        Task<NetworkCheckResult> Check();
    }
}
