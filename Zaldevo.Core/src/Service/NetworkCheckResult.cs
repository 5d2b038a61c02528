/*
 * Holds a NetworkServiceStatus together with a URL, both freely settable.
 */
namespace Zaldevo.Core.Service
{
    public class NetworkCheckResult
    {
        public NetworkServiceStatus Status { get; set; }

        public string Url { get; set; }
    }      
}
