/*
 * Exposes an activity's drawer layout and action bar, plus closing drawers and hiding the soft
 * keyboard.
 */
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using Java.Lang;

namespace Zaldevo.Droid.Views.Helpers
{
    public interface IDrawerActivity
    {
        DrawerLayout DrawerLayout { get; }
        AndroidX.AppCompat.App.ActionBar SupportActionBar { get;  }

        void CloseDrawers();
        void HideSoftKeyboard();
    }
}
