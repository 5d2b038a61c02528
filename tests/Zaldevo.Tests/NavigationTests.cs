/*
 * Device tests of navigation: the side menu and header, the user panel, outage and error pages,
 * settings and diagnostics screens, push notifications, and the URL rules for the web view. They
 * drive the app through the Phone commands and check the web view's Url, the screen text and the
 * intents the app sends, which Sent reads as text. Menu entries are picked by position as item
 * mvxExpandableList group and optional child, and positions differ between the signed-out and
 * signed-in menus, so entry 7 opens diagnostics before sign-in and settings after it. Post and
 * Http reach the local backend to switch its outage mode and read subscriptions.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross;
using Xunit;
using Zaldevo.Core.Service;
using Zaldevo.Droid;
using Zaldevo.Droid.Views.Main;
using Zaldevo.Droid.Views.Menu;

namespace Zaldevo.Tests
{
    public class NavigationTests : Phone
    {
        private const string Root = "http://127.0.0.1:5080/";
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new System.Uri(Root) };

        private static void Post(string path, string json = "{}") => Http.PostAsync(path, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Wait();

        /// <summary>
        /// Text form of the last intent the app handed to Android, or null when none was sent.
        /// </summary>
        private static string Sent => AndroidDevice.SentIntents.LastOrDefault()?.ToString();

        [Fact]
        public void Side_menu_shows_entries_by_sign_in_and_runs_them()
        {
            // Signed out, the menu has no Sign out entry and shows only some social buttons:
            // Facebook but not Twitter.
            var menu = Do("drawer left");
            Assert.DoesNotContain("\"Sign out\"", menu);
            Assert.Contains("#imgFacebook", menu);
            Assert.DoesNotContain("#imgTwitter", menu);
            // Opens group 1 and then its child 1, which loads the poker page.
            Do("item mvxExpandableList 1", "item mvxExpandableList 1 1");
            Assert.EndsWith("/poker.html", Url);
            Do("drawer left", "tap imgYoutube");
            Assert.EndsWith("/social.html", Url);
            Do("drawer left", "item mvxExpandableList 8", "item mvxExpandableList 8 1");
            // A PDF entry is shown through an embedded online document viewer with the full
            // document URL appended.
            Assert.Equal("https://drive.google.com/viewerng/viewer?embedded=true&url=" + Root + "docs/terms.pdf", Url);
            // Children 0, 2 and 3 of group 8 leave the app through VIEW intents for a web link, a
            // phone number and a mail address; back returns to the app before the menu is opened
            // again.
            Do("drawer left", "item mvxExpandableList 8 0");
            Assert.Contains("act=android.intent.action.VIEW dat=http://example.org/partner", Sent);
            Do("back", "drawer left", "item mvxExpandableList 8 2");
            Assert.Contains("act=android.intent.action.VIEW dat=tel:0800123456", Sent);
            Do("back", "drawer left", "item mvxExpandableList 8 3");
            Assert.Contains("act=android.intent.action.VIEW dat=mailto:support@example.org", Sent);
            Do("back", "drawer left", "item mvxExpandableList 6");
            // Group 6 dials its number instead of viewing it.
            Assert.Contains("act=android.intent.action.DIAL dat=tel://0800-123-456", Sent);

            Do("back");
            SignIn();
            Do("tap Not now", "drawer left", "tap btnDeposit");
            Assert.EndsWith("/deposit.html", Url);
            Do("drawer left", "tap btnPayment");
            Assert.EndsWith("/withdraw.html", Url);
            menu = Do("drawer left");
            Assert.Contains("Text \"120.50\"", menu);
            // The eye button hides the balance in the side menu and a second tap shows it again.
            Assert.DoesNotContain("Text \"120.50\"", Do("tap imgEye"));
            Assert.Contains("Text \"120.50\"", Do("tap imgEye"));
            // Entry 10 signs out, after which the menu again lacks Sign out and the header shows
            // Sign in.
            menu = Do("item mvxExpandableList 10", "drawer left");
            Assert.DoesNotContain("\"Sign out\"", menu);
            Assert.Contains("#label \"Sign in\"", menu);
        }

        [Fact]
        public void User_panel_shows_the_player_and_keeps_account_state()
        {
            SignIn();
            var panel = Do("tap Not now", "drawer right");
            // The panel lists the player's name, balance and currency, bonus texts and amounts, a
            // remaining time, the app version and two support numbers.
            foreach (var text in new[] { "Text \"Alice\"", "Text \"120.50\"", "Text \"EUR\"", "\"50 free spins\"", "(20 EUR)\"", "\"50 EUR\"", "\"5 days\"", "\"1.0.0\"", "\"0800-123-456\"", "\", 0800-654-321\"" })
                Assert.Contains(text, panel);
            // After just over a second the clock text must read between 00:00:00 and 00:00:09.
            Thread.Sleep(1100);
            Assert.Matches("\"00:00:0\\d\"", Screen);
            // Some progress bar on screen stands at 40.
            Assert.Contains(AndroidDevice.FindViews<ProgressBar>(), p => p.Progress == 40);
            Assert.Contains("\"Bonus\"", Do("item expandableAccountLayout 0"));
            // Accounts update in place: the open list shows the new Casino bonus value 7.00.
            panel = Do("page setPlayerAccounts {\"accounts\":[{\"title\":\"Casino\",\"items\":[{\"name\":\"Bonus\",\"value\":7,\"currency\":\"EUR\"}]}]}");
            Assert.Contains("\"7.00\"", panel);
            // The drawer arrow collapses the accounts list and a second tap brings it back.
            Assert.DoesNotContain("#expandableAccountLayout", Do("tap img_drawer_arrow"));
            Assert.Contains("\"7.00\"", Do("tap img_drawer_arrow"));
            var root = ((MainContainerActivity)AndroidDevice.TopActivity).SupportFragmentManager.Fragments.OfType<UserFragment>().Single().View;
            // A touch release far outside every view, sent to the user fragment's root on the main
            // thread, closes the panel.
            AndroidDevice.RunOnMain(() => root.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 5000, 5000, 0)));
            Assert.DoesNotContain("Text \"Alice\"", Screen);
        }

        [Fact]
        public void Outage_offline_and_error_show_their_pages_and_reload_starts_the_app_once()
        {
            // With the backend in outage mode at start, the app shows the outage page and does not
            // start its API.
            Post("api/outage/on");
            Boot();
            Assert.EndsWith("/outage.html", Url);
            Assert.False(AppSession.ApiStarted);
            // Page data during the outage leaves the reload button in place.
            Assert.Contains("#reload_button", Do("page setPlayerData {\"playerData\":{\"secureId\":\"x\"}}"));
            Post("api/outage/off");
            // With the outage off, reload starts the API and removes both the reload button and
            // the busy indicator.
            var screen = Do("tap reload_button");
            Assert.True(AppSession.ApiStarted);
            Assert.DoesNotContain("#reload_button", screen);
            Assert.DoesNotContain("#busy_indicator", screen);

            // A push for a page the backend does not serve: opening its notification shows the
            // error message with the hub as the web view's URL, and reload then shows the hub.
            Do("push Subject=Old MessageUrl=" + Root + "gone.html");
            Do("notification " + AndroidDevice.Notifications.Last().id);
            Assert.Contains("#offline_message \"Something went wrong", Screen);
            Assert.EndsWith("/hub.html", Url);
            Assert.Contains("\"Hub\"", Do("tap reload_button"));

            Backend.StopAsync().Wait();
            // With the backend stopped, menu entry 0 shows the offline message.
            Assert.Contains("#offline_message \"You are offline", Do("drawer left", "item mvxExpandableList 0"));
        }

        [Fact]
        public void Settings_open_from_prompt_header_and_menu_and_answer_the_page()
        {
            SignIn();
            // Right after sign-in the prompt's Open settings button opens the settings screen on
            // the settings page.
            Assert.StartsWith("== SettingsActivity", Do("tap Open settings"));
            Assert.EndsWith("/settings.html", Url);
            // The settings page answers the same bridge calls as the main page, with the same
            // scripts.
            Do("page setNotification {\"context\":\"c1\",\"selected\":true,\"tagValue\":\"sport\",\"key1\":\"news\",\"data\":\"d1\"}",
                "page getNotifications {\"context\":\"c2\",\"key1\":\"news\"}");
            Assert.Contains("setNotificationResponse', {\"detail\":{\"context\":\"c1\",\"success\":true}}", Scripts);
            Assert.Contains("{\"context\":\"c2\",\"success\":true,\"notifications\":{\"items\":[{\"tag\":\"sport\",\"data\":\"d1\"}]}}", Scripts);
            // Settings also opens from the header button and from signed-in menu entry 7.
            Assert.StartsWith("== SettingsActivity", Do("tap back", "tap Settings"));
            Assert.StartsWith("== SettingsActivity", Do("tap back", "drawer left", "item mvxExpandableList 7"));
        }

        [Fact]
        public void Diagnostics_list_the_app_rows_and_back_closes_them()
        {
            // Signed out, menu entry 7 opens diagnostics, whose rows include the package name and
            // the hub URL.
            var screen = Do("drawer left", "item mvxExpandableList 7");
            Assert.StartsWith("== DebugActivity", screen);
            Assert.Contains("#subheading \"com.zaldevo.app\"", screen);
            Assert.Contains("#subheading \"" + Root + "hub.html\"", screen);
            Assert.StartsWith("== MainContainerActivity", Do("tap back"));
        }

        [Fact]
        public void Push_messages_post_notifications_that_open_their_page_and_a_new_token_renews_subscriptions()
        {
            const string marketing = "push Subject=Spins Body=Free MessageType=marketing icon=casino MessageUrl=" + Root + "casino.html";
            Do(marketing);
            // A marketing push before sign-in posts no notification.
            Assert.Empty(AndroidDevice.Notifications);
            SignIn();
            Do("tap Not now", marketing);
            // Single() requires exactly one notification after sign-in; its large icon is the
            // casino drawable named by the push's icon field.
            var (id, n) = AndroidDevice.Notifications.Single();
            Assert.Equal(Resource.Drawable.NotificationCasinoIcon, n.LargeIcon.ResourceId);
            // Ids go up by one per post: the push-notification command gets id+1 and the next push
            // id+2.
            Assert.Contains("notification " + (id + 1) + ": \"Hi\" \"There\"", Do("push-notification Hi|There"));
            Do("push Subject=Bonus MessageUrl=" + Root + "bonuses.html", "notification " + (id + 2));
            Assert.EndsWith("/bonuses.html", Url);
            // The first notification still opens its own page after later ones were opened.
            Do("notification " + id);
            Assert.EndsWith("/casino.html", Url);

            Do("page setNotification {\"context\":\"c1\",\"selected\":true,\"tagValue\":\"sport\",\"key1\":\"news\"}");
            // The backend drops all topics; a new device token t2 makes the app subscribe its
            // stored topics again, which is polled for about five seconds.
            Post("api/Notification/UnsubscribeAll", "{\"secureId\":\"" + AppSession.SecureId + "\"}");
            Do("token t2");
            var list = "api/Notification/List?secureId=" + AppSession.SecureId;
            for (var i = 0; i < 50 && !Http.GetStringAsync(list).Result.Contains("sport"); i++)
                Thread.Sleep(100);
            Assert.Contains("\"topic\":\"sport\"", Http.GetStringAsync(list).Result);
        }

        [Fact]
        public void Domain_filter_and_request_interceptor_sort_urls()
        {
            var filter = Mvx.IoCProvider.Resolve<IDomainFilter>();
            // Own-host URLs and the empty string fail CheckDomain, an outside host passes.
            Assert.False(filter.CheckDomain(Root + "hub.html"));
            Assert.True(filter.CheckDomain("https://example.org/"));
            Assert.False(filter.CheckDomain(""));
            // ModifyUrl matches the .PDF ending regardless of case and routes it to the backend's
            // pdfviewer with the original as url; other URLs come back unchanged with false.
            Assert.True(filter.ModifyUrl(Root + "docs/A.PDF", out var viewer));
            Assert.Equal(Root + "pdfviewer?url=" + Root + "docs/A.PDF", viewer);
            Assert.False(filter.ModifyUrl(Root + "hub.html", out var same));
            Assert.Equal(Root + "hub.html", same);

            var interceptor = Mvx.IoCProvider.Resolve<IRequestInterceptor>();
            // Runs the interceptor on the main thread and keeps only its action.
            ShouldInterceptResult.ResultAction Run(string url) => AndroidDevice.RunOnMain(() => interceptor.ShouldIntercept(url)).Action;
            // tel: and mailto: links are handled by the app with a DIAL intent and a SEND intent
            // whose EMAIL extra holds the address; an own page with pdf only in its query, and
            // null, go on to the web view.
            Assert.Equal(ShouldInterceptResult.ResultAction.Handled, Run("tel:0800123456"));
            Assert.Contains("act=android.intent.action.DIAL dat=tel:0800123456", Sent);
            Assert.Equal(ShouldInterceptResult.ResultAction.Handled, Run("mailto:support@example.org?subject=Hi"));
            Assert.Contains("act=android.intent.action.SEND ", Sent);
            Assert.Contains("android.intent.extra.EMAIL=[support@example.org]", Sent);
            Assert.Equal(ShouldInterceptResult.ResultAction.Continue, Run(Root + "hub.html?pdf=1"));
            Assert.Equal(ShouldInterceptResult.ResultAction.Continue, Run(null));
        }
    }
}
