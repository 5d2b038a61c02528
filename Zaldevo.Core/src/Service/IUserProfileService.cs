using System.Collections.Generic;
using System.Threading.Tasks;
using Zaldevo.Core.Dto;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// The stored profile of each player and the player's notification subscriptions.
    /// </summary>
    public interface IUserProfileService
    {
        /// <summary>
        /// The stored profile, or a new one for secureId; never null.
        /// </summary>
        UserProfile Load(string secureId);

        void Save(UserProfile profile, string secureId);

        IEnumerable<NotificationSubscription> GetAll(string secureId);

        Task Subscribe(string tag, string secureId, string key1, string key2, string data, int ttl);

        Task Unsubscribe(string tag, string secureId);

        /// <summary>
        /// Announces the stored subscriptions to the backend again.
        /// </summary>
        Task EnsureSubscribed(string secureId);
    }
}
