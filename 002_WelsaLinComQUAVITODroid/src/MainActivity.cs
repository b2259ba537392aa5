using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using WelsaLin.Com.QUAVITO.Messages;
using WelsaLin.Com.QUAVITO.Views;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Droid
{
    [Activity(Theme = "@style/MainTheme", Icon = "@mipmap/icon",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// The notification channel LocalNotification posts to.
        /// </summary>
        public const string CHANNEL_ID = "OromoLexicon";

        /// <summary>
        /// The running activity, null until it is created; the Firebase services wait for it.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        /// <summary>
        /// Set once this activity's Firebase token is registered with the notification hub.
        /// </summary>
        public bool IsNotificationRegistered { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            CreateNotificationChannel();

            // The App constructor works out the display size and resolution from these
            var metrics = Resources.DisplayMetrics;
            App.ScreenWidth = (int)(metrics.WidthPixels / metrics.Density);
            App.ScreenHeight = (int)(metrics.HeightPixels / metrics.Density);
            App.ScreenWidthInRawPixels = metrics.WidthPixels;
            App.ScreenHeightInRawPixels = metrics.HeightPixels;
            App.RawDpiX = metrics.Xdpi;
            App.RawDpiY = metrics.Ydpi;
            App.ScaleFactor = metrics.Density;

            // Exit confirmed on the main page goes on as the Back key
            MainPage.EmulateBackPressed = OnBackPressed;

            WireUpServices();

            Instance = this;

            LoadApplication(new App());
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<StartLongRunningTaskMessage>(this, "StartLongRunningTaskMessage");
            MessagingCenter.Unsubscribe<StopLongRunningTaskMessage>(this, "StopLongRunningTaskMessage");
            MessagingCenter.Unsubscribe<DownloadMessage>(this, "DownloadMessage");

            base.OnDestroy();
        }

        /// <summary>
        /// From Android 8 on, a notification is shown only on a channel the app created.
        /// </summary>
        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            var channel = new NotificationChannel(CHANNEL_ID, "Lexicon", NotificationImportance.Default);
            ((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(channel);
        }

        /// <summary>
        /// The shared code starts and stops the background services through these messages.
        /// </summary>
        void WireUpServices()
        {
            MessagingCenter.Subscribe<StartLongRunningTaskMessage>(this, "StartLongRunningTaskMessage", message =>
            {
                StartService(new Intent(this, typeof(LongRunningTaskService)));
            });

            MessagingCenter.Subscribe<StopLongRunningTaskMessage>(this, "StopLongRunningTaskMessage", message =>
            {
                StopService(new Intent(this, typeof(LongRunningTaskService)));
            });

            MessagingCenter.Subscribe<DownloadMessage>(this, "DownloadMessage", message =>
            {
                var intent = new Intent(this, typeof(DownloaderService));
                intent.PutExtra("url", message.Url);
                StartService(intent);
            });
        }
    }
}
