/*
 * Sends a player's push subscriptions to the Notification service: subscribe to one topic, drop
 * one, or drop all for a secure id. Each call is a POST whose address ends in the calling method's
 * own name, for example Notification/Subscribe, and whose reply is read as a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using RestSharp.Authenticators;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Proxy
{
    /// <summary>
    /// Proxy for the "Notification" service: a player's push subscriptions, under the "BaseUrl" key.
    /// </summary>
    public class NotificationProxy : BaseProxy
    {
        public NotificationProxy(
            IMvxLog log,
            IPropertyReader propertyReader,
            IAuthenticator authenticator,
            IHeaderProvider headerProviders,
            IRestClientFactory restClientFactory,
            ICallFilter callFilter)
            : base(
                   log,
                   propertyReader,
                   "Notification",
                   authenticator,
                   headerProviders,
                   restClientFactory,
                   callFilter,
                   "BaseUrl") { }

        public Task<bool> Subscribe(string secureId, NotificationSubscription subscription, CancellationToken cancellationToken = default)
        {
            // The anonymous members become the JSON field names exactly as written: secureId,
            // topic, key1, key2, data and ttl.
            return CallAsync<bool>(new
            {
                secureId,
                topic = subscription.Topic,
                key1 = subscription.Key1,
                key2 = subscription.Key2,
                data = subscription.Data,
                ttl = subscription.TTL
            }, cancellationToken);
        }

        public Task<bool> Unsubscribe(string secureId, string topic, CancellationToken cancellationToken = default)
        {
            // In all three calls, an empty successful reply yields false and a failed one throws.
            return CallAsync<bool>(new { secureId, topic }, cancellationToken);
        }

        public Task<bool> UnsubscribeAll(string secureId, CancellationToken cancellationToken = default)
        {
            return CallAsync<bool>(new { secureId }, cancellationToken);
        }
    }
}
