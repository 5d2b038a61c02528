using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Zaldevo.Core.Service;

namespace Zaldevo.Droid.Platform
{
    /// <summary>
    /// Opens the dialer; the person still has to start the call.
    /// </summary>
    public class PhoneApi : IPhoneApi
    {
        /// <summary>
        /// The number is a tel: URI such as "tel://123456"; a bare number gets the tel: scheme.
        /// </summary>
        public void Call(string number)
        {
            if (string.IsNullOrEmpty(number))
                return;

            var uri = number.StartsWith("tel:") ? number : "tel:" + number;
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            activity.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse(uri)));
        }
    }
}
