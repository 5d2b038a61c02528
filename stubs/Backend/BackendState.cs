// Stand-in for the operator's web backend: its data file and what it keeps while it runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public class BackendState
    {
        public const string SessionCookie = "SessionId";
        public const string SessionHeader = "X-Session-Token";

        private static readonly JsonNodeOptions CaseInsensitive = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

        public BackendState(string dataFile, bool outage)
        {
            Data = Parse(File.ReadAllText(dataFile));
            Outage = outage;
        }

        public JsonObject Data { get; }

        public volatile bool Outage;

        /// <summary>
        /// Open sessions: session id to the player's username.
        /// </summary>
        public ConcurrentDictionary<string, string> Sessions { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Push subscriptions per player secure id, by topic.
        /// </summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, JsonObject>> Subscriptions { get; } =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, JsonObject>>();

        public ConcurrentDictionary<string, int> ResponsibleGamingEvents { get; } = new ConcurrentDictionary<string, int>();

        public static JsonObject Parse(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? new JsonObject(CaseInsensitive) : JsonNode.Parse(json, CaseInsensitive).AsObject();
        }

        public string Text(string key, string fallback)
        {
            return (string)Data["messages"]?[key] ?? fallback;
        }

        public JsonObject FindPlayer(Func<JsonObject, bool> match)
        {
            return Data["players"]?.AsArray().Select(p => p.AsObject()).FirstOrDefault(match);
        }

        public JsonObject PlayerByName(string username)
        {
            return FindPlayer(p => string.Equals((string)p["username"], username, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The player with that username and password, else null.
        /// </summary>
        public JsonObject PlayerByLogin(string username, string password)
        {
            var player = PlayerByName(username);
            return player != null && (string)player["password"] == password ? player : null;
        }

        public JsonObject PlayerBySecureId(string secureId)
        {
            return FindPlayer(p => string.Equals((string)p["secureId"], secureId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The request's open session: the SessionId cookie, else the X-Session-Token header.
        /// </summary>
        public string SessionOf(HttpRequest request)
        {
            foreach (var sid in new[] { request.Cookies[SessionCookie], (string)request.Headers[SessionHeader] })
            {
                if (!string.IsNullOrEmpty(sid) && Sessions.ContainsKey(sid))
                    return sid;
            }
            return null;
        }

        public JsonObject PlayerOf(string sessionId)
        {
            return sessionId != null && Sessions.TryGetValue(sessionId, out var username) ? PlayerByName(username) : null;
        }

        /// <summary>
        /// A path of this backend ("/hub.html") as an absolute URL of the request's host; other
        /// values (tel:, http:) stay as they are.
        /// </summary>
        public static string Absolute(HttpRequest request, string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("/"))
                return path;
            return $"{request.Scheme}://{request.Host}{path}";
        }

        /// <summary>
        /// A copy of a menu with every "action" path made absolute.
        /// </summary>
        public static JsonNode AbsoluteMenu(HttpRequest request, JsonNode menu)
        {
            var copy = menu?.DeepClone();
            foreach (var item in copy?.AsArray() ?? new JsonArray())
            {
                item["action"] = Absolute(request, (string)item["action"]);
                if (item["items"] != null)
                    item["items"] = AbsoluteMenu(request, item["items"]);
            }
            return copy;
        }

        public JsonObject PlayerInfo(JsonObject player, string sessionId)
        {
            return new JsonObject
            {
                ["secureId"] = (string)player["secureId"],
                ["playerId"] = (string)player["playerId"],
                ["nickName"] = (string)player["nickName"],
                ["isSignedIn"] = true,
                ["token"] = sessionId,
                ["isMarketingConsent"] = (bool?)player["marketingConsent"] ?? false,
                ["primaryAccount"] = player["primaryAccount"]?.DeepClone(),
                ["accounts"] = player["accounts"]?.DeepClone(),
                ["bonuses"] = player["bonuses"]?.DeepClone()
            };
        }
    }
}
