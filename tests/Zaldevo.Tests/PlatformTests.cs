/*
 * Device tests of platform pieces: the responsible gaming proxy, keeping the session over a
 * restart and over a saved and reloaded activity state, the web view's file picker, keyboard
 * events, cookies and location prompts, and full-screen video. UpdateTests starts the backend with
 * data naming a newer build, so the app offers an update at start, and checks the download and its
 * cancel. Both classes use Phone's Do and Wait commands and its DataFolder for test files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Backend;
using MvvmCross;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Xunit;
using Zaldevo.Core.Proxy;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Main;
using Zaldevo.Droid.Control;
using Zaldevo.Droid.Views.Main;

namespace Zaldevo.Tests
{
    public class PlatformTests : Phone
    {
        [Fact]
        public async Task Responsible_gaming_event_is_recorded_for_the_signed_in_player()
        {
            SignIn();
            // The proxy comes from the IoC container and is called with the signed-in session's
            // token and secureId; the backend reports one recorded event.
            var proxy = Mvx.IoCProvider.Resolve<ResponsibleGamingProxy>();

            var result = await proxy.ResponsibleGamingEvent(AppSession.Data.Token, AppSession.SecureId, "en");

            Assert.True(result.IsSuccess);
            Assert.Equal("Event recorded.", result.Message);
            Assert.Equal(1, result.EventCount);
        }

        [Fact]
        public void Session_is_kept_over_a_restart_and_an_activity_recreation()
        {
            SignIn();
            var token = AppSession.Data.Token;
            // A new process has no cookies: only the stored session can sign it in.
            foreach (Cookie cookie in Mvx.IoCProvider.Resolve<IRestClientFactory>().GetCookieContainer().GetAllCookies())
                cookie.Expired = true;
            Boot();
            Assert.True(AppSession.IsRestored);
            Assert.Contains("\"120.50 EUR\"", Screen);

            var saved = new Bundle();
            // OnSaveInstanceState is protected, so it is called by reflection on the main thread
            // to fill the bundle.
            AndroidDevice.RunOnMain(() => typeof(Activity).GetMethod("OnSaveInstanceState", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(AndroidDevice.TopActivity, new object[] { saved }));
            // Clearing the session shows that ReloadState alone brings it back.
            AppSession.Data = new AppSessionData();
            // The view model's state sits in the bundle as a JSON string under
            // MainContainerViewModel and is turned back into a dictionary for MvxBundle.
            var state = JsonConvert.DeserializeObject<Dictionary<string, string>>(saved.GetString("MainContainerViewModel"));
            Mvx.IoCProvider.IoCConstruct<MainContainerViewModel>().ReloadState(new MvxBundle(state));
            Assert.Equal("Alice", AppSession.Data.NickName);
            Assert.Equal(token, AppSession.Data.Token);

            // An alert that Android restores has no command: OK only closes it.
            // Its own button is tapped, as the notification prompt may come up over it.
            var restored = new Alert();
            AndroidDevice.RunOnMain(() => restored.Show(((MainContainerActivity)AndroidDevice.TopActivity).SupportFragmentManager, "restored"));
            AndroidDevice.WaitIdle();
            AndroidDevice.Tap(restored.View.FindViewById(Zaldevo.Droid.Resource.Id.Alert_OKButton));
            Assert.DoesNotContain("\"OK\"", Do("screen"));
        }

        /// <summary>
        /// Geolocation callback that records each origin the chrome client allows or asks to keep.
        /// </summary>
        private sealed class Location : Java.Lang.Object, GeolocationPermissions.ICallback
        {
            public readonly List<string> Granted = new List<string>();

            public void Invoke(string origin, bool allow, bool retain)
            {
                if (allow || retain)
                    Granted.Add(origin);
            }
        }

        [Fact]
        public void Web_view_hands_picked_files_and_keyboard_events_to_the_page_and_shares_cookies()
        {
            Assert.True(AndroidDevice.WebView.ShowFileChooser());
            Assert.Equal(Intent.ActionGetContent, AndroidDevice.SentIntents.Last().Action);
            var file = Path.Combine(DataFolder, "photo.png");
            File.WriteAllText(file, "png");
            Do("pick " + file);
            Assert.Equal("file://" + file, AndroidDevice.WebView.FileChooserResult.Single().ToString());

            // Keyboard show and hide reach the page as events carrying the height, 800 and then 0.
            Do("keyboard show 800");
            Assert.Contains("softKeyboardShown', { detail: { height:800 }", Scripts);
            Do("keyboard hide");
            Assert.Contains("softKeyboardHidden', { detail: { height:0 }", Scripts);

            // The player signs in on the page: the app takes the page's session for its REST client.
            Do("link /hub.html?username=alice&password=secret");
            Assert.Contains("Signed in as Alice", AndroidDevice.WebView.PageContent);
            Do("page setPlayerData {\"playerData\":{\"secureId\":\"4b7d2c1e-8a3f-4e65-9d10-2f6c8b1a7e01\",\"isSignedIn\":true,\"nickName\":\"Alice\"}}");
            Assert.Contains("\"120.50 EUR\"", Wait("\"120.50 EUR\""));
            // The web view's cookies for the current page carry the channel type and the session
            // token.
            var cookies = CookieManager.Instance.GetCookie(Url);
            Assert.Contains("ChannelType=1", cookies);
            Assert.Contains("SessionId=" + AppSession.Data.Token, cookies);
            // The session also reaches the REST client by the page's URL; a URL with no cookies hands on nothing.
            var jar = Mvx.IoCProvider.Resolve<IRestClientFactory>().GetCookieContainer();
            // All REST cookies are expired first, so only Sync2Http can put SessionId back.
            foreach (Cookie cookie in jar.GetAllCookies())
                cookie.Expired = true;
            var helper = Mvx.IoCProvider.Resolve<ICookieHelper>();
            // A host with no web view cookies copies nothing; the current page's URL copies
            // SessionId into the REST cookie container.
            helper.Sync2Http("http://localhost:5080/hub.html", "SessionId");
            helper.Sync2Http(Url, "SessionId");
            Assert.Equal(AppSession.Data.Token, jar.GetCookies(new System.Uri(Url))["SessionId"]?.Value);

            // Only the app's own pages get the device location.
            var location = new Location();
            AndroidDevice.RunOnMain(() =>
            {
                AndroidDevice.WebView.WebChromeClient.OnGeolocationPermissionsShowPrompt("http://127.0.0.1:5080/", location);
                AndroidDevice.WebView.WebChromeClient.OnGeolocationPermissionsShowPrompt("https://example.org/", location);
            });
            // Only the app's own origin is granted; the outside one is neither allowed nor
            // retained.
            Assert.Equal(new[] { "http://127.0.0.1:5080/" }, location.Granted);
        }

        [Fact]
        public void Full_screen_video_shows_refits_on_rotation_and_ends_when_the_page_changes_unless_kept()
        {
            var web = (HybridWebView)AndroidDevice.WebView;
            var decor = AndroidDevice.TopActivity.Window.DecorView;
            var before = decor.SystemUiVisibility;
            // Full screen adds a video view and changes the system UI flags; rotation changes them
            // again and pads the video by the status bar height.
            Assert.Contains("\"video\"", Do("fullscreen on"));
            var portrait = decor.SystemUiVisibility;
            Do("rotate");
            Assert.NotEqual(portrait, decor.SystemUiVisibility);
            Assert.Equal(AndroidDevice.StatusBarHeight, AndroidDevice.FindViews<TextView>().Single(v => v.Text == "video").PaddingTop);
            Assert.DoesNotContain("\"video\"", Do("fullscreen off"));
            Assert.Equal(before, decor.SystemUiVisibility);

            // With StartFullScreen(true) the video survives a page change and the new page gets a
            // webkitRequestFullScreen script; with false the next page change ends it.
            Do("fullscreen on");
            web.StartFullScreen(true);
            Assert.Contains("\"video\"", Do("link /casino.html"));
            Assert.Contains("webkitRequestFullScreen", Scripts);

            web.StartFullScreen(false);
            Assert.DoesNotContain("\"video\"", Do("link /sport.html"));
            Assert.False(web.VideoFullScreen);
        }
    }

    public class UpdateTests : Phone
    {
        protected override string DataFile
        {
            get
            {
                // Each read writes a copy of the backend's data.json into DataFolder with
                // latestBuild raised from 1 to 2, so the app finds a newer build.
                var file = Path.Combine(DataFolder, "backend.json");
                var data = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(BackendHost).Assembly.Location), "data.json"));
                File.WriteAllText(file, data.Replace("\"latestBuild\": 1", "\"latestBuild\": 2"));
                return file;
            }
        }

        /// <summary>
        /// Taps OK on the update question and, in the same main looper turn, shows the download
        /// dialog and hands it to then, so the download cannot end and close it first.
        /// </summary>
        private static void TapUpdate(System.Action<Android.Views.View> then)
        {
            AndroidDevice.RunOnMain(() =>
            {
                AndroidDevice.Tap("Alert_OKButton");
                ((MainContainerActivity)AndroidDevice.TopActivity).SupportFragmentManager.ExecutePendingTransactions();
                then(AndroidDevice.FindView("Alert_ProgressBar"));
            });
        }

        [Fact]
        public void Update_downloads_the_new_build_for_the_installer_and_Cancel_stops_it()
        {
            Assert.Contains("\"Update\"", Wait("\"Update\""));
            ProgressBar bar = null;
            TapUpdate(v => bar = (ProgressBar)v);
            // After the download the dialog has closed, its bar reached 100 and one installer
            // intent was sent with the package MIME type.
            Assert.DoesNotContain("== dialog", Do("screen"));
            Assert.Equal(100, bar.Progress);
            var intent = AndroidDevice.SentIntents.Single();
            Assert.Equal("application/vnd.android.package-archive", intent.Type);
            Assert.Contains("Zaldevo build 2", File.ReadAllText(intent.Data.ToString().Substring(7)));

            // A second start brings the question back; Cancel, tapped while the progress dialog is
            // up, closes it and no installer intent is sent.
            Boot();
            Wait("\"Update\"");
            string during = null;
            TapUpdate(v =>
            {
                during = AndroidDevice.DumpScreen();
                AndroidDevice.Tap("Alert_CancelButton");
            });
            Assert.DoesNotContain("== dialog", Do("screen"));
            Assert.Contains("ProgressBar", during);
            Assert.Empty(AndroidDevice.SentIntents);
        }
    }
}
