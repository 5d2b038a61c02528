/*
 * One notification entry in a reply, serialized as a tag and its data string.
 */
using Newtonsoft.Json;

namespace Zaldevo.Core.Dto
{
    public class LiveNotificationItem
    {
        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
