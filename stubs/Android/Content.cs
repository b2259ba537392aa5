// Stand-in for Android.Content and Android.Content.PM of Mono.Android: Context (system services,
// starting activities and services), Intent and the ConfigChanges flags.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views.InputMethods;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";
        public const string InputMethodService = "input_method";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [NotificationService] = new NotificationManager(),
            [ActivityService] = new ActivityManager(),
            [InputMethodService] = new InputMethodManager(),
        };

        public virtual Java.Lang.Object GetSystemService(string name) => services.TryGetValue(name, out var service) ? service : null;

        public Res.Resources Resources => Res.Resources.System;

        /// <summary>Starts the activity after the current work on the main thread, as Android does.</summary>
        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void StartActivity(Intent intent) => Looper.MainLooper.Post(() => Launcher.Launch(intent));

        /// <summary>Creates the service if it is not running, then gives it the intent (OnStartCommand) on the main thread.</summary>
        public virtual void StartService(Intent intent) => Looper.MainLooper.Post(() => Service.Start(intent));

        public virtual bool StopService(Intent intent) => Looper.MainLooper.Run(() => Service.Stop(intent.ComponentType));
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        /// <summary>The activity or service class the intent names.</summary>
        internal Type ComponentType { get; }

        public virtual Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public virtual string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}
