/*
 * Implements ILocalNotification on Android. Show posts a system notification on the channel
 * MainActivity defines, and ShowToast pops a message at the top of the screen.
 * SubscribeNotifications reruns the Firebase token handler to register with the notification hub.
 * Every path that touches Android reaches its context through MainActivity.Instance, so that must
 * already be set.
 */
using System.Threading.Tasks;
using Android.Media;
using Android.Support.V4.App;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Droid;
using WelsaLin.Com.QUAVITO.Settings;
using Xamarin.Forms;

[assembly: Dependency(typeof(LocalNotification))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class LocalNotification : ILocalNotification
    {
        public void Show(string title, string message)
        {
            // Notifications share one group so the system can bundle them, are cancelled when
            // tapped, and use the default alarm ringtone as their sound.
            var builder = new NotificationCompat.Builder(MainActivity.Instance, MainActivity.CHANNEL_ID)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetGroup("OromoLexicon")
                .SetAutoCancel(true)
                .SetShowWhen(true)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetSmallIcon(Resource.Drawable.finallogo)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Alarm));

            var notification = builder.Build();
            // Vibration and the default sound are ORed into whatever defaults the builder already
            // set.
            notification.Defaults |= global::Android.App.NotificationDefaults.Vibrate;
            notification.Defaults |= global::Android.App.NotificationDefaults.Sound;

            var notificationManager = MainActivity.Instance.GetSystemService(global::Android.Content.Context.NotificationService) as global::Android.App.NotificationManager;

            // Reading the stored counter and then incrementing it gives each notification its own
            // id, so a new one appears alongside earlier ones instead of replacing them. If the
            // stored value is 5, this notification uses 5 and the next one gets 6.
            var uniqueId = AppSettings.PushNotyificationUniqueId;

            AppSettings.PushNotyificationUniqueId += 1;

            notificationManager.Notify(uniqueId, notification);
        }

        /// <summary>
        /// Short duration is the default; the toast sits at the top center with no offset.
        /// </summary>
        public void ShowToast(string message, string title = "", bool isLongDuration = false)
        {
            var toast = !isLongDuration ?
            global::Android.Widget.Toast.MakeText(MainActivity.Instance, message, global::Android.Widget.ToastLength.Short) :
            global::Android.Widget.Toast.MakeText(MainActivity.Instance, message, global::Android.Widget.ToastLength.Long);
            toast.SetGravity(global::Android.Views.GravityFlags.Top | global::Android.Views.GravityFlags.CenterHorizontal
                           , 0, 0);
            toast.Show();
        }

        public async Task<bool> UserGrantedPushNotificationAccess()
        {
            // No permission check is made, so this always reports true.
            return true;
        }

        /// <summary>
        /// Registers this device's current Firebase token with the notification hub, as a new
        /// token does, off the main thread.
        /// </summary>
        public async Task SubscribeNotifications()
        {
            await Task.Run(() => new MyFirebaseMessagingService().OnNewToken(Firebase.Iid.FirebaseInstanceId.Instance.Token));
        }
    }
}
