/*
 * Drives a navigation drawer. It builds the main menu from the app service and the footer from
 * session data, and it shows the signed-in user's nickname, primary balance, first bonus, session
 * duration and support phone numbers. Most displayed values are read live from AppSession.Data on
 * every get. Because of that, the class keeps little state of its own and instead raises
 * property-changed notifications when messenger messages arrive: app started, sign-in, sign-out,
 * user info updates and account updates. A one-second timer re-raises the session clock. Account
 * rows are rebuilt from session data and merged into the existing collection so that expanded rows
 * stay expanded.
 */
using Zaldevo.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Main;
using Zaldevo.Core.ViewModels.Settings;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Timers;

namespace Zaldevo.Core.ViewModels.Menu
{
    /// <summary>
    /// Menu selections close the drawer and then hand off to MenuHelper.ExecuteMenu; any exception
    /// is logged and shown as one localized error text.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IManageAppService _manageAppService;
        private IMvxMessenger _messenger;
        private readonly IMvxLog _log;
        private readonly IPropertyReader _propertyReader;
        /// <summary>
        /// The subscription tokens are kept in fields because an MvvmCross messenger subscription
        /// ends once its token is garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken _userInfoToken;
        private MvxSubscriptionToken _userAccountToken;
        private readonly MvxSubscriptionToken _userSignInToken;
        private readonly MvxSubscriptionToken _appStartedToken;
        private readonly MvxSubscriptionToken _signoutToken;
        private Timer _updatetime;
        private IPhoneApi _phoneApi;
        private ILogService _logservice;
        /// <summary>
        /// Static, so it is shared by all instances; each constructor call adds one, which makes it
        /// a count of instances created in the process.
        /// </summary>
        public static int ID;
        private MvxObservableCollection<AccountViewModel> _accounts;

        public MvxObservableCollection<AccountViewModel> Accounts
        {
            get
            {
                return _accounts;
            }
            set
            {
                _accounts = value;

            }
        }

        public IMvxAsyncCommand ShowHomeCommand { get; private set; }
        public IMvxAsyncCommand ShowSettingsCommand { get; private set; }
        
        public IMvxAsyncCommand<BasicMenuItemViewModel> SelectItemCommand { get; private set; }
        public IMvxAsyncCommand<MenuItemViewModel> SelectGroupCommand { get; private set; }//groupcommand
        public MvxCommand DepositCommand { get; }
        public MvxCommand Paymentcommand { get; }
        public MvxAsyncCommand<string> SupportPhoneCommand { get; set; }

        private MvxInteraction _closeDrawer = new MvxInteraction();
        public IMvxInteraction CloseDrawer => _closeDrawer;

        protected bool _accountDetailOpened = false;
        /// <summary>
        /// The getter ANDs the stored flag with IsPlayerInfoVisible, so a stored true still reads
        /// false while nobody is authenticated.
        /// </summary>
        public bool AccountDetailOpened
        {
            get
            {
                return _accountDetailOpened && IsPlayerInfoVisible;
            }
            set
            {
                _accountDetailOpened = value;
                RaisePropertyChanged(() => AccountDetailOpened);
            }
        }


        protected IList<MenuItemViewModel> _menu = new List<MenuItemViewModel>();
        /// <summary>
        /// The getter passes the stored list through MenuHelper.Filter with the current
        /// authentication flag on every read. A sign-in therefore only has to raise a change for
        /// the visible menu to be recomputed, without rebuilding the list.
        /// </summary>
        public IList<MenuItemViewModel> Menu
        {
            get
            {
                return MenuHelper.Filter(_menu, _manageAppService.IsAuthenticated);
            }
            set
            {
                _menu = value;
                RaisePropertyChanged(() => Menu);
            }
        }

        protected IList<MenuItemViewModel> _footer = new List<MenuItemViewModel>();
        public IList<MenuItemViewModel> FooterMenu
        {
            get
            {
                return _footer;
            }
            set
            {
                _footer = value;
                RaisePropertyChanged(() => FooterMenu);
            }
        }

        public string UserName => AppSession.Data.NickName;
        /// <summary>
        /// The `is object` test is a null check, so Value reads zero and Currency reads empty when
        /// the session has no primary account.
        /// </summary>
        public decimal Value => AppSession.Data.PrimaryAccount is object ? AppSession.Data.PrimaryAccount.Value : decimal.Zero;
        public string Currency => AppSession.Data.PrimaryAccount is object ? AppSession.Data.PrimaryAccount.Currency : string.Empty;
        public bool IsPlayerInfoVisible => _manageAppService.IsAuthenticated;
        public bool IsAuthenticated
        {
            get
            {
                return _manageAppService.IsAuthenticated;
            }
        }
        public bool IsAccountVisible => AppSession.IsAccountVisible;
        
        bool _isBonusvisible = true;
        public bool IsBonusVisible
        {
            get { return _isBonusvisible; }
            set { 
                _isBonusvisible = value;
                RaisePropertyChanged(() => IsBonusVisible);
            }
        }
        public string Version => _propertyReader.GetAppVersion();
        /// <summary>
        /// Formats the time elapsed since SignOnTime using the TimeSpan Hours component, which
        /// drops whole days: a session of 26h 5m 3s shows "02:05:03". Without a sign-on time it
        /// returns the unpadded "0:0:0".
        /// </summary>
        public string SignOnTimeFormat
        {
            get
            {
                if (AppSession.Data.SignOnTime is DateTime t)
                {
                    TimeSpan ts = DateTime.Now - t;
                    return String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                }
                else
                    return "0:0:0";
            }
        }
        public string Current
        {
            get
            {
                // Only the first bonus in the session is shown. With ValuePercent 50 and ValueText
                // "10 EUR" the result is "50% (10 EUR)". It is empty when there are no bonuses or
                // the text is empty.
                Bonus _bonus = AppSession.Data.Bonuses?.FirstOrDefault();
                if (_bonus != null && !String.IsNullOrEmpty(_bonus.ValueText))
                {
                    return string.Format("{0}% ({1})", _bonus.ValuePercent, _bonus.ValueText);
                }
                else
                    return string.Empty;
            }
        }

        public int Percentage
        {
            get
            {
                Bonus _bonus = AppSession.Data.Bonuses?.FirstOrDefault();
               
                if (_bonus != null)
                {
                    
                    // If ProgressBarPercent holds a fraction, the cast drops it, so 67.9 becomes
                    // 67.
                    return (int)_bonus.ProgressBarPercent;
                }
                else
                    return 0;
            }
        }

        public string Total
        {
            get
            {
                Bonus _bonus = AppSession.Data.Bonuses?.FirstOrDefault();
               
                if (_bonus != null)
                {
                    return _bonus.MaxValueText;
                }
                else
                    return string.Empty;
            }
        }

        public string Days
        {
            get
            {
                Bonus _bonus = AppSession.Data.Bonuses?.FirstOrDefault();
               
                if (_bonus != null)
                {
                    return _bonus.RemainingText;
                }
                else
                    return string.Empty;
            }
        }

        public string Prize
        {
            get
            {
                Bonus _bonus = AppSession.Data.Bonuses?.FirstOrDefault();
              
                if (_bonus != null)
                {
                    return _bonus.RewardText;
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Shows only the Host part of the stored support URI, not the full string. OnSupportPhone
        /// dials the full URI.
        /// </summary>
        public string SupportPhoneText
        {
            get
            {
                var phone = AppSession.Data.Urls?.SupportPhone;

                if (phone is object)
                {
                    Uri uri = new Uri(phone);
                    return uri.Host;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string SupportPhone2Text
        {
            get
            {
                var phone = AppSession.Data.Urls?.SupportPhone2;

                if (phone is object)
                {
                    Uri uri = new Uri(phone);
                    // The leading ", " lets the view put this text directly after
                    // SupportPhoneText. It returns empty when there is no second number, so no
                    // stray comma appears.
                    return ", " + uri.Host;
                }
                else
                {
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// Wires the commands, subscribes to the five session messages and starts the clock timer,
        /// so the clock ticks from construction onwards, before Initialize runs.
        /// </summary>
        public MenuViewModel(IMvxNavigationService navigationService, 
            IManageAppService manageAppService, 
            IMvxMessenger messenger, 
            IMvxLog log,
            IPropertyReader propertyReader,
            IPhoneApi phoneApi,
            ILogService logservice)
        {
            ID++;
            _navigationService = navigationService;
            _manageAppService = manageAppService;
            ShowHomeCommand = new MvxAsyncCommand(NavigateToHomeAsync);
            ShowSettingsCommand = new MvxAsyncCommand(NavigateToSettingsAsync);
            
            SelectItemCommand = new MvxAsyncCommand<BasicMenuItemViewModel>(OnMenuSelectItem);
            SelectGroupCommand = new MvxAsyncCommand<MenuItemViewModel>(OnMenuSelectGroup);
            SupportPhoneCommand = new MvxAsyncCommand<string>(OnSupportPhone);
            DepositCommand = new MvxCommand(OnDeposit);
            Paymentcommand = new MvxCommand(OnPayment);
            _messenger = messenger;
            _log = log;
            _logservice = logservice;
           _propertyReader = propertyReader;
            // Weak references mean the messenger does not keep this view model alive through these
            // handlers.
            _userInfoToken = messenger.Subscribe<UserInfoUpdatedMessage>(OnUpdate, MvxReference.Weak);
            _userAccountToken = messenger.Subscribe<UserAccountUpdatedMessage>(OnAccountUpdate, MvxReference.Weak);
            _userSignInToken = messenger.Subscribe<UserSignInMessage>(OnUserLogin, MvxReference.Weak);
            _appStartedToken = messenger.Subscribe<AppStartedMessage>(OnAppStarted, MvxReference.Weak);
            _signoutToken = messenger.Subscribe<UserSignOutMessage>(OnSignOut, MvxReference.Weak);
            _updatetime = new Timer();
            // 1000 ms matches the one-second resolution of SignOnTimeFormat. The Elapsed event of
            // System.Timers.Timer runs on a thread-pool thread.
            _updatetime.Interval = 1000;
            _updatetime.Elapsed += Tictoc_Elapsed;
            _updatetime.Start();
            _phoneApi = phoneApi;
        }

        private void Tictoc_Elapsed(object sender, ElapsedEventArgs e)
        {
            RaisePropertyChanged(() => SignOnTimeFormat);
        }

        /// <summary>
        /// Builds the main menu and the footer from whatever the session holds at navigation time.
        /// OnAppStarted repeats the same two steps once startup data is in.
        /// </summary>
        public override Task Initialize()
        {
            _log.Info("MenuViewModelV2", "Initialize");
            RefreshMenu();

            FooterMenu = MenuHelper.CreateMenu(AppSession.Data.FooterDefinition, null);
            return base.Initialize();
        }
        

        private Task NavigateToHomeAsync()
        {
            return _navigationService.Navigate<MainViewModel>();
        }

        private async Task NavigateToSettingsAsync()
        {
            try
            {
                await _navigationService.Navigate<LocalSettingsViewModel>();
            }
            catch (Exception e)
            {
                _log.Error(e.ToString());
            }
        }

        /// <summary>
        /// The tag picks the number to call: "1" uses SupportPhone and "2" uses SupportPhone2. Any
        /// other tag, or a missing URL, does nothing.
        /// </summary>
        private async Task OnSupportPhone(string tag)
        {
            if ("1".Equals(tag, StringComparison.InvariantCultureIgnoreCase))
            {
                if (AppSession.Data.Urls?.SupportPhone is object)
                    _phoneApi.Call(AppSession.Data.Urls.SupportPhone);
            }
            else if ("2".Equals(tag, StringComparison.InvariantCultureIgnoreCase))
            {
                if (AppSession.Data.Urls?.SupportPhone2 is object)
                    _phoneApi.Call(AppSession.Data.Urls.SupportPhone2);
            }

        }

        /// <summary>
        /// The drawer is closed before the menu action runs. If the action throws, the user sees
        /// the localized "Error_Ooops" text and the exception goes to the log service.
        /// </summary>
        private async Task OnMenuSelectGroup(MenuItemViewModel obj)
        {
            try
            {
                _closeDrawer.Raise();
                await MenuHelper.ExecuteMenu(obj, _navigationService, _manageAppService, _messenger, _phoneApi);
            }
            catch (Exception e)
            {
                this._errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                _logservice.Error(e);
            }

        }

        private async Task OnMenuSelectItem(BasicMenuItemViewModel obj)
        {
            
            try
            {
                _closeDrawer.Raise();
                await MenuHelper.ExecuteMenu(obj, _navigationService, _manageAppService, _messenger, _phoneApi);
            }
            catch (Exception e)
            {
                this._errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                _logservice.Error(e);
            }
        }
        
        /// <summary>
        /// Besides rebuilding the menu and footer, it raises both support phone texts, because
        /// their getters read session URLs that may have changed at startup.
        /// </summary>
        private void OnAppStarted(AppStartedMessage obj)
        {
            RefreshMenu();

            FooterMenu = MenuHelper.CreateMenu(AppSession.Data.FooterDefinition, null);
            RaisePropertyChanged(() => SupportPhoneText);
            RaisePropertyChanged(() => SupportPhone2Text);
        }
    
        /// <summary>
        /// RefreshAccount may create a new Accounts collection, so Accounts is raised afterwards so
        /// that bindings pick up either a new instance or the merged contents.
        /// </summary>
        private void OnAccountUpdate(UserAccountUpdatedMessage obj)
        {
            try
            {
                RefreshAccount();
                RaisePropertyChanged(() => Accounts);
            }
            catch (Exception e)
            {
                _log.Error(e.ToString());
            }
            
        }

        /// <summary>
        /// All of these getters read AppSession.Data directly, so raising them is enough to show
        /// the updated nickname, balance and bonus values.
        /// </summary>
        private void OnUpdate(UserInfoUpdatedMessage obj)
        {
            try
            {
                RaisePropertyChanged(() => UserName);
                RaisePropertyChanged(() => Value);
                RaisePropertyChanged(() => Currency);
                RaisePropertyChanged(() => Current);
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => Percentage);
                RaisePropertyChanged(() => Days);
                RaisePropertyChanged(() => Prize);
                RaisePropertyChanged(() => IsAuthenticated);
            }
            catch (Exception e)
            {
                _log.Error(e.ToString());
            }
        }
        /// <summary>
        /// The menu list itself is not rebuilt here; raising Menu makes its getter re-filter the
        /// stored list with the new authentication flag.
        /// </summary>
        public void OnUserLogin(UserSignInMessage loginMessage)
        {
            FooterMenu = MenuHelper.CreateMenu(AppSession.Data.FooterDefinition, null);
            RaisePropertyChanged(() => IsPlayerInfoVisible);
            RaisePropertyChanged(() => AccountDetailOpened);
            RaisePropertyChanged(() => Menu);
        }
        /// <summary>
        /// Accounts are refreshed first, and the detail flag is cleared so it stays closed after
        /// the next sign-in. RaiseAllPropertiesChanged then makes every binding re-read the
        /// signed-out state.
        /// </summary>
        public void OnSignOut(UserSignOutMessage sout)
        {
            RefreshAccount();
            AccountDetailOpened = false;
           RaiseAllPropertiesChanged();
        }
        
        
        #region CustomSideItems

        /// <summary>
        /// Opens the withdraw URL in MainViewModel. When the session has no Withdraw URL, nothing
        /// happens and the drawer stays open.
        /// </summary>
        private void OnPayment()
        {
            if (AppSession.Data.Urls?.Withdraw is object)
            {
                _closeDrawer.Raise();
                _navigationService.Navigate<MainViewModel,MainViewModelNavParam>(new MainViewModelNavParam {Url = AppSession.Data.Urls?.Withdraw});
            }
        }

        /// <summary>
        /// Same flow as OnPayment, but it uses the Deposit URL.
        /// </summary>
        private void OnDeposit()
        {
            if (AppSession.Data.Urls?.Deposit is object)
            {
                _closeDrawer.Raise();
                _navigationService.Navigate<MainViewModel, MainViewModelNavParam>(new MainViewModelNavParam { Url = AppSession.Data.Urls?.Deposit });
            }
        }

        #endregion


        /// <summary>
        /// A public entry point for running a menu item. Unlike the select commands, it does not
        /// close the drawer first, but it handles errors the same way.
        /// </summary>
        public async Task NavigateToMenu(MenuItemViewModel obj)
        {
            try
            {
                await MenuHelper.ExecuteMenu(obj, _navigationService, _manageAppService, _messenger, _phoneApi);
            }
            catch (Exception e)
            {
                _errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                _logservice.Error(e);
            }
        }


        /// <summary>
        /// A null menu from the app service leaves the previously built Menu in place.
        /// </summary>
        private void RefreshMenu()
        {
            var casinoMenu = _manageAppService.GetAppMenu();
            if (casinoMenu != null)
            {
                Menu = MenuHelper.CreateMenu(casinoMenu, _log);
            }
        }
        /// <summary>
        /// Makes sure Accounts always exists, even when the session has no accounts. If the session
        /// list is null, the existing rows are left unchanged. Any account whose
        /// AccountViewModel.Create throws is logged and skipped, so the shown list can be shorter
        /// than the session's.
        /// </summary>
        private void RefreshAccount()
        {
            var casinoAccounts = AppSession.Data.Accounts;
            if (Accounts == null)
            {
                Accounts = new MvxObservableCollection<AccountViewModel>();
            }
            if (casinoAccounts != null)
            {
                var mu = new MvxObservableCollection<AccountViewModel>();

                foreach (var account in casinoAccounts)
                {
                    try
                    {
                        var m = AccountViewModel.Create(account);
                        mu.Add(m);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Cant create account item");
                        _log.Error(ex.ToString());
                    }
                }
               DoMerge(Accounts,mu);
            }
        }

        /// <summary>
        /// Copies Expanded from an old row to the new row with the same Title; if titles repeat,
        /// the first old match wins. For example, an expanded old "Main" row makes the new "Main"
        /// row expanded, while new titles keep their default. SwitchTo then replaces the contents
        /// of the existing collection, so bound views keep the same instance.
        /// </summary>
        private void DoMerge(MvxObservableCollection<AccountViewModel> accounts,MvxObservableCollection<AccountViewModel> mu)
        {
            foreach (var m in mu)
            {
                var n = accounts.FirstOrDefault(x => x.Title.Equals(m.Title));
                if (n != null)
                {
                    m.Expanded = n.Expanded;
                }
            }
                accounts.SwitchTo(mu);
        }

        /// <summary>
        /// Flips the session-wide visibility flag and updates this view's binding. It then
        /// publishes the new value so other subscribers can follow the same state.
        /// </summary>
        public void ToggleAccountVisibility()
        {
            AppSession.IsAccountVisible = !AppSession.IsAccountVisible;
            RaisePropertyChanged(() => IsAccountVisible);
            _messenger.Publish(new ToggleAccountVisibilityMessage(this, AppSession.IsAccountVisible));
        }
    }
}
