// Stand-in for the Android Support libraries (Android.Support.V4.App.NotificationCompat and the
// Android.Support.V7.Widget toolbar and text view) as bound for Xamarin.Android.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int VisibilityPublic = 1;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            /// <summary>
            /// These setters ignore their argument, and Build returns the same object on every
            /// call, where Android's builder records each setting and builds a new Notification.
            /// </summary>
            public Builder SetGroup(string groupKey) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetShowWhen(bool show) => this;

            public Builder SetVisibility(int visibility) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetSound(Net.Uri sound) => this;

            public Notification Build() => notification;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    public class AppCompatTextView : Android.Widget.TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }
    }
}
