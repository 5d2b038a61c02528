/*
 * Keeps the shared AppSession and each player's stored profile in step with the backend's replies
 * and with player data pushed from the page, then publishes messenger messages so screens refresh.
 * AppStart fills URLs and menus and decides whether the session is still signed in. SignIn,
 * ReSignIn and the Update methods feed player data through ApplyPlayer and then SaveAll, while the
 * sign-out paths go through EndSession. Messages are always published after the session is saved,
 * so subscribers read the new state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Models;
using Zaldevo.Core.Proxy;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Keeps AppSession and the stored profile in step with the backend and tells the subscribers.
    /// </summary>
    public class ManageAppService : IManageAppService
    {
        private readonly AppProxy _appProxy;
        private readonly LoginProxy _loginProxy;
        private readonly IUserProfileService _profiles;
        private readonly ISettings _settings;
        private readonly IMvxMessenger _messenger;
        private readonly IPropertyReader _propertyReader;

        public ManageAppService(AppProxy appProxy, LoginProxy loginProxy,
            IUserProfileService profiles, ISettings settings, IMvxMessenger messenger, IPropertyReader propertyReader)
        {
            _appProxy = appProxy;
            _loginProxy = loginProxy;
            _profiles = profiles;
            _settings = settings;
            _messenger = messenger;
            _propertyReader = propertyReader;
        }

        public bool IsAuthenticated => AppSession.IsAuthenticated;

        public async Task<AppStartResult> AppStart()
        {
            var res = await _appProxy.Start(_propertyReader.GetAppId(), _propertyReader.GetBundleVersion()).ConfigureAwait(false);
            // A failed reply is returned unchanged so the caller can show its message, and the
            // session is left as it was; a null reply becomes a result carrying a message.
            if (res == null || !res.IsOK())
                return res ?? new AppStartResult { Message = "Empty app start reply." };

            var data = AppSession.Data;
            data.Urls = res.Urls;
            // Prefers the reply's own hub URL and falls back to the one inside Urls.
            data.HubUrl = res.HubUrl ?? res.Urls?.Hub;
            data.HeaderDefinition = res.HeaderDefinition;
            data.FooterDefinition = res.FooterDefinition;
            data.MenuDefinition = res.MenuDefinition;

            // ApplyPlayer runs first because SaveAll reaches the profile through the secure id
            // that ApplyPlayer may have just set.
            if (res.PlayerInfo != null && res.PlayerInfo.IsSignedIn)
            {
                ApplyPlayer(res.PlayerInfo);
                SaveAll();
            }
            else if (!string.IsNullOrEmpty(data.Token))
            {
                // The app still held a session that the backend no longer knows.
                EndSession();
                _messenger.Publish(new UserSignOutRequestedMessage(this, new MvxLanguageBinder("", "").GetText("Msg_AutoSingOut")));
            }
            else
            {
                // With no player and no held token, only the URLs and menus just set are stored.
                AppSession.Save(_settings);
            }

            // Runs only for an OK reply, and a bundle version that is not a whole number skips the
            // check. With bundle 41, LatestBuild 42 and a download URL, NewVersionMessage is
            // published.
            if (int.TryParse(_propertyReader.GetBundleVersion(), out var build) && res.LatestBuild > build && !string.IsNullOrEmpty(res.DownloadUrl))
                _messenger.Publish(new NewVersionMessage(res.DownloadUrl, this));
            return res;
        }

        public async Task<SignInResult> SignIn(string username, string password)
        {
            bool ok;
            try
            {
                // Login is a blocking call, so it runs on the thread pool. Only ProxyException
                // becomes a failed result; other exceptions reach the caller.
                ok = await Task.Run(() => _loginProxy.Login(username, password)).ConfigureAwait(false);
            }
            catch (ProxyException pe)
            {
                return SignInResult.Failed(pe.Message);
            }
            if (!ok)
                return SignInResult.Failed(new MvxLanguageBinder("", "").GetText("Error_Ooops"));

            // Login returns only a flag, so the player is fetched by ReSignIn with no token; an
            // error here is not caught and leaves the session unchanged.
            var player = await _loginProxy.ReSignIn(null).ConfigureAwait(false);
            // A fresh sign-in always restarts the sign-on time.
            AppSession.Data.SignOnTime = DateTime.Now;
            ApplyPlayer(player);
            SaveAll();
            _messenger.Publish(new UserSignInMessage(this, player.Token));
            _messenger.Publish(new UserInfoUpdatedMessage(this));
            _messenger.Publish(new UserAccountUpdatedMessage(this));
            return SignInResult.Success(player);
        }

        public async Task<SignInResult> ReSignIn(string token = null)
        {
            PlayerInfo player;
            try
            {
                player = await _loginProxy.ReSignIn(token).ConfigureAwait(false);
            }
            catch (ProxyException pe) when (pe.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Only a 401 is handled here, and other errors reach the caller. The session is
                // ended and the sign-out request sent only if one was held, so a second 401 in a
                // row publishes nothing.
                if (AppSession.IsAuthenticated || !string.IsNullOrEmpty(AppSession.Data.Token))
                {
                    EndSession();
                    _messenger.Publish(new UserSignOutRequestedMessage(this, new MvxLanguageBinder("", "").GetText("Msg_AutoSingOut")));
                }
                return SignInResult.Failed(pe.Message);
            }
            // Keeps the original sign-on time across silent re-sign-ins.
            AppSession.Data.SignOnTime = AppSession.Data.SignOnTime ?? DateTime.Now;
            ApplyPlayer(player);
            SaveAll();
            _messenger.Publish(new UserInfoUpdatedMessage(this));
            _messenger.Publish(new UserAccountUpdatedMessage(this));
            return SignInResult.Success(player);
        }

        public async Task SignOut()
        {
            try
            {
                await _loginProxy.SignOut().ConfigureAwait(false);
            }
            catch (ProxyException)
            {
                // The backend had already ended the session.
            }
            // The local session ends even when the backend call failed with a ProxyException; any
            // other exception skips this step.
            EndSession();
            _messenger.Publish(new UserSignOutMessage(this));
        }

        public async Task<HubFeed> GetFeed()
        {
            var feed = await _appProxy.Feed().ConfigureAwait(false);
            // A null feed is stored as well, clearing the previous one, while the counts keep
            // their old values.
            AppSession.Data.HubFeed = feed;
            if (feed != null)
            {
                AppSession.Data.Notifications = feed.Notifications;
                AppSession.Data.NotificationCount = feed.NotificationCount;
            }
            AppSession.Save(_settings);
            _messenger.Publish(new NotificationCountChangedMessage(this));
            return feed;
        }

        public IList<NavigationMenuItemDto> GetHeaderMenu()
        {
            return AppSession.Data?.HeaderDefinition;
        }

        public IList<NavigationMenuItemDto> GetAppMenu()
        {
            // A player-specific menu wins over the general one from app start.
            return AppSession.Data?.PlayerMenuDefinition ?? AppSession.Data?.MenuDefinition;
        }

        /// <summary>
        /// Player data from the page. A page that reports no signed-in player ends the app's session.
        /// </summary>
        public void UpdatePlayerInfo(PlayerInfo playerInfo)
        {
            if (playerInfo == null)
                return;
            if (!playerInfo.IsSignedIn)
            {
                // If the page reports no player while none is signed in, nothing changes and
                // nothing is published.
                if (AppSession.IsAuthenticated)
                {
                    EndSession();
                    _messenger.Publish(new UserSignOutMessage(this));
                }
                return;
            }
            ApplyPlayer(playerInfo);
            SaveAll();
            _messenger.Publish(new UserInfoUpdatedMessage(this));
            _messenger.Publish(new UserAccountUpdatedMessage(this));
        }

        public void UpdateAccounts(AccountDetailItemDto primaryAccount, List<AccountGroup> accounts)
        {
            // Null arguments keep the stored values, but the save and both messages still happen.
            if (primaryAccount != null)
                AppSession.Data.PrimaryAccount = primaryAccount;
            if (accounts != null)
                AppSession.Data.Accounts = accounts;
            SaveAll();
            _messenger.Publish(new UserAccountUpdatedMessage(this));
            _messenger.Publish(new UserInfoUpdatedMessage(this));
        }

        public void UpdateNotification(int count)
        {
            AppSession.Data.NotificationCount = count;
            // Saves the session only; the profile is not rewritten for a count change.
            AppSession.Save(_settings);
            _messenger.Publish(new NotificationCountChangedMessage(this));
        }

        public void UpdateBonuses(IList<Bonus> bonuses)
        {
            AppSession.Data.Bonuses = bonuses;
            SaveAll();
            _messenger.Publish(new UserInfoUpdatedMessage(this));
        }

        /// <summary>
        /// Takes the player into the session; values the player lacks keep the session's.
        /// </summary>
        private void ApplyPlayer(PlayerInfo player)
        {
            var data = AppSession.Data;
            // Empty or null values keep the session's own. IsMarketingConsent is a plain flag and
            // is always overwritten, and the session is marked signed in whatever was supplied.
            if (!string.IsNullOrEmpty(player.SecureId))
                data.SecureId = player.SecureId;
            if (!string.IsNullOrEmpty(player.Token))
                data.Token = player.Token;
            if (player.NickName != null)
                data.NickName = player.NickName;
            if (player.PrimaryAccount != null)
                data.PrimaryAccount = player.PrimaryAccount;
            if (player.Accounts != null)
                data.Accounts = player.Accounts;
            if (player.Bonuses != null)
                data.Bonuses = player.Bonuses;
            data.IsMarketingConsent = player.IsMarketingConsent;
            AppSession.IsAuthenticated = true;
        }

        /// <summary>
        /// Stores the session and copies its player data into the player's profile.
        /// </summary>
        private void SaveAll()
        {
            // Without a secure id there is no profile to update, so only the session is stored.
            if (AppSession.HasSecureId)
            {
                var profile = _profiles.Load(AppSession.SecureId);
                AppSession.Data.CopyToUserProfile(profile);
                _profiles.Save(profile, AppSession.SecureId);
            }
            AppSession.Save(_settings);
        }

        /// <summary>
        /// Forgets the session; SecureId stays so the player's profile and subscriptions can be reached.
        /// </summary>
        private void EndSession()
        {
            var data = AppSession.Data;
            AppSession.IsAuthenticated = false;
            data.Token = null;
            data.SignOnTime = null;
            data.NotificationCount = 0;
            data.Notifications = null;
            data.HubFeed = null;
            // Everything is cleared before the single save, so the stored session changes once,
            // straight to the fully ended state.
            data.ClearSession();
            AppSession.Save(_settings);
        }
    }
}
