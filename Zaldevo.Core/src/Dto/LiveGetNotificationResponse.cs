/*
 * Shapes the JSON reply to a page's get-notifications call: the request's context, a success flag
 * and the matching tag/data items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// Reply to a page's get-notifications request: its context and the matching subscriptions.
    /// </summary>
    public class LiveGetNotificationResponse
    {
        [JsonProperty("context")]
        public string Context { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("notifications")]
        public LiveNotificationList Notifications { get; set; } = new LiveNotificationList();

        public static LiveGetNotificationResponse Ok(string context)
        {
            return new LiveGetNotificationResponse { Context = context, Success = true };
        }
    }

    public class LiveNotificationList
    {
        [JsonProperty("items")]
        public List<LiveNotificationItem> Items { get; set; } = new List<LiveNotificationItem>();
    }
}
