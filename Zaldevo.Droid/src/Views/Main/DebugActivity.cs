/*
 * Shows a list of debug entries from DebugViewModel. OnCreate wires the back button, subscribes to
 * MessageInteraction, then runs CreateActivityCommand. On each interaction the list gets a new
 * DebugDataAdapter over ViewModel.Data on the main thread. That adapter renders each DebugData as
 * a row with its Heading and SubHeading.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using MvvmCross.ViewModels;
using Zaldevo.Core.ViewModels;
using Zaldevo.Core.ViewModels.Main;
using Xamarin.Essentials;

namespace Zaldevo.Droid.Views.Main
{

    /// <summary>
    /// With NoHistory the activity leaves the back stack once the user navigates away. Rotation and
    /// screen-size changes are handled in place, so the activity is not recreated and its
    /// subscription survives them.
    /// </summary>
    [Activity(
    Theme = "@style/TiposskTheme",
    WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize,
    NoHistory = true,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DebugActivity : BaseActivity<DebugViewModel>
    {
        private IDisposable _token;
        string[] items;
        private ListView mainDebugListview;

        protected override int ActivityLayoutId => Resource.Layout.DebugActivity;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            this.ToolbarId = Resource.Id.custom_toolbar;
            base.OnCreate(savedInstanceState);

            var back = FindViewById<ImageView>(Resource.Id.back);
            back.Click += Back_Click;

            mainDebugListview = FindViewById<ListView>(Resource.Id.main_debug_listview);

            // The token must stay referenced, because a weak subscription ends once its token is
            // collected.
            _token = ViewModel.MessageInteraction.WeakSubscribe((obj, args) =>
            {
                // The ListView may only be changed on the UI thread, while the interaction may
                // arrive from another thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    mainDebugListview.Adapter = new DebugDataAdapter(this, ViewModel.Data);
                });
            });


            // This runs after subscribing, so an interaction raised by the command still reaches
            // the handler.
            ViewModel.CreateActivityCommand.ExecuteAsync();
        }

        private void Back_Click(object sender, EventArgs e)
        {
            ViewModel.BackCommand.ExecuteAsync();
        }
    }

    public class DebugDataAdapter : BaseAdapter<DebugData>
    {
        List<DebugData> items;
        Activity context;
        public DebugDataAdapter(Activity context, List<DebugData> items)
        {
            this.context = context;
            this.items = items;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override DebugData this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.view_debug_item, null);
            view.FindViewById<TextView>(Resource.Id.heading).Text = item.Heading;
            view.FindViewById<TextView>(Resource.Id.subheading).Text = item.SubHeading;
            return view;
        }
    }
}
