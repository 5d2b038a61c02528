/*
 * Hosts the notification settings in a hybrid web view. OnCreate wires the back button to the view
 * model's back command and wraps the web view in an adapter whose two listeners forward page
 * requests to the view model. It then registers a NativeBridge over that adapter for page script
 * and gives the adapter to the view model. Only then does it initialise the view and load the
 * page.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Zaldevo.Core.ViewModels.Settings;
using Zaldevo.Droid.Control;

namespace Zaldevo.Droid.Views.Main
{
    /// <summary>
    /// The notification settings page: a web view on the view model's Url whose get and set
    /// notification calls run the view model's commands.
    /// </summary>
    [Activity(
    Theme = "@style/TiposskTheme",
    WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SettingsActivity : BaseActivity<LocalSettingsViewModel>
    {
        private HybridWebView _webView;
        private WebViewAdapter _webViewAdapter;

        protected override int ActivityLayoutId => Resource.Layout.SettingsActivity;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.ToolbarId = Resource.Id.custom_toolbar;
            base.OnCreate(savedInstanceState);

            var back = FindViewById<ImageView>(Resource.Id.back);
            back.Click += Back_Click;

            _webView = FindViewById<HybridWebView>(Resource.Id.webView);
            // If the adapter invokes this callback, both references are dropped, and the
            // null-conditional in OnDestroy then skips a second Close.
            _webViewAdapter = new WebViewAdapter(_webView, () =>
            {
                _webView = null;
                _webViewAdapter = null;
            });
            _webViewAdapter.AttachEventListener(
                request => ViewModel.GetNotificationCommand.ExecuteAsync(request),
                request => ViewModel.SetNotificationCommand.ExecuteAsync(request));
            // This is registered before the first LoadUrl because Android exposes a JavaScript
            // interface only to pages loaded after it is added.
            _webView.AddJavascriptInterface(new NativeBridge(_webViewAdapter), NativeBridge.Name);
            ViewModel.WebViewAdapter = _webViewAdapter;

            _webView.Init();
            // With a null or empty Url the view is still initialised, but no page is loaded.
            if (!string.IsNullOrEmpty(ViewModel.Url))
                _webView.LoadUrl(ViewModel.Url);
        }

        private void Back_Click(object sender, EventArgs e)
        {
            ViewModel.BackCommand.ExecuteAsync();
        }

        protected override void OnDestroy()
        {
            // The adapter is null here when its close callback has already run.
            _webViewAdapter?.Close();
            base.OnDestroy();
        }
    }
}
