// Stand-in for Firebase Cloud Messaging on the device (Firebase.Iid and Firebase.Messaging as
// bound for Xamarin.Android). When a head starts, the device's token for that head is issued (kept
// in ANDROID_DATA/firebase/<head>.token) and handed to the head's FirebaseMessagingService.OnNewToken
// and FirebaseInstanceIdService.OnTokenRefresh. FirebaseMessaging.Deliver is what the sending side
// calls to hand a data message to the running head's FirebaseMessagingService.OnMessageReceived.
// The services run on a background thread of their own, as on a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public virtual void OnTokenRefresh()
        {
        }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        internal static readonly Looper Worker = new Looper("firebase");

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The token of the running head on this device, issued on first use.</summary>
        public string Token
        {
            get
            {
                var head = Launcher.Head;
                if (head == null)
                    return null;
                var file = Path.Combine(Launcher.DataFolder, "firebase", head.GetName().Name + ".token");
                lock (this)
                {
                    if (!File.Exists(file))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                    }
                    return File.ReadAllText(file);
                }
            }
        }

        /// <summary>Creates each of the head's services of type T and calls it on the Firebase thread.</summary>
        internal static void Call<T>(Assembly head, Action<T> call) where T : Service
        {
            foreach (var type in head.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract))
                Worker.Post(() =>
                {
                    var service = (T)Activator.CreateInstance(type);
                    service.OnCreate();
                    call(service);
                });
        }

        internal static void AppStarted(Assembly head)
        {
            string token = Instance.Token;
            Call<Messaging.FirebaseMessagingService>(head, s => s.OnNewToken(token));
            Call<FirebaseInstanceIdService>(head, s => s.OnTokenRefresh());
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public virtual void OnNewToken(string p0)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage p0)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public static class FirebaseMessaging
    {
        /// <summary>Delivers a data message to the running head's FirebaseMessagingService, when
        /// <paramref name="token"/> is null or is this device's token for that head. Returns whether
        /// it was delivered.</summary>
        public static bool Deliver(IDictionary<string, string> data, string token = null)
        {
            var head = Launcher.Head;
            if (head == null || (token != null && token != Iid.FirebaseInstanceId.Instance.Token))
                return false;
            var message = new RemoteMessage(new Dictionary<string, string>(data));
            Iid.FirebaseInstanceId.Call<FirebaseMessagingService>(head, s => s.OnMessageReceived(message));
            return true;
        }
    }
}
