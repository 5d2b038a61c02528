using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Backend;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json.Linq;
using Xunit;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Proxy;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Main;

namespace Zaldevo.Tests
{
    /// <summary>
    /// The view models, services and proxies against the backend stand-in.
    /// </summary>
    [Collection("App")]
    public class ServicesTests : IClassFixture<ServicesFixture>
    {
        private const string AliceId = "4b7d2c1e-8a3f-4e65-9d10-2f6c8b1a7e01";

        private readonly ServicesFixture _fx;

        public ServicesTests(ServicesFixture fx)
        {
            _fx = fx;
            _fx.Reset();
        }

        private async Task SignInAlice()
        {
            var result = await _fx.Resolve<IManageAppService>().SignIn("alice", "secret");
            Assert.True(result.IsSuccesfull, result.Message);
        }

        private MainViewModel MainViewModel()
        {
            var vm = _fx.Resolve<MainViewModel>();
            vm.WebViewAdapter = _fx.WebView;
            return vm;
        }

        [Fact]
        public async Task MainContainer_Initialize_starts_the_api()
        {
            var vm = _fx.Resolve<MainContainerViewModel>();

            await vm.Initialize();

            Assert.True(AppSession.ApiStarted);
            Assert.Equal(_fx.Root + "hub.html", vm.HubUrl);
            Assert.Equal(_fx.Root + "deposit.html", AppSession.Data.Urls.Deposit);
            Assert.NotEmpty(vm.HeaderMenu);
            Assert.NotEmpty(_fx.Resolve<IManageAppService>().GetAppMenu());
        }

        [Fact]
        public async Task LoginModel_signs_in_and_a_wrong_password_ends_in_LoginError()
        {
            var vm = _fx.Resolve<LoginModel>();
            var steps = new List<LoginViewInteractType>();
            vm.MessageInteraction.Requested += (s, e) => steps.Add(vm.LoginViewInteractType);

            vm.Username = "alice";
            vm.Password = "wrong";
            await vm.LoginClickedCommand.ExecuteAsync();
            Assert.Contains(LoginViewInteractType.LoginError, steps);
            Assert.Equal("Wrong username or password.", vm.Message);
            Assert.False(AppSession.IsAuthenticated);

            vm.Password = "secret";
            await vm.LoginClickedCommand.ExecuteAsync();
            Assert.True(AppSession.IsAuthenticated);
            Assert.Equal(AliceId, AppSession.SecureId);
            Assert.Equal("Alice", AppSession.Data.NickName);
        }

        [Fact]
        public async Task Reload_ends_Offline_with_the_backend_stopped_and_moves_to_the_outage_page()
        {
            var stoppedPort = ServicesFixture.FreePort();
            await BackendHost.Start(stoppedPort).StopAsync();
            var vm = MainViewModel();
            vm.Prepare(new MainViewModelNavParam { Url = _fx.Root + "hub.html" });

            _fx.Properties.Values["BaseUrl"] = $"http://127.0.0.1:{stoppedPort}/api/";
            await vm.ReloadCommand.ExecuteAsync();
            Assert.True(vm.Offline);
            Assert.False(AppSession.ApiStarted);

            _fx.Properties.Values["BaseUrl"] = _fx.Root + "api/";
            _fx.Post("api/outage/on");
            await vm.ReloadCommand.ExecuteAsync();
            _fx.Post("api/outage/off");
            Assert.Equal(_fx.Root + "outage.html", vm.Url);
        }

        [Fact]
        public async Task Notification_commands_store_the_subscriptions_and_answer_the_page()
        {
            await SignInAlice();
            var vm = MainViewModel();
            _fx.WebView.Scripts.Clear();

            await vm.SetNotificationCommand.ExecuteAsync(new LiveNotification
            {
                Context = "c1", Selected = true, TagValue = "sport", Key1 = "news", Key2 = "football", Data = "d1", TTL = 3600
            });
            Assert.Contains("setNotificationResponse', {\"detail\":{\"context\":\"c1\",\"success\":true}}", _fx.WebView.Scripts.Last());
            Assert.Equal("sport", _fx.Resolve<IUserProfileService>().GetAll(AliceId).Single().Topic);
            Assert.Contains("\"topic\":\"sport\"", _fx.Get("api/Notification/List?secureId=" + AliceId));

            await vm.GetNotificationCommand.ExecuteAsync(new LiveNotification { Context = "c2", Key1 = "NEWS" });
            var script = _fx.WebView.Scripts.Last();
            Assert.Contains("getNotificationsResponse", script);
            var detail = JObject.Parse(script.Substring(8, script.IndexOf("; var event", StringComparison.Ordinal) - 8))["detail"];
            Assert.Equal("c2", (string)detail["context"]);
            Assert.Equal("sport", (string)detail["notifications"]["items"][0]["tag"]);
            Assert.Equal("d1", (string)detail["notifications"]["items"][0]["data"]);
        }

        [Fact]
        public async Task SignOut_ends_the_backend_session_and_publishes_UserSignOutMessage()
        {
            await SignInAlice();
            var token = AppSession.Data.Token;
            var signedOut = new TaskCompletionSource<bool>();
            var subscription = _fx.Resolve<IMvxMessenger>().Subscribe<UserSignOutMessage>(m => signedOut.TrySetResult(true));
            var vm = _fx.Resolve<MainContainerViewModel>();

            await vm.SignOutCommand.ExecuteAsync();

            Assert.Same(signedOut.Task, await Task.WhenAny(signedOut.Task, Task.Delay(10000)));
            Assert.False(AppSession.IsAuthenticated);
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, _fx.Post("api/User/ReSignIn", "{\"token\":\"" + token + "\"}"));
            GC.KeepAlive(subscription);
        }

        [Fact]
        public async Task ResponsibleGamingEvent_returns_the_backend_result()
        {
            await SignInAlice();
            var proxy = _fx.Resolve<ResponsibleGamingProxy>();

            var result = await proxy.ResponsibleGamingEvent(AppSession.Data.Token, AppSession.SecureId, "en");

            Assert.True(result.IsSuccess);
            Assert.Equal("Event recorded.", result.Message);
            Assert.True(result.EventCount >= 1);
        }
    }
}
