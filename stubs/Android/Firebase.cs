// Stand-in for push on the device: Firebase.Messaging (the messaging service and its messages,
// delivered by the host through AndroidDevice.DeliverPush) and the notification builder and
// manager (AndroidX.Core.App): posted notifications are kept for the host to read and open.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public class RemoteMessage(IDictionary<string, string> data, RemoteMessage.Notification notification) : Java.Lang.Object
    {
        /// <summary>
        /// Always this fixed string here; in Firebase it is the sender ID or topic the message came
        /// from.
        /// </summary>
        public string From => "stand-in-sender";
        public IDictionary<string, string> Data { get; } = data;

        // The notification part of the message, or null for a data-only message.
        public Notification GetNotification() => notification;

        public class Notification(string title, string body) : Java.Lang.Object
        {
            public string Title { get; } = title;
            public string Body { get; } = body;
        }
    }
}

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Bitmap LargeIcon { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public override string ToString() => $"\"{Title}\" \"{Text}\"";
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) => this;
        }

        public class Builder(Context context, string channelId) : Java.Lang.Object
        {
            private readonly Notification _n = new Notification { ChannelId = channelId };

            private Builder Set(Action set)
            {
                set();
                return this;
            }

            public Builder SetContentTitle(string title) => Set(() => _n.Title = title);
            public Builder SetContentText(string text) => Set(() => _n.Text = text);
            public Builder SetSmallIcon(int icon) => Set(() => _n.SmallIcon = icon);
            public Builder SetLargeIcon(Bitmap icon) => Set(() => _n.LargeIcon = icon);
            /// <summary>
            /// Style, show-when and color are dropped and never reach the Notification, unlike
            /// AndroidX, which applies them.
            /// </summary>
            public Builder SetStyle(Style style) => this;
            public Builder SetContentIntent(PendingIntent intent) => Set(() => _n.ContentIntent = intent);
            public Builder SetAutoCancel(bool autoCancel) => Set(() => _n.AutoCancel = autoCancel);
            public Builder SetShowWhen(bool show) => this;
            public Builder SetColor(int argb) => this;
            /// <summary>
            /// Returns the same object each time, so later setter calls change it; AndroidX builds
            /// a new Notification per call.
            /// </summary>
            public Notification Build() => _n;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void Notify(int id, Notification notification) => AndroidDevice.Notify(id, notification);
        public void Cancel(int id) => AndroidDevice.CancelNotification(id);
    }
}
