/*
 * A WebView that must be prepared with Init, which installs its chrome and page clients, sets the
 * web settings and shows a bundled loading page. Normal loads record the URL in BaseUrl. Silent
 * loads suppress the busy and idle messages that OnShowLoading and OnHideLoading publish through
 * the MvvmCross messenger. Full-screen state is read from and passed to the ChromeClient instance
 * that Init creates. Until Init has run, ChromeClient is null: IsFullScreen returns false,
 * StartFullScreen changes nothing on it, and StopFullScreen cannot be used.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Net;
using Zaldevo.Core.Service;
using JLog = Java.Lang;

namespace Zaldevo.Droid.Control
{
    [Register("Zaldevo.Droid.Control.HybridWebView")]
    public class HybridWebView : WebView
    {
        bool _silent;

        public string BaseUrl
        {
            get;
            set;
        }

        public bool KeepFullScreenOnUrlChange
        {
            get;
            set;
        }

        public CookieCollection Cookie { get; set; } = new CookieCollection();
        /// <summary>
        /// Counts every instance constructed in the process. Each constructor increments it and
        /// nothing decrements it.
        /// </summary>
        public static int ID = 0;


        [Register(".ctor", "(Landroid/content/Context;)V", "")]
        public HybridWebView(Context context) : base(context)
        {
            ID++;
            // Keeps the constructor arguments reachable until the base constructor has finished
            // with them.
            GC.KeepAlive(context);
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
        public HybridWebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ID++;
            GC.KeepAlive(context);
            GC.KeepAlive(attrs);
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", "")]
        public HybridWebView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            ID++;
            GC.KeepAlive(context);
            GC.KeepAlive(attrs);
        }

        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;IZ)V", "")]
        public HybridWebView(Context context, IAttributeSet attrs, int defStyle, bool privateBrowsing) : base(context, attrs, defStyle, privateBrowsing)
        {
            ID++;
            GC.KeepAlive(context);
            GC.KeepAlive(attrs);
        }

        /// <summary>
        /// The constructors do not call this, so the owner must call it once before loading pages
        /// or using full-screen control.
        /// </summary>
        public void Init()
        {
            var c = new ChromeClient();
            SetWebChromeClient(c);
            ChromeClient = c;
            SetWebViewClient(new Client(this));

            #region view settings
            SetInitialScale(1);
            Settings.JavaScriptEnabled = true;
            Settings.JavaScriptCanOpenWindowsAutomatically = true;
            Settings.AllowContentAccess = true;
            Settings.AllowFileAccess = true;
            Settings.CacheMode = CacheModes.Normal;
            Settings.DomStorageEnabled = true;
            Settings.LoadWithOverviewMode = true;
            Settings.UseWideViewPort = true;
            Settings.SetAppCacheEnabled(true);
            Settings.DomStorageEnabled = true;
            Settings.LoadWithOverviewMode = true;
            Settings.SetSupportZoom(false);
            Settings.DisplayZoomControls = false;
            Settings.BuiltInZoomControls = false;
            // Calls the base method so the loading page does not overwrite BaseUrl.
            base.LoadUrl("file:///android_asset/Animation/loading.html");
            #endregion
        }

        public void ShowLoadingPage()
        {
            base.LoadUrl("file:///android_asset/Animation/loading.html");
        }

        public ChromeClient ChromeClient { get; set; }

        public event EventHandler<EventArgs> PageFinished;

        public void OnPageFinished(string url)
        {
            if (PageFinished != null)
            {
                PageFinished(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every normal load resets silent mode and records the URL. Failures are logged through
        /// the resolved ILogService and are not rethrown to the caller.
        /// </summary>
        public override void LoadUrl(string url)
        {
            try
            {
                BaseUrl = url;
                _silent = false;
                base.LoadUrl(url);
            }   
            catch(Exception e)
            {
                Mvx.IoCProvider.Resolve<ILogService>().Error(e);
            }
        }

        /// <summary>
        /// The silent flag is set only while base.LoadUrl runs and is cleared in finally, even when
        /// the load throws. BaseUrl is left unchanged.
        /// </summary>
        public void SilentLoadUrl(string url)
        {
            try
            {
                _silent = true;
                base.LoadUrl(url);
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILogService>().Error(e);  
            }
            finally
            {
                _silent = false;
            }
        }

        /// <summary>
        /// Publishes an inactive BackgroundActivityMessage unless a silent load is in progress.
        /// </summary>
        internal void OnHideLoading()
        {
            if (!_silent)
                Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>().Publish<Zaldevo.Core.BackgroundActivityMessage>(new Zaldevo.Core.BackgroundActivityMessage(this) { IsActive = false });
        }

        internal void OnShowLoading()
        {
            if (!_silent)
                Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>().Publish<Zaldevo.Core.BackgroundActivityMessage>(new Zaldevo.Core.BackgroundActivityMessage(this) { IsActive = true });
        }

        /// <summary>
        /// Clears the cache, including disk files, before reloading. The reload script goes through
        /// the LoadUrl override, so BaseUrl becomes the script URL and silent mode is off.
        /// </summary>
        public void ForceReload()
        {
            ClearCache(true);
            Zaldevo.Core.Proxy.DefaultRestClientFactory.CopyToCM();
            LoadUrl("javascript:window.location.reload( true )");
        }

        public bool IsFullScreen
        {
            get
            {
                return ChromeClient != null && ChromeClient.IsFullScreen;
            }
        }

        /// <summary>
        /// The keep flag is stored here and copied to ChromeClient. With refreshfullscreen, a
        /// script asks the document element to enter full screen through a silent load, so no
        /// loading messages are sent.
        /// </summary>
        public void StartFullScreen(bool keep, bool refreshfullscreen = false)
        {
            KeepFullScreenOnUrlChange = keep;
            if (ChromeClient != null)
            {
                ChromeClient.KeepFullScreenOnUrlChange = this.KeepFullScreenOnUrlChange;
                if (refreshfullscreen)
                {
                    var jscript = "javascript:var docElm = document.documentElement;docElm.webkitRequestFullScreen();";
                    SilentLoadUrl(jscript);
                }
            }
        }

        /// <summary>
        /// Clears the keep flag in both places, then hides the custom view on the main thread
        /// through the dispatcher.
        /// </summary>
        public void StopFullScreen()
        {
            KeepFullScreenOnUrlChange = false;
            ChromeClient.KeepFullScreenOnUrlChange = false;
            Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() =>
            {
                ChromeClient.HideCustomView();
            }, true);
        }

        public bool CheckIfCanGoBack()
        {
            return CanGoBack();
        }
    }
}
