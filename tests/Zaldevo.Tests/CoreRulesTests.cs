/*
 * Unit tests of core rules that need no device: building and filtering menus from
 * NavigationMenuItemDto definitions, copying player data between AppSessionData and UserProfile,
 * saving and loading the session through an ISettings store, and deciding whether a RestSharp
 * response counts as a success. They call the core helpers directly and compare titles, references
 * and flags. Only the session test touches the static AppSession, and it puts the earlier data
 * back when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Cheesebaron.MvxPlugins.Settings;
using RestSharp;
using Xunit;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Proxy;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Menu;

namespace Zaldevo.Tests
{
    /// <summary>
    /// Being in the App collection keeps xUnit from running these tests in parallel with the others
    /// in it, which matters as the session test swaps the static AppSession.Data.
    /// </summary>
    [Collection("App")]
    public class CoreRulesTests
    {
        private static NavigationMenuItemDto Dto(string title, string target = "Both", string type = "Item", string action = "BrowserNavigate")
        {
            return new NavigationMenuItemDto { Title = title, Target = target, Type = type, ActionType = action, Action = "http://127.0.0.1/" + title };
        }

        [Fact]
        public void Menus_are_built_from_definitions_and_filtered_by_sign_in()
        {
            var definitions = new List<NavigationMenuItemDto>
            {
                Dto("home"),
                Dto("login", target: "NotAuthorized"),
                Dto("line", type: "Separator"),
                Dto("deposit", target: "Authenticated"),
                Dto("broken", action: "NoSuchAction"),
                new NavigationMenuItemDto { Title = "hidden", IsVisible = false },
                Dto("logout", target: "Authenticated", action: "SignOut")
            };

            var menu = MenuHelper.CreateMenu(definitions);

            // The bad entry is skipped, the hidden one dropped, the rest kept in order.
            Assert.Equal(new[] { "home", "login", "line", "deposit", "logout" }, menu.Select(x => x.Title));
            // The SignOut action name maps to MenuActionType.SignOut.
            Assert.Equal(MenuActionType.SignOut, menu.Last().MenuActionType);

            // Signed in keeps Both and Authenticated entries and drops NotAuthorized ones and the
            // separator itself, which turns into a flag on the next kept entry.
            var signedIn = MenuHelper.Filter(menu, true);
            Assert.Equal(new[] { "home", "deposit", "logout" }, signedIn.Select(x => x.Title));
            // Only the entry right after the separator sees it as its previous entry.
            Assert.True(signedIn[1].HasSeparator);
            Assert.False(signedIn[0].HasSeparator);
            Assert.False(signedIn[2].HasSeparator);

            var signedOut = MenuHelper.Filter(menu, false);
            // Signed out keeps Both and NotAuthorized entries; deposit and logout are
            // Authenticated only.
            Assert.Equal(new[] { "home", "login" }, signedOut.Select(x => x.Title));
            // A null menu filters to null, while a null definition list builds an empty menu.
            Assert.Null(MenuHelper.Filter(null, true));
            Assert.Empty(MenuHelper.CreateMenu(null));
        }

        [Fact]
        public void Menu_item_carries_its_children_as_its_group()
        {
            var dto = Dto("casino");
            dto.Items = new List<NavigationMenuItemDto> { Dto("slots"), new NavigationMenuItemDto { Title = "off", IsVisible = false }, Dto("help", action: "InfoPhone") };

            // Create maps Action to Url and builds children from Items without the invisible one,
            // so help sits at index 1; the item enumerates as that child list.
            var item = MenuItemViewModel.Create(dto);

            Assert.Equal("http://127.0.0.1/casino", item.Url);
            Assert.Equal(new[] { "slots", "help" }, item.Select(x => x.Title));
            Assert.Equal(MenuActionType.InfoPhone, item.Items[1].MenuActionType);
            // An invisible definition gives no item at all.
            Assert.Null(MenuItemViewModel.Create(new NavigationMenuItemDto { Title = "x", IsVisible = false }));
        }

        [Fact]
        public void Session_and_profile_copy_only_for_the_same_player_and_nulls_keep_values()
        {
            var account = new AccountDetailItemDto { Value = 12.5m, Currency = "EUR" };
            var session = new AppSessionData { SecureId = "ABC", NickName = "neo", PrimaryAccount = account, IsMarketingConsent = true };

            // xyz differs from ABC, so nothing is copied and the profile keeps its own values.
            var other = new UserProfile { SecureId = "xyz", NickName = "kept" };
            session.CopyToUserProfile(other);
            Assert.Equal("kept", other.NickName);
            Assert.Null(other.PrimaryAccount);

            var bonuses = new List<Bonus> { new Bonus { ValueText = "20" } };
            // abc matches ABC, so ids are compared without regard to case; values are copied as
            // the same references, and the profile keeps its bonuses because the session has none.
            var same = new UserProfile { SecureId = "abc", Bonuses = bonuses };
            session.CopyToUserProfile(same);
            Assert.Equal("neo", same.NickName);
            Assert.Same(account, same.PrimaryAccount);
            Assert.Same(bonuses, same.Bonuses);
            Assert.True(same.IsMarketingConsent);

            var fresh = new AppSessionData { SecureId = "ABC", PrimaryAccount = account };
            // CopyToSession skips nulls too: the profile has no account, so the session keeps its
            // own, while the profile's bonuses are taken.
            fresh.CopyToSession(new UserProfile { SecureId = "abc", Bonuses = bonuses });
            Assert.Same(account, fresh.PrimaryAccount);
            Assert.Same(bonuses, fresh.Bonuses);

            // A profile of another player changes nothing, even with an account set.
            fresh.CopyToSession(new UserProfile { SecureId = "other", PrimaryAccount = new AccountDetailItemDto() });
            Assert.Same(account, fresh.PrimaryAccount);
        }

        [Fact]
        public void Session_is_saved_to_and_loaded_from_the_settings_store()
        {
            // A new temporary folder per run, so settings stored by earlier runs cannot be loaded.
            var folder = Path.Combine(Path.GetTempPath(), "zaldevo-" + Guid.NewGuid().ToString("N"));
            var saved = AppSession.Data;
            try
            {
                ISettings settings = new FileSettings(folder);
                AppSession.Data = new AppSessionData { SecureId = "S1", Token = "T1", PrimaryAccount = new AccountDetailItemDto { Value = 5 } };
                AppSession.Save(settings);

                // Clearing the data and IsRestored first makes the asserts prove that Load filled
                // them.
                AppSession.Data = new AppSessionData();
                AppSession.IsRestored = false;
                // A second FileSettings over the same folder reads what the first one wrote.
                AppSession.Load(new FileSettings(folder));

                Assert.True(AppSession.IsRestored);
                Assert.Equal("S1", AppSession.SecureId);
                Assert.Equal("T1", AppSession.Data.Token);
                // Per-player data is not written with the session.
                Assert.Null(AppSession.Data.PrimaryAccount);
            }
            finally
            {
                AppSession.Data = saved;
                AppSession.IsRestored = false;
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Rest_response_succeeds_only_when_complete_with_a_2xx_or_3xx_status()
        {
            // 302 Found counts as success, 400 does not.
            Assert.True(HttpStatusCode.Found.IsSuccessStatusCode());
            Assert.False(HttpStatusCode.BadRequest.IsSuccessStatusCode());
            Assert.True(new RestResponse { StatusCode = HttpStatusCode.OK, ResponseStatus = ResponseStatus.Completed }.IsSuccessful());
            // An OK status alone is not enough: the response must also have completed.
            Assert.False(new RestResponse { StatusCode = HttpStatusCode.OK, ResponseStatus = ResponseStatus.Error }.IsSuccessful());

            var client = new RestClient("http://127.0.0.1:1/api/");
            var request = new RestRequest("User/Login");
            var failed = new RestResponse { StatusCode = HttpStatusCode.InternalServerError, ResponseStatus = ResponseStatus.Completed };
            // A completed 500 makes EnsureResponseWasSuccessful throw; a completed 200 returns
            // normally.
            Assert.ThrowsAny<Exception>(() => client.EnsureResponseWasSuccessful(request, failed));
            client.EnsureResponseWasSuccessful(request, new RestResponse { StatusCode = HttpStatusCode.OK, ResponseStatus = ResponseStatus.Completed });
        }
    }
}
