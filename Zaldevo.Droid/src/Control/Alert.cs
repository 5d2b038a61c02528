/*
 * Shows a modal dialog with a title, a message, an OK button and an optional Cancel button, driven
 * by an AlertViewModel that holds the texts, the button labels and the two commands. The
 * constructors fill the view model. OnCreate sets the frameless style, OnCreateView finds the
 * widgets and calls Refresh to copy the model into them, and OnResume sizes the window. OK runs
 * the Ok command and then dismisses; Cancel only dismisses, and the Cancel command runs from
 * OnDetach whenever the fragment detaches. Dismiss and Dispose both mark the view model as
 * Dismissed, so code holding it can tell the alert is gone.
 */
using Zaldevo.Core.ViewModels.Control;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Presenters;
using AndroidX.Fragment.App;
using Core.Localization;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Runtime;
using MvvmCross;
using Android.Views;
using MvvmCross.Commands;
using System;

namespace Zaldevo.Droid.Control
{
    /// <summary>
    /// Android recreates the fragment through this registered Java name and the parameterless
    /// constructor.
    /// </summary>
    [Register("Zaldevo.Droid.Control.Alert")]
    public class Alert : DialogFragment
    {
        private AlertViewModel _vm;
        private Android.Widget.Button _okbutton;
        private Android.Widget.Button _cancelbutton;
        private Android.Widget.TextView _titleView;
        private Android.Widget.TextView _alertMsgView;

        public Alert()
            : base()
        {
            // Every other constructor chains here, so VM is set from the start.
            _vm = new AlertViewModel();
        }

        /// <summary>
        /// The default Ok command only dismisses, so OK alone closes the dialog.
        /// </summary>
        public Alert(string title, string text, bool okonly = true, bool autodismiss = false)
            : this()
        {
            this.VM.OKOnly = okonly;
            this.VM.Title = title;
            this.VM.Text = text;

            this.VM.Ok = new MvxCommand(() =>
            {
                Dismiss();
            });
        }

        /// <summary>
        /// Gives an OK-only alert whose default Ok command is replaced by ok; OKButtonClick still
        /// dismisses after running it.
        /// </summary>
        public Alert(string title, string text, IMvxCommand ok)
            : this(title, text, true, false)
        {
            this.VM.Ok = ok;
        }

        /// <summary>
        /// This form passes false for okonly, so Refresh shows Cancel. A null cancellabel keeps the
        /// layout's own Cancel text, and a null cancel means nothing runs on detach.
        /// </summary>
        public Alert(string title, string text, string oklabel, string cancellabel, IMvxCommand ok, IMvxCommand cancel = null)
            : this(title, text, false, false)
        {
            this.VM.Ok = ok;
            this.VM.OkLabel = oklabel;
            this.VM.CancelLabel = cancellabel;

            this.VM.Cancel = cancel;
        }

        public AlertViewModel VM
        {
            get
            {
                return this._vm;
            }
            set
            {
                _vm = value;

                // Refresh writes into the widgets found in OnCreateView, so VM should be assigned
                // only after the view has been created.
                Refresh();
            }
        }

        public IMvxLanguageBinder TextSource
        {
            get
            {
                // A new binder is built on every read.
                return new MvxLanguageBinder(Constant.Localization_Namespace, "");
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // This runs on every detach, after OK as well as after Cancel or a back press, so the
            // Cancel command is not tied to the Cancel button.
            if(this.VM.Cancel != null)
                this.VM.Cancel.Execute();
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
            // Window features must be requested before content is added, so this comes before the
            // inflate.
            Dialog.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);

            var view = inflater.Inflate(Droid.Resource.Layout.Alert, container, attachToRoot: true);

            _titleView = view.FindViewById<Android.Widget.TextView>(Droid.Resource.Id.Alert_SystemMsgView);

            _alertMsgView = view.FindViewById<Android.Widget.TextView>(Droid.Resource.Id.Alert_AlertMsgView);

            _okbutton = view.FindViewById<Android.Widget.Button>(Droid.Resource.Id.Alert_OKButton);
            // OK is wired once here; Cancel is wired in Refresh, and only when OKOnly is false.
            _okbutton.Click += OKButtonClick;

            _cancelbutton = view.FindViewById<Android.Widget.Button>(Droid.Resource.Id.Alert_CancelButton);

            Refresh();

            return view;
        }

        protected void Refresh()
        {
            _titleView.Text = this.VM.Title;
            _alertMsgView.Text = this.VM.Text;

            // Gone hides Cancel without keeping its space.
            if (this.VM.OKOnly)
                _cancelbutton.Visibility = ViewStates.Gone;
            else
                _cancelbutton.Click += CancelButtonClick;

            if(this.VM.CancelLabel != null)
                _cancelbutton.Text = this.VM.CancelLabel;

            // Without a custom label, OK shows the localized text under the key Alert_OK.
            if(this.VM.OkLabel != null)
                _okbutton.Text = this.VM.OkLabel;
            else
                _okbutton.Text = TextSource.GetText("Alert_OK");
        }

        public override void OnResume()
        {            
            // The wrap-content size and the transparent window background leave only the layout's
            // own drawing visible, instead of a full-screen themed window.
            Dialog.Window.SetLayout(WindowManagerLayoutParams.WrapContent,WindowManagerLayoutParams.WrapContent);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

            base.OnResume();
        }

        /// <summary>
        /// OK runs the command, if any, and then dismisses. The default command has already
        /// dismissed, so Dismiss runs twice.
        /// </summary>
        private void OKButtonClick(object sender, EventArgs e)
        {
            this.VM.Ok?.Execute();

            Dismiss();
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            // VM.Cancel is not run here; it runs in OnDetach once the dismissal removes the
            // fragment.
            Dismiss();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Clearing Ok lets the view model drop the command and its captures; Dismissed tells the
        /// caller this alert is gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Handlers are removed only on managed disposal. The null checks cover disposal before
            // OnCreateView ran.
            if (disposing)
            {
                if (_okbutton != null)
                    _okbutton.Click -= OKButtonClick;
                if (_cancelbutton != null)
                    _cancelbutton.Click -= CancelButtonClick;

                this.VM.Ok = null;
                this.VM.Dismissed = true;
            }

        }

        public override void Dismiss()
        {
            // Dismissed is set before the base call, so it is already true when detach runs the
            // Cancel command.
            if (this.VM != null)
                this.VM.Dismissed = true;

            base.Dismiss();
        }
    }
}
