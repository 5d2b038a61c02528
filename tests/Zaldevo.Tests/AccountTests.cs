/*
 * End-to-end tests of the signed-in player's session, header, user panel and notification
 * settings, driven through the Phone base class. Do runs text commands such as tap, type, drawer
 * and page bridge calls and returns the screen text, which the tests match along with Url, Scripts
 * and AppSession. Most tests begin with SignInAndDecline so the notification prompt is out of the
 * way. Subscriptions reads the local backend's stored topics for the Alice player, so the app's
 * state and the backend's can be checked together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.Runtime;
using Android.Views;
using Xamarin.Essentials;
using Xunit;
using Zaldevo.Core.Service;
using Zaldevo.Droid.Views.Main;

namespace Zaldevo.Tests
{
    public class AccountTests : Phone
    {
        /// <summary>
        /// The signed-in test player's secureId: the bonus payload and the backend list query use
        /// it so both act on that player.
        /// </summary>
        private const string Alice = "4b7d2c1e-8a3f-4e65-9d10-2f6c8b1a7e01";
        /// <summary>
        /// Bridge command that stores a selected notification with tag sport and data d1; the
        /// getNotifications answers checked below expect exactly that tag and data back.
        /// </summary>
        private const string Subscribe = "page setNotification {\"context\":\"c1\",\"selected\":true,\"tagValue\":\"sport\",\"key1\":\"news\",\"key2\":\"football\",\"data\":\"d1\",\"ttl\":60}";
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new System.Uri("http://127.0.0.1:5080/") };

        /// <summary>
        /// Blocks on .Result for the raw JSON text of the stored topics, so an empty list compares
        /// equal to "[]".
        /// </summary>
        private static string Subscriptions => Http.GetStringAsync("api/Notification/List?secureId=" + Alice).Result;

        /// <summary>
        /// Waits until the prompt's Not now button is on screen before tapping it, so later screens
        /// are not covered by the prompt.
        /// </summary>
        private void SignInAndDecline()
        {
            SignIn();
            Wait("\"Not now\"");
            Do("tap Not now");
        }

        /// <summary>
        /// The value goes into the JSON unquoted as a number, e.g. Accounts("12345") sends a USD
        /// primary account of 12345.
        /// </summary>
        private static string Accounts(string value) => "page setPlayerAccounts {\"primaryAccount\":{\"name\":\"Main\",\"value\":" + value + ",\"currency\":\"USD\"}}";

        [Fact]
        public void Login_opens_registration_recovery_and_signs_in_after_an_error()
        {
            // Each Do here chains two commands: open the login screen, then follow its link, which
            // leaves the web view on that page.
            Do("tap Sign in", "tap registration");
            Assert.EndsWith("/register.html", Url);
            Do("tap Sign in", "tap forgotten_password");
            Assert.EndsWith("/recover.html", Url);
            Assert.StartsWith("== MainContainerActivity", Do("tap Sign in", "tap back"));

            Do("tap Sign in");
            // Each alert request queues a read of the progress view's visibility on the main
            // thread; the first read must find it visible and the last one gone, so the spinner is
            // up during login and hidden by the end.
            var progress = new List<ViewStates>();
            ((LoginActivity)AndroidDevice.TopActivity).ViewModel.MessageInteraction.Requested += (s, e) =>
                MainThread.BeginInvokeOnMainThread(() => progress.Add(AndroidDevice.FindView("progress").Visibility));
            var screen = Do("type username alice", "type password wrong", "tap btn_login");
            Assert.Contains("#Alert_AlertMsgView \"Wrong username or password.\"", screen);
            Assert.Equal(ViewStates.Visible, progress.First());
            Assert.Equal(ViewStates.Gone, progress.Last());

            // A correct password signs in: the header shows the default account 120.50 EUR and the
            // hub page is loaded.
            screen = Do("tap OK", "type password secret", "tap btn_login");
            Assert.StartsWith("== MainContainerActivity", screen);
            Assert.Contains("#label \"120.50 EUR\"", screen);
            Assert.EndsWith("/hub.html", Url);
        }

        [Fact]
        public void Page_bridge_updates_the_session_header_and_user_panel_and_a_new_player_reloads_the_page()
        {
            // The bridge calls set the badge count, the accounts and the bonuses; the right drawer
            // is then opened so the panel's texts appear in the dump.
            SignInAndDecline();
            Do("page setNotificatios {\"notificationCount\":5}",
                "page setPlayerAccounts {\"primaryAccount\":{\"name\":\"Main\",\"value\":99,\"currency\":\"USD\"},\"accounts\":[{\"title\":\"Poker\",\"items\":[]}]}",
                "page setPlayerBonuses {\"playerId\":\"" + Alice + "\",\"bonuses\":[{\"name\":\"Spring\",\"rewardText\":\"Spring spins\"}]}");
            var screen = Do("drawer right");
            Assert.Contains("#hud_badge \"5\"", screen);
            Assert.Contains("#label \"99.00 USD\"", screen);
            Assert.Contains("TextView \"Poker\"", screen);
            Assert.Contains("\"Spring spins\"", screen);
            // The accounts call also updates AppSession.Data, not only the views.
            Assert.Equal("USD", AppSession.Data.PrimaryAccount.Currency);

            // A different secureId switches the session to Bob: the amount is shown with two
            // decimals and the page is reloaded by script.
            screen = Do("page setPlayerData {\"playerData\":{\"secureId\":\"9e3a6f50-1c2d-4b8e-a7f4-5d0c3b2e9f12\",\"isSignedIn\":true,\"nickName\":\"Bob\",\"primaryAccount\":{\"name\":\"Main\",\"value\":5,\"currency\":\"EUR\"}}}");
            Assert.Contains("Text \"Bob\"", screen);
            Assert.Contains("#label \"5.00 EUR\"", screen);
            Assert.EndsWith("window.location.reload( true )", Scripts);
        }

        [Fact]
        public void Notification_requests_are_stored_and_answered_and_the_player_is_asked_to_subscribe()
        {
            SignInAndDecline();
            // An account update after the prompt was declined must not bring up a dialog.
            Assert.DoesNotContain("== dialog", Do(Accounts("1")));

            // The lookup uses key1 NEWS yet finds the entry stored under news, so matching ignores
            // case here; each request is answered by a script carrying its own context.
            Do(Subscribe, "page getNotifications {\"context\":\"c2\",\"key1\":\"NEWS\"}");
            Assert.Contains("setNotificationResponse', {\"detail\":{\"context\":\"c1\",\"success\":true}}", Scripts);
            Assert.Contains("{\"context\":\"c2\",\"success\":true,\"notifications\":{\"items\":[{\"tag\":\"sport\",\"data\":\"d1\"}]}}", Scripts);
            Assert.Contains("\"topic\":\"sport\"", Subscriptions);

            // After a restart a prompt with Open settings appears; going back from settings must
            // not show another dialog.
            Boot();
            Wait("\"Open settings\"");
            Assert.StartsWith("== SettingsActivity", Do("tap Open settings"));
            Assert.DoesNotContain("== dialog", Do("back"));
        }

        [Fact]
        public void Header_buttons_open_pages_toggle_messages_and_the_user_panel()
        {
            SignInAndDecline();
            Do("tap Responsible gaming");
            Assert.EndsWith("/responsible.html", Url);
            Do("tap Messages");
            Assert.Contains("new Event('easitmapp.xamarin.toggleNotification')", Scripts);
            Assert.StartsWith("== SettingsActivity", Do("tap Settings"));
            Do("back");
            Assert.Contains("#navigation_frame", Do("tap 120.50 EUR"));
        }

        [Fact]
        public void Sign_out_ends_the_session_goes_home_and_unsubscribes_and_a_backend_sign_out_asks()
        {
            SignInAndDecline();
            // A topic is stored and the web view moved off the hub first, so sign-out can be seen
            // to return home and clear the topic.
            Do(Subscribe, "tap Responsible gaming");
            var token = AppSession.Data.Token;
            // Entry 10 of the signed-in side menu is the sign-out item.
            var screen = Do("drawer left", "item mvxExpandableList 10");
            Assert.EndsWith("/hub.html", Url);
            Assert.Contains("#label \"Sign in\"", screen);
            Assert.DoesNotContain("\"Sign out\"", Do("drawer left"));
            // Unsubscribing ends in the background, so the list is polled up to 50 times at 100
            // ms, about five seconds, before it must be empty.
            for (var i = 0; i < 50 && Subscriptions != "[]"; i++)
                Thread.Sleep(100);
            Assert.Equal("[]", Subscriptions);
            // The old token can no longer re-sign in: the backend answers 401.
            var resign = Http.PostAsync("api/User/ReSignIn", new StringContent("{\"token\":\"" + token + "\"}", null, "application/json")).Result;
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, resign.StatusCode);

            SignIn();
            // A sign-out made on the backend alone, with the session token header; after the
            // restart the app finds the session ended and says so in an alert.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/User/SignOut");
            request.Headers.Add("X-Session-Token", AppSession.Data.Token);
            Http.Send(request);
            Boot();
            Assert.Contains("\"You have been signed out.\"", Wait("signed out"));
            Assert.Contains("#label \"Sign in\"", Do("tap OK"));
        }

        [Fact]
        public void Player_button_label_shows_the_amount_by_its_rules_and_the_badge_only_a_positive_count()
        {
            // Two decimals are shown up to 999999; at 1000000 the label reads Player instead. The
            // side menu's eye button also hides the amount, and a second tap shows it again.
            SignInAndDecline();
            Assert.Contains("#label \"12345.00 USD\"", Do(Accounts("12345")));
            Assert.Contains("#label \"999999.00 USD\"", Do(Accounts("999999")));
            Assert.Contains("#label \"Player\"", Do(Accounts("1000000")));
            Do(Accounts("1"));
            Assert.Contains("#label \"Player\"", Do("drawer left", "tap imgEye"));
            Assert.Contains("#label \"1.00 USD\"", Do("tap imgEye"));
            // The badge appears for 3 and is removed for 0 and for -2.
            Assert.Contains("#hud_badge \"3\"", Do("page setNotificatios {\"notificationCount\":3}"));
            Assert.DoesNotContain("#hud_badge", Do("page setNotificatios {\"notificationCount\":0}"));
            Assert.DoesNotContain("#hud_badge", Do("page setNotificatios {\"notificationCount\":-2}"));
        }
    }
}
