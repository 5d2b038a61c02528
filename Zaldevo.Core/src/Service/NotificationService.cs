/*
 * Drops every push subscription of the current player at the backend; with no secure id in the
 * session it does nothing.
 */
using System.Threading.Tasks;
using Zaldevo.Core.Proxy;

namespace Zaldevo.Core.Service
{
    public class NotificationService : INotificationService
    {
        private readonly NotificationProxy _notificationProxy;

        public NotificationService(NotificationProxy notificationProxy)
        {
            _notificationProxy = notificationProxy;
        }

        public async Task UnsubscribeAll()
        {
            if (AppSession.HasSecureId)
                await _notificationProxy.UnsubscribeAll(AppSession.SecureId).ConfigureAwait(false);
        }
    }
}
