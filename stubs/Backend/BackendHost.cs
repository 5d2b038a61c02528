// Stand-in for the operator's web backend: host set-up, so tests can run it in-process.
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Backend
{
    public static class BackendHost
    {
        /// <summary>
        /// Starts a backend on 127.0.0.1:port with its own state; stop it with StopAsync().
        /// </summary>
        public static WebApplication Start(int port, string dataFile = null)
        {
            var app = Build(new string[0], port, dataFile, true);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static WebApplication Build(string[] args, int? port, string dataFile, bool quiet)
        {
            var root = Path.GetDirectoryName(typeof(BackendHost).Assembly.Location);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = root });
            if (quiet)
                builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port ?? builder.Configuration.GetValue("Port", 5080)}");
            var state = new BackendState(
                dataFile ?? Path.Combine(root, builder.Configuration["DataFile"] ?? "data.json"),
                builder.Configuration.GetValue("Outage", false));
            var app = builder.Build();
            Endpoints.Map(app, state);
            return app;
        }
    }
}
