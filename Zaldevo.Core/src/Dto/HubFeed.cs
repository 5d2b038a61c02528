using System.Collections.Generic;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// The signed-in player's feed: unread message count and message groups.
    /// </summary>
    public class HubFeed
    {
        public int NotificationCount { get; set; }

        public IList<NotificationGroup> Notifications { get; set; }
    }
}
