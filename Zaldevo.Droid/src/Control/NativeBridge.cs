/*
 * Exposes the native methods that the web page calls through the JavaScript interface; each Export
 * name is the function name the page uses. The setPlayerData, setNotificatios, setPlayerAccounts
 * and setPlayerBonuses calls become events named after the call, carrying both the parsed object
 * and the raw JSON. The get and set notification calls are parsed into a LiveNotification and
 * passed to their own adapter handlers. Android invokes these methods on a background thread, not
 * the UI thread.
 */
using Android.Webkit;
using Java.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Service;

namespace Zaldevo.Droid.Control
{
    /// <summary>
    /// The object the page reaches as "JSInterface". Every call takes one JSON string; the calls
    /// are handed to the adapter, which delivers them on the main thread.
    /// </summary>
    public class NativeBridge : Java.Lang.Object
    {
        public const string Name = "JSInterface";

        private readonly WebViewAdapter _adapter;

        public NativeBridge(WebViewAdapter adapter)
        {
            _adapter = adapter;
        }

        [JavascriptInterface]
        [Export("setPlayerData")]
        public void SetPlayerData(string json)
        {
            Raise("setPlayerData", json);
        }

        [JavascriptInterface]
        [Export("setNotificatios")]
        public void SetNotificatios(string json)
        {
            Raise("setNotificatios", json);
        }

        [JavascriptInterface]
        [Export("setPlayerAccounts")]
        public void SetPlayerAccounts(string json)
        {
            Raise("setPlayerAccounts", json);
        }

        [JavascriptInterface]
        [Export("setPlayerBonuses")]
        public void SetPlayerBonuses(string json)
        {
            Raise("setPlayerBonuses", json);
        }

        [JavascriptInterface]
        [Export("getNotifications")]
        public void GetNotifications(string json)
        {
            // A request that is empty, not valid JSON or not an object is dropped without any
            // reply to the page.
            var request = ToNotification(json);
            if (request != null)
                _adapter.OnGetNotification(request);
        }

        [JavascriptInterface]
        [Export("setNotification")]
        public void SetNotification(string json)
        {
            var request = ToNotification(json);
            if (request != null)
                _adapter.OnSetNotification(request);
        }

        /// <summary>
        /// JSON that is not an object leaves Data null, and the listener ignores such events.
        /// </summary>
        private void Raise(string name, string json)
        {
            // The raw JSON is kept even when it could not be parsed.
            _adapter.OnEvent(new EventData
            {
                Name = name,
                Data = ToObject(json),
                JsonData = json
            });
        }

        private static JObject ToObject(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                // Parses any JSON value but keeps only objects: an array such as [1] or a bare
                // string gives null, and malformed text also gives null through the catch.
                return JToken.Parse(json) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static LiveNotification ToNotification(string json)
        {
            return ToObject(json)?.ToObject<LiveNotification>();
        }
    }
}
