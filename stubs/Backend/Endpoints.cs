// Stand-in for the operator's web backend: the REST endpoints and the pages.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    /// <summary>
    /// Registers, on the given WebApplication, one middleware and a set of routes that all read and
    /// write the shared BackendState. The middleware is added before any route, so while
    /// state.Outage is set it sees every request first: API and ebet paths get a JSON 503, other
    /// paths get the outage page, and only the outage check, its switch and the outage page itself
    /// get through. A login, either through the Login endpoint or through a page's GET form, stores
    /// a new GUID session id against the player's username in state.Sessions and sends it back as
    /// an HttpOnly cookie. Later requests find their player through that cookie, or through a token
    /// in the request body, and get 401 when neither gives an open session. The catch-all route
    /// comes last and serves the PDFs listed under data.json's "documents" and the pages listed
    /// under its "pages". Each PDF is built in memory with a cross-reference table whose byte
    /// offsets are counted as the objects are appended, and any other path gets a 404 page.
    /// </summary>
    public static class Endpoints
    {
        public static void Map(WebApplication app, BackendState state)
        {
            // While outage is on, everything but the outage check, its switch and the outage page
            // answers 503 naming the outage page.
            app.Use(async (ctx, next) =>
            {
                var outagePage = (string)state.Data["outageUrl"];
                var path = ctx.Request.Path;
                if (!state.Outage || path.StartsWithSegments("/api/outage") || path.Equals(outagePage))
                {
                    await next();
                    return;
                }
                var url = BackendState.Absolute(ctx.Request, outagePage);
                ctx.Response.StatusCode = 503;
                ctx.Response.Headers["X-Outage-Url"] = url;
                if (path.StartsWithSegments("/api") || path.StartsWithSegments("/ebet"))
                    await Json(ctx, new JsonObject { ["message"] = state.Text("outage", "Service outage."), ["outageUrl"] = url }, 503);
                else
                    await WritePage(ctx, state, outagePage);
            });

            app.MapPost("/api/User/Login", async ctx =>
            {
                var body = await ReadBody(ctx.Request);
                var player = state.PlayerByLogin((string)body["username"], (string)body["password"]);
                if (player == null)
                {
                    await Json(ctx, Message(state.Text("loginFailed", "Wrong username or password.")), 401);
                    return;
                }
                OpenSession(ctx, state, player);
                await Json(ctx, JsonValue.Create(true));
            });

            app.MapPost("/api/User/ReSignIn", async ctx =>
            {
                var body = await ReadBody(ctx.Request);
                var token = (string)body["token"];
                var sid = !string.IsNullOrEmpty(token) && state.Sessions.ContainsKey(token) ? token : state.SessionOf(ctx.Request);
                var player = state.PlayerOf(sid);
                if (player == null)
                {
                    await Json(ctx, Message(state.Text("noSession", "No open session.")), 401);
                    return;
                }
                SetSession(ctx, sid);
                await Json(ctx, state.PlayerInfo(player, sid));
            });

            app.MapPost("/api/User/SignOut", async ctx =>
            {
                var sid = state.SessionOf(ctx.Request);
                if (sid == null || !state.Sessions.TryRemove(sid, out _))
                {
                    await Json(ctx, Message(state.Text("noSession", "No open session.")), 401);
                    return;
                }
                ctx.Response.Cookies.Delete(BackendState.SessionCookie, new CookieOptions { Path = "/" });
                await Json(ctx, JsonValue.Create(true));
            });

            app.MapPost("/api/App/Start", async ctx =>
            {
                var req = ctx.Request;
                var sid = state.SessionOf(req);
                var player = state.PlayerOf(sid);
                var urls = new JsonObject();
                foreach (var u in state.Data["urls"]?.AsObject() ?? new JsonObject())
                    urls[u.Key] = BackendState.Absolute(req, (string)u.Value);
                var application = state.Data["app"];
                await Json(ctx, new JsonObject
                {
                    ["success"] = true,
                    ["playerInfo"] = player == null ? null : state.PlayerInfo(player, sid),
                    ["urls"] = urls,
                    ["hubUrl"] = (string)urls["hub"],
                    ["headerDefinition"] = BackendState.AbsoluteMenu(req, state.Data["headerMenu"]),
                    ["footerDefinition"] = BackendState.AbsoluteMenu(req, state.Data["footerMenu"]),
                    ["menuDefinition"] = BackendState.AbsoluteMenu(req, state.Data["appMenu"]),
                    ["latestBuild"] = (int?)application?["latestBuild"] ?? 0,
                    ["downloadUrl"] = BackendState.Absolute(req, (string)application?["download"])
                });
            });

            app.MapPost("/api/App/Feed", async ctx =>
            {
                var player = state.PlayerOf(state.SessionOf(ctx.Request));
                if (player == null)
                {
                    await Json(ctx, Message(state.Text("noSession", "No open session.")), 401);
                    return;
                }
                var groups = new JsonArray();
                var count = 0;
                foreach (var n in player["notifications"]?.AsArray() ?? new JsonArray())
                {
                    count += (int?)n["count"] ?? 0;
                    groups.Add(new JsonObject
                    {
                        ["title"] = (string)n["title"],
                        ["url"] = BackendState.Absolute(ctx.Request, (string)n["url"]),
                        ["count"] = (int?)n["count"] ?? 0
                    });
                }
                await Json(ctx, new JsonObject { ["notificationCount"] = count, ["notifications"] = groups });
            });

            app.MapPost("/api/Notification/{action}", async (HttpContext ctx, string action) =>
            {
                var body = await ReadBody(ctx.Request);
                var secureId = (string)body["secureId"];
                if (state.PlayerBySecureId(secureId) == null)
                {
                    await Json(ctx, Message(state.Text("unknownPlayer", "Unknown player.")), 404);
                    return;
                }
                var subs = state.Subscriptions.GetOrAdd(secureId, _ => new System.Collections.Concurrent.ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase));
                var topic = (string)body["topic"] ?? string.Empty;
                switch (action.ToLowerInvariant())
                {
                    case "subscribe":
                        subs[topic] = body;
                        break;
                    case "unsubscribe":
                        subs.TryRemove(topic, out _);
                        break;
                    case "unsubscribeall":
                        subs.Clear();
                        break;
                    default:
                        ctx.Response.StatusCode = 404;
                        return;
                }
                await Json(ctx, JsonValue.Create(true));
            });

            app.MapGet("/api/Notification/List", async ctx =>
            {
                var list = new JsonArray();
                if (state.Subscriptions.TryGetValue((string)ctx.Request.Query["secureId"] ?? string.Empty, out var subs))
                {
                    foreach (var s in subs.Values)
                        list.Add(s.DeepClone());
                }
                await Json(ctx, list);
            });

            app.MapGet("/api/outage", async ctx =>
            {
                await Json(ctx, OutageState(ctx, state));
            });

            app.MapPost("/api/outage/{mode}", async (HttpContext ctx, string mode) =>
            {
                state.Outage = "on".Equals(mode, StringComparison.OrdinalIgnoreCase);
                await Json(ctx, OutageState(ctx, state));
            });

            app.MapPost("/ebet/ResponsibleGaming/ResponsibleGamingEvent", async ctx =>
            {
                var body = await ReadBody(ctx.Request);
                var token = (string)body["secureToken"];
                var player = state.PlayerOf(token != null && state.Sessions.ContainsKey(token) ? token : null);
                if (player == null || !string.Equals((string)player["secureId"], (string)body["customerId"], StringComparison.OrdinalIgnoreCase))
                {
                    await Json(ctx, new JsonObject { ["isSuccess"] = false, ["message"] = state.Text("noSession", "No open session.") }, 401);
                    return;
                }
                var count = state.ResponsibleGamingEvents.AddOrUpdate((string)player["secureId"], 1, (_, n) => n + 1);
                await Json(ctx, new JsonObject
                {
                    ["isSuccess"] = true,
                    ["message"] = state.Text("responsibleGaming", "Event recorded."),
                    ["eventCount"] = count
                });
            });

            app.MapGet("/download/{name}", async (HttpContext ctx, string name) =>
            {
                var download = (string)state.Data["app"]?["download"];
                if (download != "/download/" + name)
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                var package = Encoding.UTF8.GetBytes($"Zaldevo build {(int?)state.Data["app"]?["latestBuild"]} (stand-in package)\n");
                ctx.Response.ContentType = "application/vnd.android.package-archive";
                ctx.Response.ContentLength = package.Length;
                await ctx.Response.Body.WriteAsync(package);
            });

            app.MapGet("/", ctx =>
            {
                ctx.Response.Redirect(BackendState.Absolute(ctx.Request, (string)state.Data["urls"]?["hub"] ?? "/hub.html"));
                return Task.CompletedTask;
            });

            // The PDF viewer the app's "app-pdfviewer" setting names: /pdfviewer?url=<pdf>.
            app.MapGet("/pdfviewer", ctx =>
            {
                var url = WebUtility.HtmlEncode((string)ctx.Request.Query["url"] ?? string.Empty);
                ctx.Response.ContentType = "text/html; charset=utf-8";
                return ctx.Response.WriteAsync(
                    "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>PDF viewer</title></head>\n" +
                    $"<body><h1>PDF viewer</h1><embed src=\"{url}\" type=\"application/pdf\"><p><a href=\"{url}\">{url}</a></p></body></html>\n");
            });

            app.MapGet("/{**page}", async (HttpContext ctx, string page) =>
            {
                var path = "/" + page;
                if (path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && state.Data["documents"]?[path] != null)
                {
                    ctx.Response.ContentType = "application/pdf";
                    await ctx.Response.Body.WriteAsync(Pdf((string)state.Data["documents"][path]));
                    return;
                }
                if (state.Data["pages"]?[path] == null)
                {
                    ctx.Response.StatusCode = 404;
                    await WritePage(ctx, state, null);
                    return;
                }
                // The page's sign-in form (username and password sent with GET) opens a session whose
                // cookie names the domain, as the operator's site does, so the app can hand it on
                // to its REST client.
                var player = state.PlayerByLogin((string)ctx.Request.Query["username"], (string)ctx.Request.Query["password"]);
                await WritePage(ctx, state, path, player == null ? null : OpenSession(ctx, state, player, ctx.Request.Host.Host));
            });
        }

        private static JsonObject OutageState(HttpContext ctx, BackendState state)
        {
            return new JsonObject
            {
                ["isOutage"] = state.Outage,
                ["url"] = state.Outage ? BackendState.Absolute(ctx.Request, (string)state.Data["outageUrl"]) : null
            };
        }

        private static JsonObject Message(string text)
        {
            return new JsonObject { ["message"] = text };
        }

        /// <summary>
        /// A new session for the player, with its cookie (for domain when given, else the host only).
        /// </summary>
        private static string OpenSession(HttpContext ctx, BackendState state, JsonObject player, string domain = null)
        {
            var sid = Guid.NewGuid().ToString("N");
            state.Sessions[sid] = (string)player["username"];
            SetSession(ctx, sid, domain);
            return sid;
        }

        private static void SetSession(HttpContext ctx, string sessionId, string domain = null)
        {
            ctx.Response.Cookies.Append(BackendState.SessionCookie, sessionId, new CookieOptions { Path = "/", Domain = domain, HttpOnly = true });
        }

        private static async Task<JsonObject> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                var text = await reader.ReadToEndAsync();
                return BackendState.Parse(text);
            }
        }

        private static Task Json(HttpContext ctx, JsonNode node, int status = 200)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            return ctx.Response.WriteAsync(node?.ToJsonString() ?? "null");
        }

        /// <summary>
        /// A page from data.json's "pages" (title and body HTML), naming the request's player; a
        /// null path writes a not-found page. A session just opened counts over the request's.
        /// </summary>
        private static Task WritePage(HttpContext ctx, BackendState state, string path, string session = null)
        {
            var page = path == null ? null : state.Data["pages"]?[path];
            var title = WebUtility.HtmlEncode((string)page?["title"] ?? "Not found");
            var player = state.PlayerOf(session ?? state.SessionOf(ctx.Request));
            var who = player == null ? "Not signed in" : "Signed in as " + WebUtility.HtmlEncode((string)player["nickName"]);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.WriteAsync(
                $"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{title}</title></head>\n" +
                $"<body><h1>{title}</h1><p class=\"player\">{who}</p>\n{(string)page?["body"]}\n</body></html>\n");
        }

        /// <summary>
        /// A one-page PDF showing text.
        /// </summary>
        private static byte[] Pdf(string text)
        {
            var content = $"BT /F1 14 Tf 40 100 Td ({text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 420 200] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (var i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
