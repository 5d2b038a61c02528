using Android.OS;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Zaldevo.Droid.Views
{
    /// <summary>
    /// Base of the app's activities: inflates ActivityLayoutId with bindings and makes the view
    /// with ToolbarId the action bar, so subclasses can look up views right after base.OnCreate.
    /// </summary>
    public abstract class BaseActivity<TViewModel> : MvxActivity<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        protected abstract int ActivityLayoutId { get; }

        /// <summary>
        /// Id of the toolbar in the layout; set it before calling base.OnCreate. Zero means no
        /// toolbar.
        /// </summary>
        public int ToolbarId { get; set; }

        protected Toolbar Toolbar { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(ActivityLayoutId);

            if (ToolbarId != 0)
            {
                Toolbar = FindViewById<Toolbar>(ToolbarId);
                if (Toolbar != null)
                    SetSupportActionBar(Toolbar);
            }
        }
    }
}
