/*
 * Hosts the layout that holds the header menu, user button and content area, and keeps them in
 * step with the app session through messenger subscriptions made in the constructor. Initialize
 * loads the saved session and starts the API when it has not yet been started. A successful start
 * publishes AppStartedMessage, which this class also handles to rebuild the menu, set the hub URL
 * and announce user info. Sign-in, sign-out, account and notification messages refresh bound
 * properties or raise interactions the view listens to. A URL passed at navigation is held by
 * Prepare and opened by ViewAppeared once the view shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Polly;
using Zaldevo.Core.Service;

namespace Zaldevo.Core.ViewModels.Main
{
    /// <summary>
    /// A non-null instance passed at navigation marks a URL to open once the view appears.
    /// </summary>
    public class MainContainerViewModelNavParam
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// Parent ViewModel for layout with menu and cotnent
    /// </summary>
    public class MainContainerViewModel : BaseViewModel<MainContainerViewModelNavParam>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IManageAppService _manageAppService;
        private readonly IMvxMessenger _messenger;
        private readonly ISettings _settings;
        private readonly IMvxLog _log;

        /// <summary>
        /// The tokens are kept in fields because the MvvmCross messenger holds subscriptions weakly
        /// by default, so a dropped token lets its subscription be collected.
        /// </summary>
        private MvxSubscriptionToken _apistarttoken;
        private MvxSubscriptionToken _onupdatetoken;
        private MvxSubscriptionToken _userAccountToken;
        private MvxSubscriptionToken _onsignout;
        private MvxSubscriptionToken _onsignin;
        private MvxSubscriptionToken _notificationCountToken;
        private IUserProfileService _userProfileService;
        private INotificationService _notificationService;
        private ILogService _logservice;
        private MvxSubscriptionToken _signOutRequested;

        public IMvxAsyncCommand ShowMenuCommand { get; private set; }
        public IMvxAsyncCommand ShowUserPanel { get; private set; }
        public IMvxAsyncCommand<string> GoHomeCommand { get; }
        public IMvxAsyncCommand GoToSettingsCommand { get; private set; }
        public MvxAsyncCommand SignOutCommand { get; set; }

        /// <summary>
        /// These are the interactions the view subscribes to: sign-out confirmation text, menu
        /// button refresh, the subscription prompt and opening the right drawer.
        /// </summary>
        private MvxInteraction<string> _signOutDialogInteract = new MvxInteraction<string>();
        private MvxInteraction _menuButtons = new MvxInteraction();
        private MvxInteraction _subscribeInteract = new MvxInteraction();
        private MvxInteraction _rightDrawerInteract = new MvxInteraction();
        protected IList<Menu.MenuItemViewModel> _headermenu = new List<Menu.MenuItemViewModel>();

        public MainContainerViewModel(IMvxNavigationService navigationService, IManageAppService manageAppService,
            IMvxMessenger messenger, IMvxLog log, ISettings settings, IUserProfileService up, INotificationService ns,
            ILogService logService)
        {
            _navigationService = navigationService;
            _manageAppService = manageAppService;
            _messenger = messenger;
            _settings = settings;
            _log = log;
            ShowMenuCommand = new MvxAsyncCommand(NavigateToMenuAsync);
            ShowUserPanel = new MvxAsyncCommand(NavigateToUserPanelAsync);
            GoHomeCommand = new MvxAsyncCommand<string>(GoHomeAsync);
            GoToSettingsCommand = new MvxAsyncCommand(GoToSettingsAsync);
            // Subscribing in the constructor means this instance also receives messages published
            // during its own Initialize, such as the AppStartedMessage from StartApi.
            _apistarttoken = messenger.Subscribe<AppStartedMessage>(OnAppStarted);
            _onupdatetoken = messenger.Subscribe<UserInfoUpdatedMessage>(OnUpdate);
            _userAccountToken = messenger.Subscribe<UserAccountUpdatedMessage>(OnAccountUpdate);
            _signOutRequested = messenger.Subscribe<UserSignOutRequestedMessage>(OnSignOutRequested);
            SignOutCommand = new MvxAsyncCommand(SignOutAsync);
            _onsignout = messenger.Subscribe<UserSignOutMessage>(OnSignOut);
            _onsignin = messenger.Subscribe<UserSignInMessage>(OnSignIn);
            _notificationCountToken = messenger.Subscribe<NotificationCountChangedMessage>(OnNotificationCountChange);
            _userProfileService = up;
            _notificationService = ns;
            _logservice = logService;
        }

        private async Task SignOutAsync(CancellationToken arg)
        {
            _manageAppService.SignOut();
        }

        private void OnSignOutRequested(UserSignOutRequestedMessage obj)
        {
            // Passes the request's text to the view through SignOutDialogInteract.
            _signOutDialogInteract.Raise(obj.Message);
        }

        public IMvxInteraction<string> SignOutDialogInteract => _signOutDialogInteract;

        private void OnNotificationCountChange(NotificationCountChangedMessage obj)
        {
            RaisePropertyChanged(() => NotificationCount);
        }

        private void OnAccountUpdate(UserAccountUpdatedMessage obj)
        {
            RaisePropertyChanged(() => UserButton);
            _menuButtons.Raise();
        }

        public IMvxInteraction RefreshMenuButtons => _menuButtons;
        public IMvxInteraction SubscribeInteract => _subscribeInteract;

        public IMvxInteraction RightDrawerInteract => _rightDrawerInteract;

        /// <summary>
        /// Both properties read IsAuthenticated from the app service on each get and store nothing;
        /// RaisePropertyChanged makes bindings re-read them.
        /// </summary>
        public bool IsPlayerInfoVisible
        {
            get
            {
                return _manageAppService.IsAuthenticated;
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                return _manageAppService.IsAuthenticated;
            }
        }

        public IList<Menu.MenuItemViewModel> HeaderMenu
        {
            get { return _headermenu; }
            set
            {
                _headermenu = value;
                RaisePropertyChanged("HeaderMenu");
            }
        }

        /// <summary>
        /// Null when signed out or when there is no primary account; otherwise the account's Value.
        /// </summary>
        public decimal? UserButton
        {
            get
            {
                if (AppSession.IsAuthenticated && AppSession.Data.PrimaryAccount != null)
                    return AppSession.Data.PrimaryAccount.Value;
                return null;
            }
        }

        public string UserButtonCurrency
        {
            get
            {
                if (AppSession.IsAuthenticated && AppSession.Data.PrimaryAccount != null)
                    return AppSession.Data.PrimaryAccount.Currency;
                return string.Empty;
            }
        }

        public int NotificationCount
        {
            get
            {
                // Read straight from the session; OnNotificationCountChange only re-announces it.
                if (AppSession.IsAuthenticated)
                    return AppSession.Data.NotificationCount;
                return 0;
            }
        }



        private ICommand _headerMenuCommand;

        public ICommand HeaderMenuCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                _headerMenuCommand = _headerMenuCommand ?? new MvxCommand<Menu.MenuItemViewModel>(DoHeaderMenuCommand);
                return _headerMenuCommand;
            }
        }

        public void DoHeaderMenuCommand(Menu.MenuItemViewModel vm)
        {
            // Dispatches by MenuActionType. BrowserNavigate opens MainViewModel at the item's URL,
            // Messages publishes ToggleNotificationMessage, and Settings opens local settings. Any
            // other type does nothing.
            if (vm.MenuActionType == Menu.MenuActionType.BrowserNavigate)
                _navigationService.Navigate<MainViewModel, MainViewModelNavParam>(new MainViewModelNavParam {Url = vm.Url});
            else if (vm.MenuActionType == Menu.MenuActionType.Messages)
            {
                _messenger.Publish(new ToggleNotificationMessage(this));
            }
            else if (vm.MenuActionType == Menu.MenuActionType.Settings)
            {
                _navigationService.Navigate<Settings.LocalSettingsViewModel>();
            }
        }

        public Dto.UserProfile UserProfile { get; set; }

        private ICommand _userCommand;

        public ICommand UserCommand
        {
            get
            {
                _userCommand = _userCommand ?? new MvxCommand<Menu.MenuItemViewModel>(DoUser);
                return _userCommand;
            }
        }

        public string HubUrl{ get; private set; }

        public void DoUser(Menu.MenuItemViewModel vm)
        {
            // Items that target NotAuthorized send the user to login; any other target opens the
            // right drawer.
            if (vm.Target == Menu.MenuTarget.NotAuthorized)
                _navigationService.Navigate<LoginModel>();
            else
            {
                _rightDrawerInteract.Raise();
            }
        }

        public override async Task Initialize()
        {
            _log.Info("MainContainerViewModel - Initialize");
            await base.Initialize();
            // ApiStarted is set only by a successful StartApi. Once the API is running, Initialize
            // skips loading and refreshes straight from the session.
            if (!AppSession.ApiStarted)
                try
                {
                    // Background activity is switched on here and off in finally, so the indicator
                    // clears on every outcome.
                    _messenger.Publish(new BackgroundActivityMessage(this) { IsActive = true });
                    AppSession.Load(_settings);
                    // A stored SecureId means a known user, whose profile is loaded and copied
                    // into the session before the API start.
                    if (!string.IsNullOrEmpty(AppSession.Data.SecureId))
                    {
                        UserProfile = _userProfileService.Load(AppSession.Data.SecureId);
                        AppSession.Data.CopyToSession(UserProfile);
                    }
                    // After ConfigureAwait(false), the rest of this method, finally included, may
                    // run off the UI thread.
                    await StartApi().ConfigureAwait(false);
                }
                catch (OfflineException of)
                {
                    // Offline and outage failures become network status messages, an outage
                    // carrying its URL. Other errors go to both logs.
                    _log.Error(of, "ApiStart");
                    _messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Offline, null));
                }

                catch (OutageException oe)
                {
                    _log.Error(oe, "ApiStart");
                    _messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Outage, oe.Url));
                }

                catch (Exception ex)
                {
                    _log.Error(ex, "ApiStart");
                    _logservice.Error(ex);
                }
                finally
                {
                    _messenger.Publish(new BackgroundActivityMessage(this) { IsActive = false });
                    // If the session reports it is restored, the menu, buttons, player panel and
                    // hub URL are refreshed from it here, whether or not the start succeeded.
                    if (AppSession.IsRestored)
                    {
                        RefreshMenu();
                        _menuButtons.Raise();
                        RaisePropertyChanged(() => IsPlayerInfoVisible);
                        HubUrl = AppSession.Data?.HubUrl;
                    }
                }
            else
            {
                RefreshMenu();
                _menuButtons.Raise();
                RaisePropertyChanged(() => IsPlayerInfoVisible);
                HubUrl = AppSession.Data?.HubUrl;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (!string.IsNullOrEmpty(AppSession.Data.SecureId))
            {
                UserProfile = _userProfileService.Load(AppSession.Data.SecureId);
                AppSession.Data.CopyToSession(UserProfile);
            }
            // The prompt shows only for an authenticated user who has not deferred it and whose
            // loaded profile is not yet subscribed; OnUpdate repeats this test.
            if (AppSession.IsAuthenticated && !AppSession.SubscribeLater && UserProfile != null && !UserProfile.IsSubscribed)
                _subscribeInteract.Raise();
            _menuButtons.Raise();
            // A URL held by Prepare is opened once and then cleared, so later appearances do not
            // repeat it. A null URL falls back to HubUrl in GoHomeAsync.
            if (_notif)
            {
                _notif = false;
                _log.Info("ViewAppeared - Notif execute");
                GoHomeCommand.ExecuteAsync(_url);
                _url = null;

            }
        }

        private async Task StartApi()
        {
            var res = await _manageAppService.AppStart();
            // IsOK decides success. On failure, only an ErrorMessage with the result text is
            // published and ApiStarted stays false.
            if (res.IsOK())
            {
                AppSession.ApiStarted = true;
                // Publishing AppStartedMessage runs OnAppStarted in this same instance, which
                // rebuilds the menu and sets HubUrl.
                _messenger.Publish(new AppStartedMessage(this, res));
                // A session already signed in on the server raises UserSignInMessage, so OnSignIn
                // loads the profile and ensures the subscription.
                if(res.PlayerInfo!=null && res.PlayerInfo.IsSignedIn)
                    _messenger.Publish(new UserSignInMessage(this,res.PlayerInfo.Token));
                IDictionary<string, string> properties = new Dictionary<string, string>();
                // PlayerToken is added only when player info is present; otherwise the event is
                // logged with no properties.
                if(res.PlayerInfo!=null)
                    properties.Add("PlayerToken",res.PlayerInfo.SecureId);
                _logservice.LogEvent("Apicall - AppStart",properties);
            }
            else
            {
                _messenger.Publish(new ErrorMessage(this, res.Message));
            }
        }

        public override void Prepare()
        {
            _log.Info("MainContainerViewModel - Prepare");
            base.Prepare();
        }

        private bool _notif = false;
        private string _url;
        /// <summary>
        /// In the MvvmCross lifecycle this runs before Initialize; a non-null parameter flags a
        /// pending URL for ViewAppeared.
        /// </summary>
        public override void Prepare(MainContainerViewModelNavParam parameter)
        {
            _log.Info("MainContainerViewModel - Prepare");
            if (parameter != null)
            {
                _notif = true;
                this._url = parameter.Url;
                _log.Info("Url> "+_url);
            }
        }
        private async Task GoHomeAsync(string url)
        {
            // A null or empty URL opens the hub page instead, using HubUrl as last set by a start
            // or restore.
            if (!string.IsNullOrEmpty(url))
            {
                await _navigationService.Navigate<MainViewModel, MainViewModelNavParam>(new MainViewModelNavParam{Url = url});

            }
            else
                await _navigationService.Navigate<MainViewModel, MainViewModelNavParam>(new MainViewModelNavParam { Url = this.HubUrl });
        }

        private async Task GoToSettingsAsync()
        {
            // The stored profile is marked subscribed and saved before navigating. Because
            // ViewAppeared reloads it, the prompt test no longer fires for this user.
            var up = _userProfileService.Load(AppSession.Data.SecureId);
            up.IsSubscribed = true;
            _userProfileService.Save(up, AppSession.Data.SecureId);
            await _navigationService.Navigate<Settings.LocalSettingsViewModel>();
        }

        private async Task NavigateToMenuAsync()
        {
            await _navigationService.Navigate<Menu.MenuViewModel>();
        }

        private async Task NavigateToUserPanelAsync()
        {
            await _navigationService.Navigate<Menu.UserViewModel>();
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            // The session is filled from the bundle before the base class processes it.
            AppSession.ReloadFromBundle(state);
            base.ReloadFromBundle(state);
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            AppSession.SaveStateToBundle(bundle);
            base.SaveStateToBundle(bundle);
        }

        private void OnAppStarted(AppStartedMessage obj)
        {
            RefreshMenu();
            _menuButtons.Raise();
            RaisePropertyChanged(() => IsPlayerInfoVisible);
            // Publishing UserInfoUpdatedMessage makes OnUpdate re-announce the user button, player
            // panel and notification count.
            _messenger.Publish(new UserInfoUpdatedMessage(this));
            // The hub URL comes from the start result and is then broadcast through
            // ChangeUrlMessage.
            HubUrl = obj.AppStartResult.Urls.Hub;
            _messenger.Publish<ChangeUrlMessage>(new ChangeUrlMessage(HubUrl, this));
        }

        private void OnUpdate(UserInfoUpdatedMessage obj)
        {
            // Exceptions are logged here rather than propagating back to the publisher.
            try
            {
                RaisePropertyChanged(() => UserButton);
                RaisePropertyChanged(() => IsPlayerInfoVisible);
                RaisePropertyChanged(() => NotificationCount);
                if (AppSession.IsAuthenticated && !AppSession.SubscribeLater && UserProfile != null && !UserProfile.IsSubscribed)
                    _subscribeInteract.Raise();
            } catch(Exception ec){
				_log.Error(ec.ToString());
            }
        }

        private void OnSignOut(UserSignOutMessage obj)
        {
            _menuButtons.Raise();
            // Unsubscribing runs on a background task. A failure raises the inherited error
            // interaction and is logged, while navigation to the hub goes ahead without waiting.
            Task.Run(() =>
            {
                try
                {
                    _notificationService.UnsubscribeAll();
                }
                catch (Exception e)
                {
                    _errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                    _logservice.Error(e);
                }
            });

            GoHomeAsync(null);
        }

        private void OnSignIn(UserSignInMessage obj)
        {
            if (!string.IsNullOrEmpty(AppSession.Data.SecureId))
            {
                UserProfile = _userProfileService.Load(AppSession.Data.SecureId);
                AppSession.Data.CopyToSession(UserProfile);
            }
            // Ensuring the subscription runs in the background, with the same error handling as
            // sign-out.
            Task.Run(() =>
            {
                try
                {
                    _userProfileService.EnsureSubscribed(AppSession.Data.SecureId);
                }
                catch (Exception e)
                {
                    _errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                    _logservice.Error(e);
                }
            });
        }

        private void RefreshMenu()
        {
            // A null header menu leaves the current HeaderMenu unchanged. Otherwise a new list is
            // assigned, which raises the change, and is then filled item by item.
            var hmenu = _manageAppService.GetHeaderMenu();
            if (hmenu != null)
            {
                HeaderMenu = new List<Menu.MenuItemViewModel>();
                foreach (var hmi in hmenu)
                {
                    try
                    {
                        // An item whose Create throws is logged and skipped, and a null result is
                        // skipped too, so one bad entry does not empty the menu.
                        var item = Menu.MenuItemViewModel.Create(hmi);
                        if(item!=null)
                            HeaderMenu.Add(item);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Cant create menu item");
                        _log.Error(ex.ToString());
                    }
                }
            }
        }
    }
}
