using System.Threading.Tasks;
using Android.App;
using Android.OS;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Zaldevo.Core.ViewModels.Main;

namespace Zaldevo.Droid.Views.Splash
{
    /// <summary>
    /// The launcher activity. Once the setup has run, it starts the app; a tapped notification
    /// brings its page in the "tn" extra, which becomes the start hint.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/TiposskTheme", Label = "@string/app_name")]
    public class SplashActivity : MvxSplashScreenActivity
    {
        public const string NotificationExtra = "tn";

        protected override async Task RunAppStartAsync(Bundle bundle)
        {
            var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            await appStart.StartAsync(GetNavParam());
        }

        /// <summary>
        /// Null when the activity was not started from a notification.
        /// </summary>
        private MainContainerViewModelNavParam GetNavParam()
        {
            var json = Intent?.GetStringExtra(NotificationExtra);
            if (string.IsNullOrEmpty(json))
                return null;

            return JsonConvert.DeserializeObject<MainContainerViewModelNavParam>(json);
        }
    }
}
