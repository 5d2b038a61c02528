/*
 * Decides whether a RestSharp response counts as successful, and throws a ProxyException carrying
 * the request's full URI when it does not.
 */
using RestSharp;
using System.Net;

namespace Zaldevo.Core.Proxy
{
    public static class RestSharpExtensions
    {
        public static bool IsSuccessStatusCode(this HttpStatusCode responseCode)
        {
            var n = (int)responseCode;
            // Counts 2xx and 3xx as success, so 204 and 302 pass while 400 and 500 fail.
            return n >= 200 && n < 400;
        }

        public static bool IsSuccessful(this IRestResponse response)
        {
            // A good status alone is not enough, since any transport outcome other than Completed
            // fails.
            return response.StatusCode.IsSuccessStatusCode() && response.ResponseStatus == ResponseStatus.Completed;
        }

        public static void EnsureResponseWasSuccessful(this IRestClient client, IRestRequest request, IRestResponse response)
        {
            if (response.IsSuccessful())
            { 
            }
            else
            {
                // The full URI is built from the client and the request, so the exception names
                // the exact address called.
                var uri = client.BuildUri(request);
                throw ProxyException.CreateException(uri, response);
            }
        }
    }
}
