/*
 * Drives the login screen from LoginModel. OnCreate hooks the registration and back controls to
 * view-model commands and subscribes to MessageInteraction. Each interaction is dispatched on
 * ViewModel.LoginViewInteractType to show an error alert, or to start or stop the progress
 * indicator on the login button. ProgressButton finds that button's child views and toggles its
 * progress bar.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.ConstraintLayout.Widget;
using MvvmCross.ViewModels;
using Zaldevo.Core.ViewModels;
using Zaldevo.Core.ViewModels.Main;
using Zaldevo.Droid.Control;
using Xamarin.Essentials;

namespace Zaldevo.Droid.Views.Main
{

    [Activity(
    Theme = "@style/TiposskTheme",
    WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize,
    NoHistory = true,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class LoginActivity : BaseActivity<LoginModel>
    {
        private IDisposable _token;
        View btnLogin;

        protected override int ActivityLayoutId => Resource.Layout.LoginActivity;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            this.ToolbarId = Resource.Id.custom_toolbar;
            base.OnCreate(savedInstanceState);

            var ll = FindViewById<LinearLayout>(Resource.Id.registration);
            ll.Click += Registration_Click;

            btnLogin = FindViewById<View>(Resource.Id.btn_login);
            _token = ViewModel.MessageInteraction.WeakSubscribe((obj, args) =>
            {
                // Interaction types other than these three do nothing.
                if(ViewModel.LoginViewInteractType == LoginViewInteractType.LoginError)
                {
                    // The alert has an empty title and ViewModel.Message as its body.
                    var alert = new Alert("", ViewModel.Message, true);
                    alert.Show(SupportFragmentManager, "alert");
                }
                else if(ViewModel.LoginViewInteractType == LoginViewInteractType.StartLoginProgerss)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // A fresh ProgressButton is built for each interaction. It holds only
                        // looked-up views, so start and stop can use separate instances over the
                        // same btnLogin.
                        var prb = new ProgressButton(btnLogin);
                        prb.ButtonActivated();
                    });
                }
                else if(ViewModel.LoginViewInteractType == LoginViewInteractType.StopLoginProgerss)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        var prb = new ProgressButton(btnLogin);
                        prb.ButtonFinished();
                    });
                }
            });

            var back = FindViewById<ImageView>(Resource.Id.back);
            back.Click += Back_Click;
        }

        private void Registration_Click(object sender, EventArgs e)
        {
            ViewModel.RegistrationCommand.ExecuteAsync();
        }

        private void Back_Click(object sender, EventArgs e)
        {
            ViewModel.BackCommand.ExecuteAsync();
        }
    }

    public class ProgressButton
    {
        CardView _cardView;
        ConstraintLayout _layout;
        ProgressBar _progressBar;
        TextView _textView;

        /// <summary>
        /// Each lookup searches inside the given view, so the button layout is expected to hold
        /// these ids. A missing id leaves its field null, and only _progressBar is used by the
        /// methods.
        /// </summary>
        public ProgressButton(View view)
        {
            _cardView = view.FindViewById<CardView>(Resource.Id.cardView);
            _layout = view.FindViewById<ConstraintLayout>(Resource.Id.layout);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress);
            _textView = view.FindViewById<TextView>(Resource.Id.text);
        }

        public void ButtonActivated()
        {
            _progressBar.Visibility = ViewStates.Visible;
            // Shows the spinner and disables it while login runs; ButtonFinished reverses both.
            _progressBar.Enabled = false;
        }

        public void ButtonFinished()
        {
            _progressBar.Visibility = ViewStates.Gone;
            _progressBar.Enabled = true;
        }
    }
}
