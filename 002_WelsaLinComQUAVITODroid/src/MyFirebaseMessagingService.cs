/*
 * Handles Firebase messaging on Android. A new token is registered with the Azure Notification
 * Hub, and each incoming message has its data copied into a dictionary and passed to the shared
 * Notification service. LocalNotification.SubscribeNotifications also calls OnNewToken directly
 * with the current token. Registration state is shared through
 * MainActivity.Instance.IsNotificationRegistered, App.IsPushNotificationRegstered and AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.Services;
using WelsaLin.Com.QUAVITO.Settings;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;
using Newtonsoft.Json;
using WindowsAzure.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;


namespace WelsaLin.Com.QUAVITO.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override async void OnNewToken(string pnsHandleToken)
        {
            if (!AppSettings.IsPushNotificationEnabled && !Debugger.IsAttached)
                return;

            // This waits in 100 ms steps for the activity, which the hub uses as its context.
            while (MainActivity.Instance == null)
                await Task.Delay(100);

            if (MainActivity.Instance.IsNotificationRegistered)
                return;

            using (var hub = new NotificationHub(CONSTANT.NotificationHubName, CONSTANT.ListenSharedConnectionString, MainActivity.Instance))
            {
                var templateBodyFCM = "{\"data\":{\"title\":\"$(title)\",\"message\":\"$(message)\",\"params\":\"$(params)\"}}";
                try {
                    // The flag is checked again just before registering, so a registration
                    // recorded in the meantime is not repeated.
                    if (MainActivity.Instance.IsNotificationRegistered)
                        return;

                    var result = hub.RegisterTemplate(pnsHandleToken, "FcmTemplate", templateBodyFCM, AppSettings.SubscribedTags.ToArray());
                    var pnsRegId = result.RegistrationId;
                    // Only a non-null registration id counts as success, and success returns
                    // early.
                    if (pnsRegId != null) {
                        MainActivity.Instance.IsNotificationRegistered = true;
                        App.IsPushNotificationRegstered = true;
                        AppSettings.PushNotificationRegId = pnsRegId;
                        Vibration.Vibrate();
                        return;
                    }
                    else {
                        App.IsPushNotificationRegstered = false;
                    }
                }
                catch (System.Exception exception) {
                    System.Diagnostics.Debugger.Break();
                    App.IsPushNotificationRegstered = false;
                }

                // This is reached after a null id or an exception. The early returns for disabled
                // push or an existing registration skip it, so subscribers hear PnsFail only for a
                // failed attempt.
                MessagingCenter.Send<Object, string>(this, CONSTANT.MessagingCenterNotificationKey, "PnsFail");
            }
        }


        public override async void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            Dictionary<string, string> data = new Dictionary<string, string>();

            // Copies every data key into a new dictionary, so the shared handler receives plain
            // strings instead of the Firebase message.
            foreach (string key in message?.Data?.Keys) {

                data[key] = message.Data[key];
            }
            await Services.Notification.OnReceived(data);
        }  
    }
}
