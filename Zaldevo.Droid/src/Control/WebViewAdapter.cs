using System;
using System.Net;
using Android.Webkit;
using Xamarin.Essentials;
using Zaldevo.Core.Dto;
using Zaldevo.Core.Service;

namespace Zaldevo.Droid.Control
{
    /// <summary>
    /// The view models' handle on a HybridWebView, and the way the page's calls (through
    /// NativeBridge) reach the view that listens. After Close every call does nothing.
    /// </summary>
    public class WebViewAdapter : ICommonWebViewAdapter, ISettingsWebViewAdapter
    {
        private HybridWebView _webView;
        private Action _onClosed;
        private Action<EventData> _onEvent;
        private Action<LiveNotification> _onGetNotification;
        private Action<LiveNotification> _onSetNotification;

        /// <summary>
        /// onClosed runs once, on Close, so the owner can drop its references.
        /// </summary>
        public WebViewAdapter(HybridWebView webView, Action onClosed)
        {
            _webView = webView;
            _onClosed = onClosed;
        }

        /// <summary>
        /// Replaces the event listener, so attaching again does not deliver events twice.
        /// </summary>
        public void AttachEventListener(Action<EventData> onEvent)
        {
            _onEvent = onEvent;
        }

        public void AttachEventListener(Action<LiveNotification> onGet, Action<LiveNotification> onSet)
        {
            _onGetNotification = onGet;
            _onSetNotification = onSet;
        }

        public void RemoveEventListener()
        {
            _onEvent = null;
            _onGetNotification = null;
            _onSetNotification = null;
        }

        internal void OnEvent(EventData data)
        {
            MainThread.BeginInvokeOnMainThread(() => _onEvent?.Invoke(data));
        }

        internal void OnGetNotification(LiveNotification request)
        {
            MainThread.BeginInvokeOnMainThread(() => _onGetNotification?.Invoke(request));
        }

        internal void OnSetNotification(LiveNotification request)
        {
            MainThread.BeginInvokeOnMainThread(() => _onSetNotification?.Invoke(request));
        }

        public void CallJavaScript(string js)
        {
            MainThread.BeginInvokeOnMainThread(() => _webView?.EvaluateJavascript(js, null));
        }

        /// <summary>
        /// Drops the page's history and every cookie the web view holds.
        /// </summary>
        public void Clear()
        {
            if (_webView == null)
                return;

            _webView.ClearHistory();
            _webView.Cookie = new CookieCollection();
            CookieManager.Instance.RemoveAllCookie();
        }

        /// <summary>
        /// Reloads the page with the REST session's cookies.
        /// </summary>
        public void Refresh()
        {
            _webView?.ForceReload();
        }

        /// <summary>
        /// The cookies the page's responses have set.
        /// </summary>
        public CookieCollection GetCookie()
        {
            return _webView?.Cookie ?? new CookieCollection();
        }

        public void StopFullScreen()
        {
            if (_webView?.ChromeClient != null)
                _webView.StopFullScreen();
        }

        /// <summary>
        /// Runs after each page has finished loading; the page needs nothing more from the app
        /// then, since the bridge stays registered for the web view's life.
        /// </summary>
        public void InitializeView()
        {
        }

        public void Stop()
        {
            _webView?.StopLoading();
        }

        public void Pause()
        {
            _webView?.OnPause();
        }

        public void Resume()
        {
            _webView?.OnResume();
        }

        /// <summary>
        /// Detaches the bridge, destroys the web view and tells the owner.
        /// </summary>
        public void Close()
        {
            if (_webView == null)
                return;

            RemoveEventListener();
            _webView.RemoveJavascriptInterface(NativeBridge.Name);
            _webView.Destroy();
            _webView = null;

            var onClosed = _onClosed;
            _onClosed = null;
            onClosed?.Invoke();
        }
    }
}
