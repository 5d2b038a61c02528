/*
 * Gets the top activity from the resolved MvvmCross tracker, or null if that tracker is null.
 */
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Zaldevo.Droid.Platform
{
    public static class Helper
    {
        public static Android.App.Activity CurrentActivity => Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity;
    }
}
