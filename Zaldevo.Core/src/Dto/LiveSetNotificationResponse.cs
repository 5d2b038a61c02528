/*
 * Shapes the JSON reply to a page's set-notification call; Ok echoes the request's context back
 * with success set to true.
 */
using Newtonsoft.Json;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// Reply to a page's set-notification request.
    /// </summary>
    public class LiveSetNotificationResponse
    {
        [JsonProperty("context")]
        public string Context { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        public static LiveSetNotificationResponse Ok(string context)
        {
            return new LiveSetNotificationResponse { Context = context, Success = true };
        }
    }
}
