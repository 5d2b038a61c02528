/*
 * Shows a frameless modal with a localized title, a download message, a progress bar and a Cancel
 * button. The optional Action passed in becomes a command that Cancel runs before dismissing;
 * without it, Cancel only dismisses. Progress reads and writes the bar directly, so it works only
 * after OnCreateView has found the bar. Dispose drops the click handler and the command.
 */
using System;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using Core.Localization;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Presenters;

namespace Zaldevo.Droid.Control
{
    [Register("Zaldevo.Droid.Control.DownloadProgress")]
    public class DownloadProgress : DialogFragment
    {
        private IMvxCommand _cancel;
        private Android.Widget.Button _cancelbutton;
        private Android.Widget.ProgressBar _progress;

        public DownloadProgress() : base()
        {
        }

        /// <summary>
        /// The action is wrapped in an MvxCommand. It runs only from the Cancel button, not on
        /// other dismissals such as a back press.
        /// </summary>
        public DownloadProgress(Action cancel) : base()
        {
            _cancel = new MvxCommand(cancel);
        }

        public IMvxLanguageBinder TextSource
        {
            get
            {
                return new MvxLanguageBinder(Constant.Localization_Namespace, "");
            }
        }

        /// <summary>
        /// The style takes effect only when set before the dialog is created.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetStyle(DialogFragment.StyleNoFrame, Android.Resource.Style.Theme);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // Requested before the inflate, since window features must be set before content is
            // added.
            Dialog.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);

            // The Progress layout reuses the Alert_* view ids.
            var view = inflater.Inflate(Droid.Resource.Layout.Progress, container, attachToRoot: true);

            var titleView = view.FindViewById<Android.Widget.TextView>(Droid.Resource.Id.Alert_SystemMsgView);
            // The title and message come from the localization keys Alert_SystemMsg and Download.
            titleView.Text = this.TextSource.GetText("Alert_SystemMsg");

            var messageView = view.FindViewById<Android.Widget.TextView>(Droid.Resource.Id.Alert_AlertMsgView);
            messageView.Text = TextSource.GetText("Download");

            _cancelbutton = view.FindViewById<Android.Widget.Button>(Droid.Resource.Id.Alert_CancelButton);
            _cancelbutton.Click += CancelButtonClick;

            _progress = view.FindViewById<Android.Widget.ProgressBar>(Droid.Resource.Id.Alert_ProgressBar);


            return view;
        }

        public override void OnResume()
        {
            // Uses the same window setup as Alert: a wrap-content size and a transparent
            // background, so only the layout draws.
            Dialog.Window.SetLayout(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

            base.OnResume();
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            if (_cancel != null)
                _cancel.Execute();

            Dismiss();
        }

        /// <summary>
        /// The value goes straight to the ProgressBar, which clamps it to its range; for example,
        /// with a max of 100, setting 150 reads back as 100. _progress is null until OnCreateView
        /// runs.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress.Progress;
            }
            set
            {
                _progress.Progress = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only managed disposal unhooks the handler. The null check covers disposal before the
            // view was created.
            if (disposing)
            {
                if (_cancelbutton != null)
                    _cancelbutton.Click -= CancelButtonClick;
                _cancel = null;
            }
        }
    }
}
