/*
 * Sends JSON calls to the backend for derived proxies and turns each reply into a typed result or
 * an exception. The address is a configured base URL plus the service and method names, and
 * headers come from the header provider. The call filter acts before and after every attempt and
 * decides which replies are retried. Call wraps CallAsync for callers that cannot await.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Newtonsoft.Json;
using Polly;
using RestSharp;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Base of the REST proxies. A call goes to GetProperty(urlKey), then the service name and the
    /// method name when given (LoginProxy.Login posts to {BaseUrl}User/Login). Bodies and results
    /// are JSON.
    /// </summary>
    public abstract class BaseProxy
    {
        /// <summary>
        /// Counts retries after the first attempt, so a call runs at most three times.
        /// </summary>
        private const int RetryCount = 2;

        private readonly IMvxLog _log;
        private readonly IPropertyReader _propertyReader;
        private readonly string _serviceName;
        private readonly IAuthenticator _authenticator;
        private readonly IHeaderProvider _headerProvider;
        private readonly IRestClientFactory _restClientFactory;
        private readonly ICallFilter _callFilter;
        private readonly string _urlKey;

        protected BaseProxy(IMvxLog log, IPropertyReader propertyReader, string serviceName, IAuthenticator authenticator,
            IHeaderProvider headerProvider, IRestClientFactory restClientFactory, ICallFilter callFilter, string urlKey)
        {
            _log = log;
            _propertyReader = propertyReader;
            _serviceName = serviceName;
            _authenticator = authenticator;
            _headerProvider = headerProvider;
            _restClientFactory = restClientFactory;
            _callFilter = callFilter;
            _urlKey = urlKey;
        }

        /// <summary>
        /// Blocking form of CallAsync, always a POST.
        /// </summary>
        protected T Call<T>(object body, [CallerMemberName] string method = null)
        {
            // Runs CallAsync on the thread pool and blocks until it ends; method is passed on so
            // the address still ends with the derived proxy's member name, as in User/Login.
            return Task.Run(() => CallAsync<T>(body, CancellationToken.None, true, method)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// post = false sends a GET without a body. Throws OfflineException, OutageException or
        /// ProxyException when the call fails.
        /// </summary>
        protected async Task<T> CallAsync<T>(object body, CancellationToken cancellationToken = default, bool post = true,
            [CallerMemberName] string method = null)
        {
            var client = _restClientFactory.Create(BuildAddress(method));
            client.Authenticator = _authenticator;

            var request = new RestRequest(post ? Method.POST : Method.GET);
            var headers = _headerProvider?.GetHeaders();
            if (headers != null)
            {
                foreach (var header in headers)
                    request.AddHeader(header.Key, header.Value);
            }
            // A GET never carries a body, and a POST with a null body is sent without one.
            if (post && body != null)
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);

            // Without a call filter nothing is retried; the waits are 300 ms after the first
            // attempt and 600 ms after the second.
            var policy = Policy
                .HandleResult<IRestResponse<T>>(r => _callFilter != null && _callFilter.ShouldRetry(r, request))
                .WaitAndRetryAsync(RetryCount, attempt => TimeSpan.FromMilliseconds(300 * attempt));

            var response = await policy.ExecuteAsync(async ct =>
            {
                // Runs on every attempt, so whatever the filter changes on the request is applied
                // again on each retry.
                if (_callFilter != null)
                    await _callFilter.BeforeRequest(request).ConfigureAwait(false);
                var raw = await client.ExecuteAsync(request, ct).ConfigureAwait(false);
                if (_callFilter != null)
                    await _callFilter.AfterRequest(raw, request).ConfigureAwait(false);
                var typed = (RestResponse<T>)(RestResponse)raw;
                // Only a successful reply with non-blank content is deserialized; otherwise Data
                // stays the default of T, so an empty successful reply returns null, zero or
                // false.
                if (raw.IsSuccessful() && !string.IsNullOrWhiteSpace(raw.Content))
                    typed.Data = JsonConvert.DeserializeObject<T>(raw.Content);
                return (IRestResponse<T>)typed;
            }, cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();
            if (!response.IsSuccessful())
                _log?.Warn($"{request.Method} {client.BuildUri(request)}: {response.ResponseStatus} {(int)response.StatusCode}");
            client.EnsureResponseWasSuccessful(request, response);
            return response.Data;
        }

        private string BuildAddress(string method)
        {
            // A missing base URL fails at once, before any request is built or sent.
            var address = _propertyReader.GetProperty(_urlKey)
                ?? throw new InvalidOperationException($"No address is configured under {_urlKey}.");
            // Empty parts are skipped, and each join trims trailing slashes before adding one:
            // base api/ with service User and method Login gives api/User, then api/User/Login.
            foreach (var part in new[] { _serviceName, method })
            {
                if (!string.IsNullOrEmpty(part))
                    address = address.TrimEnd('/') + "/" + part;
            }
            return address;
        }
    }
}
