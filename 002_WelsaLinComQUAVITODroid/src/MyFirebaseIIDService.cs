/*
 * Registers the device with an Azure Notification Hub when Firebase reports a refreshed instance
 * ID token. It waits until MainActivity.Instance exists and skips the work if that activity
 * already records a registration. Otherwise it registers a template with the stored subscribed
 * tags and saves the returned registration id in AppSettings.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.Settings;
using Android.App;
using Android.Util;
using Firebase.Iid;
using WindowsAzure.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        public override async void OnTokenRefresh()
        {
            // Registration is skipped when push is disabled in settings, except while a debugger
            // is attached.
            if (!AppSettings.IsPushNotificationEnabled && !Debugger.IsAttached)
                return;

            var pnsHandleToken = FirebaseInstanceId.Instance.Token;

            // This polls every 200 ms until the activity exists, because the hub below is created
            // with the activity as its context.
            while (MainActivity.Instance == null)
                await Task.Delay(200);

            if (MainActivity.Instance.IsNotificationRegistered)
                return;

            using (var hub = new NotificationHub(CONSTANT.NotificationHubName, CONSTANT.ListenSharedConnectionString, MainActivity.Instance))
            {
                // The hub fills placeholders such as $(title) from each send's properties, so
                // every message reaches the app as a data payload with title, message and params.
                string templateBodyFCM = "{\"data\":{\"title\":\"$(title)\",\"message\":\"$(message)\",\"params\":\"$(params)\"}}";


                try {
                    if (MainActivity.Instance.IsNotificationRegistered)
                        return;

                    var result = hub.RegisterTemplate(pnsHandleToken, "FcmTemplate", templateBodyFCM, AppSettings.SubscribedTags.ToArray());
                    MainActivity.Instance.IsNotificationRegistered = true;
                    App.IsPushNotificationRegstered = true;
                    AppSettings.PushNotificationRegId = result.RegistrationId;
                    Vibration.Vibrate();
                    return;
                }     catch (System.Exception exception)
                {
                    System.Diagnostics.Debugger.Break();
                    App.IsPushNotificationRegstered = false;
                    return;
                }
            }
        }
    }
}
