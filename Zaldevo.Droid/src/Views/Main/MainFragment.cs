using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Net.Http;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zaldevo.Core;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Main;
using Zaldevo.Core.ViewModels.Menu;
using Zaldevo.Droid.Control;
using Zaldevo.Droid.Platform;
using Zaldevo.Droid.Views.Splash;
using Xamarin.Essentials;
using Constants = Zaldevo.Core.Service.Constants;

namespace Zaldevo.Droid.Views.Main
{
    [MvxFragmentPresentation(typeof(MainContainerViewModel), Resource.Id.MainFragment, AddToBackStack = true)]
    public class MainFragment : BaseFragment<MainViewModel>
    {
        public static int ID = default;
        private HybridWebView m_webView;
        private WebViewAdapter m_webViewAdapter;
        private NativeBridge m_jsInterface;
        private bool _firstLoad;
        private MvxNotifyPropertyChangedEventSubscription token;
        private IMvxInteraction<UserSignInMessage> _interaction;
        private MvxSubscriptionToken _changeurl;
        private LinearLayout _webViewLayout;
        private LinearLayout _offlineLayout;
        protected override int FragmentLayoutId => Resource.Layout.FragmentHomepage;
        private IMvxInteraction _orientationChanged;

        public MainFragment()
        {
            ID++;
        }

        public IMvxInteraction<UserSignInMessage> Interaction
        {
            get => _interaction;
            set
            {
                if (_interaction != null)
                    _interaction.Requested -= OnLoginInteractionRequested;
                
                _interaction = value;
                _interaction.Requested += OnLoginInteractionRequested;
            }
        }

        public IMvxInteraction OrientationChanged
        {
            get => _orientationChanged;
            set
            {
                if (_orientationChanged != null)
                    _orientationChanged.Requested -= OnOrientationChanged;

                _orientationChanged = value;
                _orientationChanged.Requested += OnOrientationChanged;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            _webViewLayout = view.FindViewById<LinearLayout>(Resource.Id.webviewLayout);
            _offlineLayout = view.FindViewById<LinearLayout>(Resource.Id.offlineLayout);
            m_webView = view.FindViewById<HybridWebView>(Resource.Id.webView);

            m_webViewAdapter = new WebViewAdapter(m_webView, () =>
            {
                // release web view and web view adapter
                m_webView = null;
                m_webViewAdapter = null;
            });

            ViewModel.WebViewAdapter = m_webViewAdapter;
            m_webViewAdapter.AttachEventListener(HandleJsCall);
            m_webViewAdapter.AttachEventListener(HandleJsGetNotif, HandleJsSetNotif);

            // Add JavaScript interface
            m_jsInterface = new NativeBridge(m_webViewAdapter);
            m_webView.AddJavascriptInterface(m_jsInterface, NativeBridge.Name);
            m_webView.PageFinished += _webView_PageFinished;

#if DEBUG
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
            {
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
            }
#endif

            _firstLoad = true;


            token = ViewModel.WeakSubscribe(ViewModelPropertyChanged);
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _changeurl = messenger.Subscribe<ChangeUrlMessage>(OnChangeUrl);
            

            var set = this.CreateBindingSet<MainFragment, MainViewModel>();
            set.Bind(this)
                .For(x => x.OrientationChanged)
                .To(viewModel => viewModel.OrientationChanged).OneWay();
            set.Apply();
            return view;
        }
        

        public bool CheckIfCanGoBack()
        {
            return m_webView.CheckIfCanGoBack();
        }

        public bool GoBack()
        {
            m_webView.GoBack();

            return m_webView.CheckIfCanGoBack();
        }

        private void HandleJsSetNotif(LiveNotification obj)
        {
            ViewModel.SetNotificationCommand.ExecuteAsync(obj);
        }

        private void HandleJsGetNotif(LiveNotification obj)
        {
            ViewModel.GetNotificationCommand.ExecuteAsync(obj);
        }

        private void HandleJsCall(EventData obj)
        {
            if (obj.Data == null)
            {
                return;
            }

            if ("setPlayerData".Equals(obj.Name, StringComparison.OrdinalIgnoreCase))
            {
                var playerInfoWrapper = obj.Data.ToObject<PlayerInfoWrapper>();
                ViewModel.OnSetPlayerData(playerInfoWrapper?.playerData);
                return;
            }

            if ("setNotificatios".Equals(obj.Name, StringComparison.OrdinalIgnoreCase))
            {
                int count = obj.Data.Value<int>("notificationCount");
                ViewModel.OnSetNotification(count);
                return;
            }

            if ("setPlayerAccounts".Equals(obj.Name, StringComparison.OrdinalIgnoreCase))
            {
                var player = obj.Data.ToObject<PlayerInfo>();
                ViewModel.OnSetAccounts(player?.PrimaryAccount, player?.Accounts);
                return;
            }

            if ("setPlayerBonuses".Equals(obj.Name, StringComparison.OrdinalIgnoreCase))
            {
                var player2 = obj.Data.ToObject<PlayerInfo>();
                ViewModel.OnSetBonuses(player2?.Bonuses, player2?.PlayerId);
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            m_webView.Init();
        }

        private void OnChangeUrl(ChangeUrlMessage obj)
        {
            if (string.IsNullOrEmpty(ViewModel.Url))
                ViewModel.Url = obj.Url;
        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ViewModel.Url))
            {
                if (m_webView != null)
                {
                    _firstLoad = true;
                    m_webView.ShowLoadingPage();
                }
            }
            else if (args.PropertyName == nameof(this.ViewModel.Offline))
            {
                if (ViewModel.Offline == true)
                {
                    _offlineLayout.Visibility = ViewStates.Visible;
                    _webViewLayout.Visibility = ViewStates.Gone;
                }
                else
                {
                    _offlineLayout.Visibility = ViewStates.Gone;
                    _webViewLayout.Visibility = ViewStates.Visible;
                }
            }
        }

        private void LoadContent()
        {
            if (!string.IsNullOrEmpty(ViewModel.Url))
            {
                m_webView?.LoadUrl(ViewModel.Url);
            }
        }

        private void HandleLoadFinished(Object sender, EventArgs e)
        {
            if (_firstLoad)
            {
                _firstLoad = false;

                if (m_webViewAdapter != null)
                {
                    m_webViewAdapter.InitializeView();

                    // load content
                    LoadContent();
                }
            }
            else if (m_webViewAdapter != null)
            {
                this.m_webViewAdapter.InitializeView();
            }
        }

        private void _webView_PageFinished(object sender, EventArgs e)
        {
            HandleLoadFinished(sender, e);
        }

        private void OnLoginInteractionRequested(object sender, MvxValueEventArgs<UserSignInMessage> e)
        {
            Console.WriteLine("OnLoginInteractionRequested");
        }

        private void OnOrientationChanged(object sender, EventArgs eventArgs)
        {
            
            if (m_webView?.IsFullScreen != true) 
                return;
            
            var thread = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
            thread.ExecuteOnMainThreadAsync(()=> 
                m_webView.ChromeClient.FitFullScreenView()
            );
        }

        public override void OnDetach()
        {
            base.OnDetach();

            if (m_webViewAdapter != null)
                m_webViewAdapter.Stop();
        }

        public override void OnDestroyView()
        {
            m_webViewAdapter.RemoveEventListener();
            m_webViewAdapter.Stop();
            m_webViewAdapter.Close();

            base.OnDestroyView();
        }

        public override void OnResume()
        {
            base.OnResume();
            m_webViewAdapter.AttachEventListener(HandleJsCall);
        }
        
        public override void OnPause()
        {
            base.OnPause();
        }
        
        public void WebViewPause()
        {
            m_webViewAdapter.Pause();
        }
        
        public void WebViewResume()
        {
            m_webViewAdapter.Resume();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (m_webView != null)
                this.m_webView.SaveState(outState);
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            if (m_webView != null)
            {
                this.m_webView.RestoreState(savedInstanceState);
            }
        }
        
    }
}
