// Stand-in for Android.App of Mono.Android: activities and services with Android's life cycle, the
// [Activity]/[Service]/[IntentFilter] attributes, and the activity and notification managers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Activity : Context
    {
        Window window;

        public Intent Intent { get; set; }

        public virtual Window Window => window ?? (window = new Window(this));

        public bool IsFinishing { get; private set; }

        internal bool NoHistory => GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.NoHistory);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        /// <summary>The hardware Back key: by default the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Looper.MainLooper.Post(() => Launcher.Remove(this));
            }
        }

        public virtual void SetContentView(int layoutResID) => Window.SetContentView(Content.Res.Resources.Inflate(this, layoutResID));

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        // The host drives the life cycle through these.
        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() { OnRestart(); OnStart(); }
        internal void PerformResume() { OnResume(); OnWindowFocusChanged(true); }
        internal void PerformPause() { OnWindowFocusChanged(false); OnPause(); }
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : Context
    {
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static int lastStartId;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public void StopSelf() => Stop(GetType());

        internal static void Start(Intent intent)
        {
            if (!running.TryGetValue(intent.ComponentType, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.ComponentType);
                running[intent.ComponentType] = service;
                service.OnCreate();
            }
            // The value returned by OnStartCommand is discarded here and flags are always 0, so a
            // Sticky service is never restarted or redelivered. Android, by contrast, acts on that
            // result after the process is killed.
            service.OnStartCommand(intent, 0, ++lastStartId);
        }

        internal static bool Stop(Type type)
        {
            if (!running.TryGetValue(type, out var service))
                return false;
            running.Remove(type);
            service.OnDestroy();
            return true;
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public virtual void GetMemoryInfo(MemoryInfo outInfo)
        {
            // These figures come from the .NET garbage collector's view of the host, not the
            // device, and Threshold is fixed at a sixteenth of TotalMem, where Android reports the
            // system's own threshold. With 16 GiB total, LowMemory turns true at 1 GiB available
            // or less.
            var gc = GC.GetGCMemoryInfo();
            outInfo.TotalMem = gc.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, gc.TotalAvailableMemoryBytes - gc.MemoryLoadBytes);
            outInfo.Threshold = outInfo.TotalMem / 16;
            outInfo.LowMemory = outInfo.AvailMem <= outInfo.Threshold;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; internal set; }

            public long AvailMem { get; internal set; }

            public long Threshold { get; internal set; }

            public bool LowMemory { get; internal set; }
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class Notification : Java.Lang.Object
    {
        public NotificationDefaults Defaults { get; set; }

        public string ChannelId { get; internal set; }

        // What the notification shows, for a caller of the stand-in to read.
        public int Id { get; internal set; }

        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    /// <summary>Posted notifications are printed and kept in <see cref="Posted"/>. On Android 8 and later a
    /// notification whose channel was never created is not shown.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public static List<Notification> Posted { get; } = new List<Notification>();

        public virtual void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
                channels[channel.Id] = channel;
        }

        public virtual void Notify(int id, Notification notification)
        {
            bool hasChannel;
            lock (channels)
                hasChannel = notification.ChannelId != null && channels.ContainsKey(notification.ChannelId);
            // The stub drops a notification without a created channel on every version, whereas
            // Android before 8 ignores channels and shows it.
            if (!hasChannel)
            {
                Util.Log.Info("notification", $"not shown: no channel \"{notification.ChannelId}\"");
                return;
            }
            notification.Id = id;
            lock (Posted)
                Posted.Add(notification);
            Util.Log.Info("notification", $"{notification.ContentTitle}: {notification.ContentText}");
        }
    }
}
