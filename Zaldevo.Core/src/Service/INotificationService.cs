using System.Threading.Tasks;

namespace Zaldevo.Core.Service
{
    public interface INotificationService
    {
        /// <summary>
        /// Withdraws the current player's subscriptions from the backend; the profile keeps them.
        /// </summary>
        Task UnsubscribeAll();
    }
}
