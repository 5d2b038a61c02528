/*
 * Stores each player's profile, chiefly its push subscriptions, as JSON in the settings and keeps
 * those subscriptions in step with the Notification service. Subscribe and Unsubscribe call the
 * backend first and change the stored list only once that call has succeeded. EnsureSubscribed
 * replays the stored list to the backend. One static lock guards every read-modify-write of the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Settings;
using Newtonsoft.Json;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Proxy;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Keeps each player's profile as JSON in the settings, under "__profile__" + secure id.
    /// </summary>
    public class UserProfileService : IUserProfileService
    {
        private const string KeyPrefix = "__profile__";
        /// <summary>
        /// Static, so every instance shares it. Subscribe and Unsubscribe take it again around Load
        /// and Save, which works because C# locks are reentrant on the same thread.
        /// </summary>
        private static readonly object Sync = new object();

        private readonly ISettings _settings;
        private readonly NotificationProxy _notificationProxy;

        public UserProfileService(ISettings settings, NotificationProxy notificationProxy)
        {
            _settings = settings;
            _notificationProxy = notificationProxy;
        }

        public UserProfile Load(string secureId)
        {
            lock (Sync)
            {
                var json = _settings.GetValue<string>(KeyPrefix + secureId);
                // Never returns null: a missing or empty entry yields a new profile carrying this
                // secure id and an empty subscription list.
                var profile = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<UserProfile>(json);
                profile = profile ?? new UserProfile();
                profile.SecureId = profile.SecureId ?? secureId;
                profile.Subscriptions = profile.Subscriptions ?? new List<NotificationSubscription>();
                return profile;
            }
        }

        public void Save(UserProfile profile, string secureId)
        {
            lock (Sync)
            {
                _settings.AddOrUpdateValue(KeyPrefix + secureId, JsonConvert.SerializeObject(profile));
            }
        }

        public IEnumerable<NotificationSubscription> GetAll(string secureId)
        {
            return Load(secureId).Subscriptions;
        }

        /// <summary>
        /// Announces the subscription, then stores it (replacing one with the same tag).
        /// </summary>
        public async Task Subscribe(string tag, string secureId, string key1, string key2, string data, int ttl)
        {
            var subscription = new NotificationSubscription { Topic = tag, Key1 = key1, Key2 = key2, Data = data, TTL = ttl };
            // If the backend call throws, nothing is stored.
            await _notificationProxy.Subscribe(secureId, subscription).ConfigureAwait(false);
            lock (Sync)
            {
                var profile = Load(secureId);
                // Topics compare without regard to case, so subscribing to news after News
                // replaces the old entry rather than adding a second.
                profile.Subscriptions.RemoveAll(s => SameTopic(s, tag));
                profile.Subscriptions.Add(subscription);
                Save(profile, secureId);
            }
        }

        public async Task Unsubscribe(string tag, string secureId)
        {
            await _notificationProxy.Unsubscribe(secureId, tag).ConfigureAwait(false);
            lock (Sync)
            {
                var profile = Load(secureId);
                profile.Subscriptions.RemoveAll(s => SameTopic(s, tag));
                Save(profile, secureId);
            }
        }

        public async Task EnsureSubscribed(string secureId)
        {
            if (string.IsNullOrEmpty(secureId))
                return;
            // Resends each stored subscription in turn from a snapshot; the first failing call
            // stops the rest, and its exception reaches the caller.
            foreach (var subscription in GetAll(secureId).ToList())
                await _notificationProxy.Subscribe(secureId, subscription).ConfigureAwait(false);
        }

        private static bool SameTopic(NotificationSubscription s, string tag)
        {
            return string.Equals(s.Topic, tag, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
