/*
 * Turns Firebase Cloud Messaging pushes into local Android notifications and reports a renewed
 * token to the user profile service. OnMessageReceived takes the push's notification part, or its
 * data keys when that part is absent; marketing data messages go through only with the stored
 * marketing consent. SendNotification builds the notification, with EncodeIcon choosing the large
 * icon, and GetContentIntent makes tapping it open SplashActivity with the message URL in a JSON
 * extra. The static nid counter ties the two together: its value is the pending intent's request
 * code and then the notification id.
 */
using System;
using AndroidX.Core.App;
using Firebase.Messaging;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Zaldevo.Core.ViewModels.Main;
using Android.Runtime;
using MvvmCross;
using Zaldevo.Core.Service;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross.Platforms.Android.Core;
using Newtonsoft.Json;
using Zaldevo.Core.ViewModels.Menu;
using Zaldevo.Droid.Views.Splash;

namespace Zaldevo.Droid.Platform
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string TAG = "NotificationService";
        // Per-process counter. Each notification uses the current value as its id and request
        // code, then the counter goes up, so a new notification does not replace an earlier one.
        private static int nid;

        public override void OnMessageReceived(RemoteMessage message)
        {
            Android.Util.Log.Debug(TAG, "From: " + message.From);

            var notification = message.GetNotification();

            if (notification != null)
                //These is how most messages will be received
            {
                Android.Util.Log.Debug(TAG, "Notification Message Body: " + message.GetNotification().Body);
                // Notification pushes carry no URL or icon name, so a tap opens the app with an
                // empty Url and the large icon is the app icon.
                SendNotification(notification.Title, notification.Body, null, null);
            }
            else
            {
                // A data push can start this service before any activity has run, so MvvmCross is
                // set up here before Mvx.IoCProvider and AppSession are used below.
                var context = MvxAndroidSetupSingleton.EnsureSingletonAvailable(this);
                context.EnsureInitialized();

                // A key missing from the data leaves its variable null; a null title or body still
                // produces a notification.
                message.Data.TryGetValue("Subject", out var title);
                message.Data.TryGetValue("Body", out var body);
                message.Data.TryGetValue("MessageUrl", out var messageUrl);
                message.Data.TryGetValue("MessageType", out var messageType);
                message.Data.TryGetValue("icon", out var iconname);
                var send = true;
                // Only the types "marketing" and "0", in any letter case, need consent; every
                // other type, null included, is always shown.
                if ("marketing".Equals(messageType, StringComparison.OrdinalIgnoreCase)
                   || "0".Equals(messageType, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Debug(TAG, "Marketing msg");
                    if (!AppSession.IsRestored) 
                        AppSession.Load(Mvx.IoCProvider.Resolve<ISettings>());

                    // Missing session data, or consent not set to true, drops the message.
                    send = AppSession.Data?.IsMarketingConsent == true;
                    Log.Debug(TAG, $"Send msg? {send}");
                }

                if (send)
                    SendNotification(title, body, messageUrl, iconname);
            }
        }

        void SendNotification(string title, string messageBody, string url, string iconname)
        {
            Android.Util.Log.Info("Zaldevo NS", $"SendNotification");
            var notificationBuilder = new NotificationCompat.Builder(this, Constants.CHANNEL_ID);
            var largeIcon = BitmapFactory.DecodeResource(Resources, Resource.Mipmap.AppIcon);
            Android.Util.Log.Info("Zaldevo NS", $"DecodeResource");
            if (!string.IsNullOrEmpty(iconname))
            {
                // Known names such as "Sport" map to their drawable; any other name falls back to
                // the app icon.
                var resid = EncodeIcon(iconname);
                largeIcon = BitmapFactory.DecodeResource(Resources, resid);
            }
            Android.Util.Log.Info("Zaldevo NS", $"SetContent");
            // GetContentIntent runs inside this chain, before Notify, so it reads the same nid
            // value the notification is about to get.
            notificationBuilder.SetContentTitle(title)
                .SetSmallIcon(Resource.Drawable.NotificationIcon)
                .SetLargeIcon(largeIcon)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageBody))
                .SetContentIntent(GetContentIntent<MainViewModel>(url))
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetShowWhen(false);

            var notificationManager = NotificationManagerCompat.From(this);
            // Post-increment: with nid at 3, this notification gets id 3 and the next one gets 4.
            notificationManager.Notify(nid++, notificationBuilder.Build());
        }

        PendingIntent GetContentIntent<VM>(string url) where VM : MvvmCross.ViewModels.IMvxViewModel
        {
            Android.Util.Log.Info("Zaldevo NS", $"GetContentIntent");
            // Null becomes empty, so the serialized parameter always holds a Url string.
            url = url ?? string.Empty;
            var navParam = new MainContainerViewModelNavParam { Url = url };
            var param = JsonConvert.SerializeObject(navParam);
            
            var intent = new Intent(this, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.SingleTop);
            intent.PutExtra(SplashActivity.NotificationExtra, param);
            // Because request codes differ, Android does not treat these pending intents as the
            // same one and reuse the first one's extras. OneShot lets each be sent only once.
            return PendingIntent.GetActivity(this, nid, intent, PendingIntentFlags.OneShot);
        }

        //Called whenever the user's token is re-generated, so you can upload it to your server
        public override void OnNewToken(string token)
        {
            Android.Util.Log.Debug(TAG, "FCM token: " + token);

            // A token refresh may arrive when the app has not started, so MvvmCross and the
            // session are loaded here the same way as for data pushes.
            var context = MvvmCross.Platforms.Android.Core.MvxAndroidSetupSingleton.EnsureSingletonAvailable(this);
            context.EnsureInitialized();
            if (!AppSession.IsRestored) 
                AppSession.Load(Mvx.IoCProvider.Resolve<ISettings>());
            
            // Only a signed-in session is subscribed; otherwise the new token is not reported.
            if (AppSession.IsAuthenticated)
            {
                Mvx.IoCProvider.Resolve<IUserProfileService>().EnsureSubscribed(AppSession.SecureId);
            }
        }


        int GetNotificationIcon(NotificationCompat.Builder notificationBuilder)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                int color = 0x008000;
                notificationBuilder.SetColor(color);
                return Resource.Mipmap.AppIcon;
            }
            return Resource.Mipmap.AppIcon;
        }

        public int EncodeIcon(string iconName)
        {
            // The name is lower-cased first, so matching ignores case. A null name would throw
            // here; SendNotification avoids this by checking for empty before calling.
            switch (iconName.ToLowerInvariant())
            {
                case "casino":
                    return Resource.Drawable.NotificationCasinoIcon;
                case "lottery":
                    return Resource.Drawable.NotificationLotteryIcon;
                case "sport":
                    return Resource.Drawable.NotificationSportIcon;
                case "live":
                    return Resource.Drawable.NotificationLiveIcon;
                default:
                    return Resource.Mipmap.AppIcon;
            }
        }
    }
}
