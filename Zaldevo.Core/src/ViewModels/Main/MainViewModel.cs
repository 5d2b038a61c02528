/*
 * Hosts the web page and connects it to the app's services. The Url property decides what the page
 * shows, and setting it also ensures the cookie channel. Messenger messages for sign-out, network
 * status, orientation, soft keyboard and notification toggles become Url changes, property
 * notifications or JavaScript events dispatched into the page. Page callbacks carrying player
 * data, accounts, bonuses and notification requests go to ManageAppService or the user profile
 * service, some only after EnsurePlayerId checks that the session matches the player. Offline and
 * outage failures are republished as NetworkStatusMessage, which OnNetworkStatus on this instance
 * handles. ReloadCommand runs a full AppStart until AppSession.ApiStarted becomes true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Polly;
using RestSharp;
using RestSharp.Authenticators;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Proxy;
using Zaldevo.Core.Service;

namespace Zaldevo.Core.ViewModels.Main
{
    using MvvmCross.Base;
    using MvvmCross.Localization;

    public class MainViewModel : BaseViewModel<MainViewModelNavParam>
    {        
        /// <summary>
        /// debug purpose - this should not be instantiated more than once 
        /// by splash screen whom will instantiate this 
        /// counter increse wrongfully, every time user navigatess to this screen
        /// but should not create new instance except it does
        /// </summary>
        public static int MID;
        private IMvxLog _log;
        private ILogService _logservice;
        private ISettings _settings;

        /// <summary>
        /// https://github.com/MvvmCross/MvvmCross/wiki/Messenger-(plugin)
        /// </summary>
        private MvxSubscriptionToken _toggleNotifToken;
        /// <summary>
        /// Every token is held in a field for the instance's lifetime. The MvvmCross messenger
        /// holds subscribers weakly by default, so a subscription ends once its token is collected.
        /// </summary>
        private MvxSubscriptionToken _softKeyboardNotifToken;
        private MvxSubscriptionToken _signoutToken;
        private MvxSubscriptionToken _offlineToken;
        private MvxSubscriptionToken _orientationChangedToken;

        /// <summary>
        /// Subscriptions start here, before Prepare or Initialize, so messages can arrive as soon
        /// as the instance exists. Handlers that call WebViewAdapter need the view to have assigned
        /// it by then.
        /// </summary>
        public MainViewModel(IMvxMessenger messenger,
            IManageAppService manageAppService,
            IMvxLog log,
            ISettings settings,
            IUserProfileService userProfileService,
            ILogService logService,
            ICookieHelper ch)
        {
            ManageAppService = manageAppService;
            CookieHelper = ch;
            Messenger = messenger;
            _log = log;
            _logservice = logService;
            MID++;

            _settings = settings;            

            _toggleNotifToken = Messenger.Subscribe<ToggleNotificationMessage>(OnToggleNotification);
            _softKeyboardNotifToken = Messenger.Subscribe<SoftKeyboardMessage>(OnSoftKeyboardNotification);
            _signoutToken = messenger.Subscribe<UserSignOutMessage>(OnSignOut);
            _offlineToken = messenger.Subscribe<NetworkStatusMessage>(OnNetworkStatus);
            _orientationChangedToken = messenger.Subscribe<OrientationChangedMessage>(OnOrientationChanged);
            _userProfileService = userProfileService;
            

            // The third argument allows concurrent executions, so page calls can overlap.
            // OnSetNotification serializes its own body through _lock, but OnGetNotification has
            // no such guard.
            SetNotificationCommand = new MvxAsyncCommand<LiveNotification>
                (OnSetNotification, null, true);

            GetNotificationCommand =  new MvxAsyncCommand<LiveNotification>
                (OnGetNotification, null, true);

            // With default settings, the command does not start a second OnReload while one is
            // still awaiting.
            ReloadCommand = new MvxAsyncCommand(OnReload);
        }

        public ICookieHelper CookieHelper { get; set; }

        public MvxAsyncCommand<LiveNotification> SetNotificationCommand { get; private set; }

        public MvxAsyncCommand<LiveNotification> GetNotificationCommand { get; private set; }

        public MvxAsyncCommand ReloadCommand { get; private set; }

        string _offmessage = string.Empty;

        public string OfflineMessage
        {
            get
            {
                return _offmessage;
            }

            set
            {
                _offmessage = value;
                RaisePropertyChanged(nameof(OfflineMessage));
            }
        }


        /// <summary>
        /// Computed from Offline with no backing field, so it raises no change notification of its
        /// own; OnNetworkStatus raises it explicitly.
        /// </summary>
        public bool ReloadMessageVisible
        {
            get
            {
                return Offline;
            }
        }

        private void OnSignOut(UserSignOutMessage obj)
        {           
            // Becomes null when Data or Urls is missing; the Url setter then skips the cookie
            // channel but still notifies.
            Url = AppSession.Data?.Urls?.Hub;
        }

        string _url = null;

        public string Url
        {
            get
            {
                return _url;
            }

            set
            {
                _url = value;

                // The value is stored first, and the cookie channel is ensured only for non-empty
                // values. An exception from the helper is only logged, so the change notification
                // is raised in every case, including for null.
                try
                {
                    if (!string.IsNullOrEmpty(value))
                        CookieHelper.EnsureChannel(value);
                }
                catch(Exception ex)
                {
                    _log.Error(ex.ToString());
                }

                RaisePropertyChanged(nameof(Url));
            }
        }

        /// <summary>
        /// some mechanics
        /// </summary>
        public ICommonWebViewAdapter WebViewAdapter { get; set; }

        /// <summary>
        /// some service class that does ... stuff here
        /// </summary>
        public IManageAppService ManageAppService { get; }

        /// <summary>
        /// scope, lifetime: singletonpertab
        /// </summary>
        public IMvxMessenger Messenger { get; }

        /// <summary>
        /// helps with synchronization of task calls
        /// </summary>
        private TaskSynchronizationScope _lock = new TaskSynchronizationScope();

        private IUserProfileService _userProfileService;

        /// <summary>
        /// indicates orientation change
        /// </summary>
        private MvxInteraction _orientationChanged = new MvxInteraction();
        public IMvxInteraction OrientationChanged => _orientationChanged;

        public async override Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// MvvmCross calls this overload before Prepare(parameter), so a parameter Url replaces the
        /// hub address set here. An empty HubUrl leaves Url unchanged.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            if (!string.IsNullOrEmpty(AppSession.Data.HubUrl))
                Url = AppSession.Data.HubUrl;
        }

        public override void Prepare(MainViewModelNavParam parameter)
        {
            // A null parameter or an empty Url logs nothing and keeps the Url chosen in Prepare().
            if (parameter != null && !string.IsNullOrEmpty(parameter.Url))
            {
                var navevent = new Dictionary<string, string>
                {
                    { "Url", parameter.Url }
                };

                _logservice.LogEvent("navigate", navevent);

                Url = parameter.Url;
            }
        }

        public override void ViewDisappearing()
        {
            WebViewAdapter.StopFullScreen();
            base.ViewDisappearing();
        }

        private void OnOrientationChanged(OrientationChangedMessage obj)
        {
            _orientationChanged.Raise();
        }

        /// <summary>
        /// finally , we receive player data, player data could be null
        /// but at least we receive it, hopefully its with proper id
        /// </summary>
        /// <param name="playerInfo"></param>
        public void OnSetPlayerData(PlayerInfo playerInfo)
        {
            // EnsurePlayerId does not catch failures from its re-sign-in branch, so they land
            // here. Offline and outage become NetworkStatusMessage publications; anything else
            // shows the generic error. Player info is still forwarded afterwards whenever it is
            // not null.
            try
            {
                // A null playerInfo gives a null id. If the session already holds an id, the
                // comparison then fails and a re-sign-in with the stored token starts.
                EnsurePlayerId(playerInfo?.SecureId,playerInfo);
            }
            catch (OfflineException oe)
            {
                _log.Error(oe, nameof(OnSetPlayerData));
                Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Offline, null));
            }
            catch (OutageException oe)
            {
                _log.Error(oe, nameof(OnSetPlayerData));
                Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Outage, oe.Url));
            }
            catch (Exception ex)
            {
                _errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                _logservice.Error(ex);
            }

            if (playerInfo != null)
                ManageAppService.UpdatePlayerInfo(playerInfo);
        }

        /// <summary>
        /// makes sure the session belongs to the given player
        /// </summary>
        /// <param name="secureid"></param>
        private void EnsurePlayerId(string secureid,  PlayerInfo info = null)
        {
            // With a stored id, the incoming id is compared case-insensitively. For example,
            // 'AB12' and 'ab12' match and nothing happens, while a different or null id clears the
            // page and re-signs in with the token, refreshing only on success. With no stored id,
            // a non-empty incoming id starts the first sign-in below; an empty one does nothing.
            if (AppSession.Data.SecureId != null)
            {
                if (!AppSession.Data.SecureId.Equals(secureid, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The web view is cleared before re-signing in with the stored token; the call
                    // blocks the caller until it ends.
                    WebViewAdapter.Clear();
                    // this will help cookie header be set properly
                    var newresult = ManageAppService.ReSignIn(AppSession.Data.Token).GetAwaiter().GetResult();
                    if (newresult.IsSuccessful)
                    {
                        WebViewAdapter.Refresh();
                    }
                }
            }
            else
            {                
                if (!string.IsNullOrEmpty(secureid))
                {                  
                    try
                    {
                        var domain = CookieHelper.GetDomain(Url);
                        
                        // synchronize cookies here,
                        var cookies = WebViewAdapter.GetCookie();

                        // Runs before ReSignIn so the web view's cookies are synced under the
                        // SessionId name before that request is made.
                        CookieHelper.Sync2Http(cookies, "SessionId");

                        var result = ManageAppService.ReSignIn().GetAwaiter().GetResult();
                        // The feed is fetched only after the sign-in call returns, and its result
                        // is discarded.
                        ManageAppService.GetFeed().GetAwaiter().GetResult();                        

                        // The flag and the player info are set whatever the sign-in outcome; only
                        // the sign-in message depends on IsSuccessful.
                        AppSession.IsAuthenticated = true;

                        ManageAppService.UpdatePlayerInfo(info);

                        // The Publish after the blank line is the body of this if.
                        if (result.IsSuccessful)

                            Messenger.Publish(new UserSignInMessage(this, "todo"));
                    }
                    catch (OfflineException oe)
                    {
                        _log.Error(oe, "EnsureId");
                        Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Offline, null));
                      
                    }
                    catch (OutageException oe)
                    {
                        _log.Error(oe, "EnsureId");
                        Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Outage, oe.Url));
                    }
                    catch (Exception ex)
                    {
                        _errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                        _logservice.Error(ex);
                    }
                }
            }          
        }

        public void OnSetAccounts(AccountDetailItemDto primaryAccount, List<AccountGroup> accounts)
        {
            ManageAppService.UpdateAccounts(primaryAccount, accounts);
        }

        public void OnSetNotification(int count)
        {
            ManageAppService.UpdateNotification(count);
        }
       
        /// <summary>
        /// Replies to the page with the stored notifications of the current player and echoes the
        /// request's Context in the reply.
        /// </summary>
        private async Task OnGetNotification(LiveNotification arg)
        {
            string ctx = arg.Context;

            var notifications = this._userProfileService.GetAll(AppSession.SecureId);

            // Key1 must match case-insensitively, and Key2 filters only when the request supplies
            // one. For example, Key1 'sport' with an empty Key2 returns every stored 'sport' item,
            // while Key2 'live' also requires Key2 'live'.
            var filtered = notifications.Where(x => arg.Key1.Equals(x.Key1,StringComparison.InvariantCultureIgnoreCase) 
                 && (String.IsNullOrEmpty(arg.Key2) || arg.Key2.Equals(x.Key2,StringComparison.InvariantCultureIgnoreCase)));
            
            var response = LiveGetNotificationResponse.Ok(ctx);

            foreach (var n in filtered)
            {
                var item = new LiveNotificationItem();
                item.Tag = n.Topic;
                item.Data = n.Data;

                response.Notifications.Items.Add(item);
            }

            var responseevent = new LiveResponseEvent<LiveGetNotificationResponse>(response);
           

            var ser = JsonConvert.SerializeObject(responseevent);

            // The serialized response is assigned to p and used as the CustomEvent init object, so
            // its properties become the event's options.
            var script = "var p = " + ser + "; var event = new CustomEvent('easitmapp.xamarin.getNotificationsResponse', p);  window.dispatchEvent(event);";

            // Web view calls are marshalled to the main thread through the dispatcher.
            var dispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
            await dispatcher.ExecuteOnMainThreadAsync(() => WebViewAdapter.CallJavaScript(script));
        }
       
        private async Task OnSetNotification(LiveNotification arg)
        {
            // The body runs inside _lock, the scope for synchronizing task calls, because the
            // command itself allows overlapping executions.
            await _lock.RunAsync(async () =>
            {
                try
                {
                    string ctx = arg.Context;

                    // Selection subscribes with keys, data and TTL; deselection unsubscribes by
                    // tag value alone.
                    if (arg.Selected)
                        await _userProfileService.Subscribe(arg.TagValue, AppSession.SecureId, arg.Key1, arg.Key2, arg.Data, arg.TTL);
                    else
                        await _userProfileService.Unsubscribe(arg.TagValue, AppSession.SecureId);

                    var resobj = new LiveResponseEvent<LiveSetNotificationResponse>(LiveSetNotificationResponse.Ok(ctx));

                    var ser = JsonConvert.SerializeObject(resobj);

                    var script = "var event = new CustomEvent('easitmapp.xamarin.setNotificationResponse', " + ser + "); window.dispatchEvent(event);";

                    var dispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
                    await dispatcher.ExecuteOnMainThreadAsync(() => WebViewAdapter.CallJavaScript(script));

                }
                catch (Exception)
                {
                    // On any failure only a generic ErrorMessage is published, and no response
                    // event reaches the page for that request.
                    Messenger.Publish<ErrorMessage>(new ErrorMessage(this, TextSource.GetText("Error_Ooops")));
                }
            });
        }


        public void OnToggleNotification(ToggleNotificationMessage msg)
        {
            // A plain Event with no detail, and it is called without the main-thread dispatcher.
            var toggleEvent = "var event = new Event('easitmapp.xamarin.toggleNotification'); window.dispatchEvent(event);";
           
            WebViewAdapter.CallJavaScript(toggleEvent);
        }

        public void OnSoftKeyboardNotification(SoftKeyboardMessage msg)
        {
            var state = "";

            if (msg.State == SoftKeyboardState.Show)
            {
                state = "Shown";
            }
            else if (msg.State == SoftKeyboardState.Hide)
            {
                state = "Hidden";
            }

            // A state other than Show or Hide leaves the suffix empty. For example, Show with
            // Height 320 gives an event name ending in softKeyboardShown with detail {height:320};
            // the doubled braces are literal braces inside the interpolated string.
            var script = $"var event = new CustomEvent('easitmapp.xamarin.softKeyboard{state}', {{ detail: {{ height:{msg.Height} }} }});" + 
                         "window.dispatchEvent(event);";

            WebViewAdapter.CallJavaScript(script);
        }

        /// <summary>
        /// Only the id is passed, so in the first-sign-in case UpdatePlayerInfo receives null.
        /// Bonuses are forwarded even when the id check failed with a caught exception.
        /// </summary>
        public void OnSetBonuses(IList<Bonus> bonuses, string playerId)
        {
            try
            {
                EnsurePlayerId(playerId);
            }
            catch (OfflineException oe)
            {
                _log.Error(oe, "EnsureId");
                Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Offline, null));
            }
            catch (OutageException oe)
            {
                _log.Error(oe, "EnsureId");
                Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Outage, oe.Url));
            }
            catch (Exception ex)
            {
                _errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                _logservice.Error(ex);
            }

            ManageAppService.UpdateBonuses(bonuses);
        }


        private void OnNetworkStatus(NetworkStatusMessage obj)
        {
            AppSession.ServiceStatus = obj.Status;

            // Only Offline and Error start as offline. Every other status, Available and Normal
            // included, clears Offline, which hides the reload prompt.
            Offline = obj.Status == NetworkServiceStatus.Offline || obj.Status == NetworkServiceStatus.Error;

            OfflineMessage = TextSource.GetText("Msg_Offline");

            // if backend has thrown an error, that means all started from pcl and service calls,
            // so restart should start from pcl service calls behind url, e.g 
            // url = localhost:5000/home  , should be localhost:5000/api/mobile/start
            if (obj.Status == NetworkServiceStatus.Error)
            {
                // An Error sends the page back to the hub address and swaps the message for the
                // generic error text.
                Url = AppSession.Data?.Urls?.Hub;
                OfflineMessage = TextSource.GetText("Error_Ooops");
            }
            else if (obj.Status == NetworkServiceStatus.Outage)
            {                
                // outage path is same as current url or no outage path is present 
                if (String.IsNullOrEmpty(obj.Url) || (Url != null && UriHelper.CompareUriWithPath(new Uri(Url), new Uri(obj.Url))))
                {
                    // Reached when the outage has no Url or CompareUriWithPath matches it with the
                    // current Url. Both strings go through new Uri, so each must be an absolute
                    // URI or a UriFormatException leaves the handler. Otherwise the page moves to
                    // the outage Url and Offline stays false.
                    Offline = true;

                    OfflineMessage = TextSource.GetText("Msg_Offline");
                }
                else // redirect to new and better source
                    Url = obj.Url;
            }


            // Needed because ReloadMessageVisible is computed from Offline.
            RaisePropertyChanged(() => ReloadMessageVisible);
        }

        private async Task OnReload()
        {   
            // Until an AppStart succeeds, the full start runs. After that, a reload only clears
            // Offline and re-raises Url for the bound view.
            if (!AppSession.ApiStarted)
            {                
                try
                {
                    Messenger.Publish<BackgroundActivityMessage>(new BackgroundActivityMessage(this) { IsActive = true });

                    // start with what we know, so signinget works
                    if (!string.IsNullOrEmpty(AppSession.Data.SecureId))
                    {
                        // CopyToSession copies only when the profile's SecureId matches
                        // case-insensitively, and it skips null account and bonus values.
                        var up = _userProfileService.Load(AppSession.Data.SecureId);
                        AppSession.Data.CopyToSession(up);
                    }
                    
                   
                    var res = await ManageAppService.AppStart();
                    
                    if (res.IsOK())
                    {
                        // Once this is set, every later reload takes the short path.
                        AppSession.ApiStarted = true;

                        Messenger.Publish<AppStartedMessage>(new AppStartedMessage(this, res));
                        
                        if (res.PlayerInfo != null && res.PlayerInfo.IsSignedIn)
                            Messenger.Publish(new UserSignInMessage(this, res.PlayerInfo.Token));

                        var properties = new Dictionary<string,string>();
                        
                        if (res.PlayerInfo != null)
                            properties.Add("PlayerToken", res.PlayerInfo.SecureId);

                        _logservice.LogEvent("Apicall - AppStart", properties);

                        Offline = false;
                    }
                    else
                    {
                        // A non-OK result shows its own message and leaves ApiStarted false, so
                        // the next reload retries the start.
                        Messenger.Publish<ErrorMessage>(new ErrorMessage(this, res.Message));
                    }
                }
                catch (OfflineException oe)
                {
                    _log.Error(oe,nameof(OnReload));
                    Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Offline, null));                    
                }
                catch (OutageException oe)
                {
                    _log.Error(oe, nameof(OnReload));
                    Messenger.Publish(new NetworkStatusMessage(this, NetworkServiceStatus.Outage, oe.Url));
                }
                catch (Exception ex)
                {
                    _log.Error(ex, nameof(OnReload));
                    _errorInteract.Raise(TextSource.GetText("Error_Ooops"));
                    _logservice.Error(ex);
                }
                finally
                {
                    Messenger.Publish(new BackgroundActivityMessage(this) { IsActive = false });
                }

            }
            else 
            {
                Offline = false;
                await RaisePropertyChanged(() => Url);
            }
        }
    }
}
