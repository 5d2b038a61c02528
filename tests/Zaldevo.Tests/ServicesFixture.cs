using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Backend;
using Cheesebaron.MvxPlugins.Settings;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using RestSharp.Authenticators;
using Zaldevo.Core;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Proxy;
using Zaldevo.Core.Service;

namespace Zaldevo.Tests
{
    /// <summary>
    /// One backend stand-in on a free port for the services tests, and the app's IoC set up
    /// against it as the Droid Setup does, with test doubles for the platform parts.
    /// </summary>
    public class ServicesFixture : IDisposable
    {
        public ServicesFixture()
        {
            Port = FreePort();
            Backend = BackendHost.Start(Port);
        }

        public int Port { get; }

        public WebApplication Backend { get; }

        public string Root => $"http://127.0.0.1:{Port}/";

        public TestPropertyReader Properties { get; private set; }

        public TestWebViewAdapter WebView { get; } = new TestWebViewAdapter();

        /// <summary>
        /// Fresh IoC, App registrations, settings folder and session; outage off.
        /// </summary>
        public void Reset()
        {
            Properties = new TestPropertyReader(Root);
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton<IMvxLog>(new MvxConsoleLog("test") { MinimumLevel = MvxLogLevel.Warn });
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new InlineDispatcher());
            ioc.RegisterSingleton<IMvxTextProvider>(new KeyTextProvider());
            ioc.RegisterSingleton<ISettings>(new FileSettings(Directory.CreateTempSubdirectory("zaldevo-").FullName));
            ioc.RegisterSingleton<IPropertyReader>(Properties);
            ioc.RegisterSingleton<IAuthenticator>(new SessionTokenAuthenticator());
            ioc.RegisterSingleton<IHeaderProvider>(new DefaultHeaderProvider(Properties));
            ioc.RegisterSingleton<IRestClientFactory>(new DefaultRestClientFactory());
            ioc.RegisterSingleton<ICallFilter>(new PassCallFilter());
            ioc.RegisterSingleton<ICookieHelper>(new TestCookieHelper());
            new App().Initialize();

            AppSession.Data = new AppSessionData();
            AppSession.IsAuthenticated = false;
            AppSession.ApiStarted = false;
            AppSession.IsRestored = false;
            Post("api/outage/off");
        }

        public T Resolve<T>() where T : class
        {
            return Mvx.IoCProvider.Resolve<T>();
        }

        /// <summary>
        /// A plain POST to the backend (outage switch, session checks); returns the status code.
        /// </summary>
        public HttpStatusCode Post(string path, string json = "{}")
        {
            var request = new RestRequest(Method.POST);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            return new RestClient(Root + path).Execute(request).StatusCode;
        }

        public string Get(string path)
        {
            return new RestClient(Root + path).Execute(new RestRequest(Method.GET)).Content;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Backend.StopAsync().GetAwaiter().GetResult();
        }
    }

    public class TestPropertyReader : IPropertyReader
    {
        public TestPropertyReader(string root)
        {
            Values["BaseUrl"] = root + "api/";
            Values["OutageUrl"] = root + "api/outage";
            Values["EBet"] = root + "ebet/";
        }

        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public string GetProperty(string key) => Values.TryGetValue(key, out var v) ? v : null;

        public string GetAppId() => "zaldevo-test";

        public string GetAppVersion() => "1.0.0";

        public string GetBundleVersion() => "1";
    }

    /// <summary>
    /// Keeps what the view model sends to the page.
    /// </summary>
    public class TestWebViewAdapter : ICommonWebViewAdapter
    {
        public List<string> Scripts { get; } = new List<string>();

        public void CallJavaScript(string js) => Scripts.Add(js);

        public void StopFullScreen() { }

        public void Clear() { }

        public void Refresh() { }

        public CookieCollection GetCookie() => new CookieCollection();
    }

    public class TestCookieHelper : ICookieHelper
    {
        public void EnsureChannel(string url) { }

        public string GetDomain(string url) => new Uri(url).Host;

        public void Sync2Http(string url, string cookieName) { }

        public void Sync2Http(CookieCollection cookies, string cookieName) { }

        public void Sync2Web(CookieCollection cookies) { }
    }

    public class PassCallFilter : ICallFilter
    {
        public Task BeforeRequest(IRestRequest request) => Task.CompletedTask;

        public Task AfterRequest(IRestResponse response, IRestRequest request) => Task.CompletedTask;

        public bool ShouldRetry<T>(IRestResponse<T> response, IRestRequest request) => false;
    }

    public class InlineDispatcher : IMvxMainThreadAsyncDispatcher
    {
        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            action();
            return Task.CompletedTask;
        }

        public Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true) => action();
    }

    public class KeyTextProvider : IMvxTextProvider
    {
        public string GetText(string namespaceKey, string typeKey, string name) => name;
    }
}
