/*
 * Manages a WebView's full-screen custom view, geolocation prompts and file picking for the
 * current activity. Showing a custom view saves the activity's system UI flags and orientation,
 * adds the view to the DecorView and lays it out with FitFullScreenView; hiding removes it and
 * restores both values. A non-null mCustomView is the full-screen state. File chooser callbacks
 * are parked in MainContainerActivity.UploadMessage.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using MvvmCross;
using MvvmCross.Logging;
using Zaldevo.Core;
using Zaldevo.Core.Service;
using Zaldevo.Droid.Assets.Text;
using Zaldevo.Droid.Platform;
using Zaldevo.Droid.Views.Main;
using Color = Android.Graphics.Color;
using WebView = Android.Webkit.WebView;

namespace Zaldevo.Droid.Control
{
    public class ViewInsetListener : Java.Lang.Object, View.IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// Padding by the stable insets keeps the view's content out from under the system bars;
        /// the insets are returned unconsumed so other views still receive them.
        /// </summary>
        public WindowInsets OnApplyWindowInsets(View v, WindowInsets insets)
        {
            int l = insets.StableInsetLeft, t = insets.StableInsetTop, r = insets.StableInsetRight, b = insets.StableInsetBottom;
            v.SetPadding(l, t, r, b);
            return insets;
        }
    }

    public class ChromeClient : WebChromeClient
    {
        private View mCustomView = null;
        private StatusBarVisibility mOriginalSystemUiVisibility;
        private ScreenOrientation mOriginalOrientation;
        private ICustomViewCallback mCustomViewCallback = null;
        private ViewInsetListener mInsetListener;

        /// <summary>
        /// Read by the page client: when set, navigating away from the base URL does not hide the
        /// full-screen view.
        /// </summary>
        public bool KeepFullScreenOnUrlChange { get; set; }

        public bool IsFullScreen => mCustomView != null;

        public ChromeClient()
        { }
    

        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            // Only pages of the app's own domains get the location.
            callback.Invoke(origin, !Mvx.IoCProvider.Resolve<IDomainFilter>().CheckDomain(origin), false);
        }

        public override void OnHideCustomView()
        {
            HideCustomView();
        }

        /// <summary>
        /// Does nothing when no view is shown. The view is removed and its field cleared first, the
        /// saved UI flags and orientation restored next, and the WebView told last through the
        /// stored callback.
        /// </summary>
        public void HideCustomView()
        {
            if (mCustomView == null)
                return;

            var frame = (FrameLayout)Helper.CurrentActivity.Window.DecorView;
            frame.RemoveView(mCustomView);
            mCustomView.SetOnApplyWindowInsetsListener(null);
            mCustomView = null;
            Helper.CurrentActivity.Window.DecorView.SystemUiVisibility = mOriginalSystemUiVisibility;
            Helper.CurrentActivity.RequestedOrientation = mOriginalOrientation;
            mCustomViewCallback.OnCustomViewHidden();
            mCustomViewCallback = null;
        }

        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {
            // A second request while a view is up is refused: the new callback is answered at once
            // and the current view is hidden too.
            if (mCustomView != null)
            {
                callback.OnCustomViewHidden();
                OnHideCustomView();
                return;
            }

            mInsetListener = new ViewInsetListener();
            view.SetOnApplyWindowInsetsListener(mInsetListener);
            // The tag lets FitFullScreenView find the view already in the DecorView and update its
            // layout instead of adding it twice.
            view.Tag = "CustomView";
            mCustomView = view;
            mCustomViewCallback = callback;
            mOriginalSystemUiVisibility = Helper.CurrentActivity.Window.DecorView.SystemUiVisibility;
            mOriginalOrientation = Helper.CurrentActivity.RequestedOrientation;
            FitFullScreenView();
        }

        public void FitFullScreenView()
        {
            if (mCustomView == null)
                return;

            var lp = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            var rect = new Rect();
            var window = Helper.CurrentActivity.Window;

            window.DecorView.GetWindowVisibleDisplayFrame(rect);
            int statusBarHeight = rect.Top;
            int contentViewTop = window.FindViewById(Android.Resource.Id.Content).Top;
            int contentViewBottom = window.FindViewById(Android.Resource.Id.Content).Bottom;
            // Example: frame top 63, content top 63 and bottom 2154, DecorView bottom 2280 give a
            // title bar of 0 and a bottom bar of 126.
            var titleBarHeight = contentViewTop - statusBarHeight;
            var bottomSoftButtonsBarHeight = window.DecorView.Bottom - contentViewBottom;

            // Landscape hides both system bars immersively with no margins; portrait keeps the
            // bars and sets margins from the title and soft-button bar heights.
            if (Helper.CurrentActivity.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                Helper.CurrentActivity.Window.DecorView.SystemUiVisibility =
                    (StatusBarVisibility) (SystemUiFlags.LayoutStable |
                                           SystemUiFlags.LayoutHideNavigation |
                                           SystemUiFlags.LayoutFullscreen |
                                           SystemUiFlags.HideNavigation |
                                           SystemUiFlags.Fullscreen |
                                           SystemUiFlags.Immersive
                    );
            }
            else
            {
                Helper.CurrentActivity.Window.DecorView.SystemUiVisibility =
                    (StatusBarVisibility) (SystemUiFlags.LayoutStable |
                                           SystemUiFlags.LayoutFullscreen
                    );
                // Math.Abs turns a negative difference, where the content starts above the visible
                // frame top, into a positive margin.
                lp.TopMargin = Math.Abs(titleBarHeight);
                lp.BottomMargin = Math.Abs(bottomSoftButtonsBarHeight);
            }

            var existing = ((FrameLayout) Helper.CurrentActivity.Window.DecorView).FindViewWithTag(mCustomView.Tag);

            if (existing == null)
            {
                ((FrameLayout) Helper.CurrentActivity.Window.DecorView).AddView(mCustomView, lp);
            }
            else
            {
                existing.LayoutParameters = lp;
                existing.RequestLayout();
            }

            var attributes = new Android.Util.TypedValue();
            // The navigation bar is recolored to the theme's colorSurface each time the view is
            // fitted.
            Helper.CurrentActivity.Theme.ResolveAttribute(Resource.Attribute.colorSurface, attributes, true);
            Color frameCol = Helper.CurrentActivity.Resources.GetColor(attributes.ResourceId);
            Helper.CurrentActivity.Window.SetNavigationBarColor(frameCol);
        }

        private bool IsNavigationBarRightOfContent()
        {
            var rect = new Rect();
            Helper.CurrentActivity.Window.DecorView.GetWindowVisibleDisplayFrame(rect);
            return Helper.CurrentActivity.Resources.DisplayMetrics.WidthPixels == rect.Bottom;
        }

        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            // Only MainContainerActivity can take the result; with any other activity, false tells
            // the WebView the chooser was not handled.
            var activity = Helper.CurrentActivity as MainContainerActivity;
            if (activity == null)
                return false;

            // An unanswered earlier callback is given null, cancelling that request, before the
            // new one is stored.
            if (activity.UploadMessage != null)
            {
                activity.UploadMessage.OnReceiveValue(null);
                activity.UploadMessage = null;
            }

            activity.UploadMessage = filePathCallback;
            
            var intent = fileChooserParams.CreateIntent();
            try
            {    
                // The page's intent is reused but switched to ACTION_GET_CONTENT for any file
                // type, so its accept filter no longer narrows the choice.
                intent.SetAction(Intent.ActionGetContent);
                intent.SetType("*/*");
                activity.StartActivityForResult(intent,
                    MainContainerActivity.REQUEST_SELECT_FILE);
            }
            catch (ActivityNotFoundException ex)
            {
                // Without a picker app the callback is dropped, the user sees an alert, the error
                // is logged and false is returned.
                activity.UploadMessage = null;
                new Alert(Texts.Alert_SystemMsg, Texts.Msg_FileChooser,true, false).Show(activity.SupportFragmentManager, "FileChooser");
                Mvx.IoCProvider.Resolve<ILogService>()?.Error(ex);
                return false;
            }

            return true;
        }
    }
}
