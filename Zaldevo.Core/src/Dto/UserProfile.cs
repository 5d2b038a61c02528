using System.Collections.Generic;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// What the device keeps per player between sessions.
    /// </summary>
    public class UserProfile
    {
        public string SecureId { get; set; }

        public string NickName { get; set; }

        public AccountDetailItemDto PrimaryAccount { get; set; }

        public List<AccountGroup> Accounts { get; set; }

        public IList<Bonus> Bonuses { get; set; }

        public bool IsMarketingConsent { get; set; }

        /// <summary>
        /// Set once the player has answered the notification prompt.
        /// </summary>
        public bool IsSubscribed { get; set; }

        public List<NotificationSubscription> Subscriptions { get; set; } = new List<NotificationSubscription>();
    }
}
