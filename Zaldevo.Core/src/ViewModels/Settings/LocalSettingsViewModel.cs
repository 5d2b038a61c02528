/*
 * View model for a settings page shown in a web view. Its URL comes from the session in Prepare()
 * or from the navigation parameter. The page's script asks to read or change notification
 * subscriptions through two commands. Replies go back as script that dispatches a window
 * CustomEvent carrying the serialized response. Changes run one at a time through a lock, and
 * their failures become an ErrorMessage on the messenger.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Service;

namespace Zaldevo.Core.ViewModels.Settings
{
    public class LocalSettingsViewModel : BaseViewModel<LocalSettingsModelNavParam>
    {
        IUserProfileService _userProfileService;
        IMvxNavigationService _navigationService;
        IMvxMessenger _messenger;

        /// <summary>
        /// Set requests run their whole service call and reply inside this scope, while the
        /// commands themselves allow concurrent executions.
        /// </summary>
        TaskSynchronizationScope _lock = new TaskSynchronizationScope();

        private string _url = null;
        public LocalSettingsViewModel(IMvxNavigationService navigationService,
            IUserProfileService userProfileService, IMvxMessenger messenger)
        {
            // A null canExecute keeps both commands always enabled. Concurrent execution lets the
            // page send several requests before earlier ones finish.
            SetNotificationCommand = new MvxAsyncCommand<LiveNotification>(OnSetNotification, null, allowConcurrentExecutions: true);
            GetNotificationCommand = new MvxAsyncCommand<LiveNotification>(OnGetNotification, null, allowConcurrentExecutions: true);
            _messenger = messenger;
            _userProfileService = userProfileService;
            _navigationService = navigationService;
        }

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }
        /// <summary>
        /// Assigned from outside; it must be set before either command runs, because both handlers
        /// call it.
        /// </summary>
        public ISettingsWebViewAdapter WebViewAdapter { get; set; }

        public MvxAsyncCommand<LiveNotification> SetNotificationCommand { get; private set; }

        public MvxAsyncCommand<LiveNotification> GetNotificationCommand { get; private set; }
        /// <summary>
        /// The settings page comes from the session's Urls, like every other page.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            // The null-conditional chain leaves Url null when there is no session data or no Urls.
            Url = AppSession.Data?.Urls?.Settings;
        }

        public override void Prepare(LocalSettingsModelNavParam parameter)
        {
            // Takes the page URL straight from the navigation parameter.
            Url = parameter.Url;
        }

        private async Task OnGetNotification(LiveNotification arg)
        {
            var ctx = arg.Context;
            // Loads every stored subscription for the current secure id, then filters it in
            // memory.
            var all = _userProfileService.GetAll(AppSession.SecureId);
            // Key1 must match case-insensitively. An empty or null Key2 in the request matches any
            // Key2. Example: Key1 "news" with no Key2 returns entries with Key1 "NEWS" and any
            // Key2.
            var fs = all.Where(x => arg.Key1.Equals(x.Key1, StringComparison.InvariantCultureIgnoreCase)
            && (string.IsNullOrEmpty(arg.Key2) || arg.Key2.Equals(x.Key2, StringComparison.InvariantCultureIgnoreCase)));
            // The request context is passed into the response, so the page can pair replies with
            // requests.
            var res = LiveGetNotificationResponse.Ok(ctx);
            foreach(var fsi in fs)
            {
                // Each matching subscription becomes one item, with its Topic as the tag and its
                // Data kept unchanged.
                LiveNotificationItem lni = new LiveNotificationItem();
                lni.Tag = fsi.Topic;
                lni.Data = fsi.Data;
                res.Notifications.Items.Add(lni);
            }
            var resevent = new LiveResponseEvent<LiveGetNotificationResponse>(res);
            var ser = JsonConvert.SerializeObject(resevent);
            // The serialized LiveResponseEvent is embedded as a script literal and used as the init
            // object of a window event. The page listens for this event name.
            string script = "var p = " + ser + "; var event = new CustomEvent('nortaria.xamarin.getNotificationsResponse', p);  window.dispatchEvent(event);";

            // Runs the script in the page, raising the response event there.
            WebViewAdapter.CallJavaScript(script);
        }

        private async Task OnSetNotification(LiveNotification arg)
        {
            // The whole subscribe or unsubscribe plus its reply runs inside the lock, so
            // overlapping requests are handled one after another.
            await _lock.RunAsync(async () =>
            {
                try
                {
                    var ctx = arg.Context;
                    // A selected notification subscribes by tag, keys, data and TTL; an unselected
                    // one unsubscribes by tag and secure id only.
                    if (arg.Selected)
                        await _userProfileService.Subscribe(arg.TagValue, AppSession.SecureId, arg.Key1, arg.Key2, arg.Data, arg.TTL);
                    else
                        await _userProfileService.Unsubscribe(arg.TagValue, AppSession.SecureId);
                    // The success reply is built only after the service call completes. A thrown
                    // error skips it.
                    var resobj = new LiveResponseEvent<LiveSetNotificationResponse>(LiveSetNotificationResponse.Ok(ctx));
                    var ser = JsonConvert.SerializeObject(resobj);
                    // Here the serialized object is passed directly as the CustomEvent init
                    // argument instead of going through a variable.
                    string script = "var event = new CustomEvent('nortaria.xamarin.setNotificationResponse', " + ser + "); window.dispatchEvent(event);";

                    WebViewAdapter.CallJavaScript(script);
                }
                catch (Exception)
                {
                    // Any exception, including one from the script call, produces no reply to the
                    // page; the user gets the localized Error_Ooops text instead.
                    _messenger.Publish(new ErrorMessage(this, TextSource.GetText("Error_Ooops")));
                }
            });
        }
    }
}
