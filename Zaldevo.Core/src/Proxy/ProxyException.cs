using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using RestSharp;
using Zaldevo.Core.Service;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// The backend answered a call with an error; Message is the backend's text when it sent one.
    /// </summary>
    public class ProxyException : Exception
    {
        /// <summary>
        /// A 503 carrying this header means outage; its value is the outage page.
        /// </summary>
        public const string OutageHeader = "X-Outage-Url";

        public ProxyException(Uri uri, HttpStatusCode statusCode, string message) : base(message)
        {
            Uri = uri;
            StatusCode = statusCode;
        }

        public Uri Uri { get; }

        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// OfflineException when no answer came, OutageException for an outage reply, otherwise a
        /// ProxyException with the backend's message.
        /// </summary>
        public static Exception CreateException(Uri uri, IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode == 0)
                return new OfflineException($"{uri}: {response.ErrorMessage}", response.ErrorException);

            var outage = response.Headers?.FirstOrDefault(h => OutageHeader.Equals(h.Name, StringComparison.OrdinalIgnoreCase));
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable && outage != null)
                return new OutageException(outage.Value?.ToString());

            return new ProxyException(uri, response.StatusCode, ReadMessage(response) ?? $"{uri}: {(int)response.StatusCode} {response.StatusDescription}");
        }

        private static string ReadMessage(IRestResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.Content) && response.Content.TrimStart().StartsWith("{"))
                    return (string)JObject.Parse(response.Content)["message"];
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
