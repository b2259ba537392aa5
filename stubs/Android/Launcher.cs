// Stand-in for the part of Android that starts apps: the launcher starts a head's MainLauncher
// activity on the main thread and keeps the back stack of activities, with Android's life-cycle
// order (the next activity is created, started and resumed before the previous one stops; a
// NoHistory activity is finished when another one covers it; Back goes to the top activity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public static class Launcher
    {
        static readonly List<Activity> stack = new List<Activity>();

        /// <summary>The head assembly the device runs (the one started last).</summary>
        public static Assembly Head { get; private set; }

        /// <summary>The activity on top, the one the user sees.</summary>
        public static Activity Current => Looper.MainLooper.Run(() => stack.LastOrDefault());

        /// <summary>The device data folder: ANDROID_DATA, or a folder under the user's local data folder.</summary>
        internal static string DataFolder
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("ANDROID_DATA");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android-standin");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        /// <summary>Starts the head's MainLauncher activity as tapping its icon does, and returns it
        /// once it is resumed. Firebase then gives the head's services their token.</summary>
        public static Activity Start(Assembly head)
        {
            var type = head.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher))
                ?? throw new InvalidOperationException($"{head.GetName().Name} has no MainLauncher activity.");
            Head = head;
            var activity = Start(type);
            Firebase.Iid.FirebaseInstanceId.AppStarted(head);
            return activity;
        }

        /// <summary>Starts an activity of the given type and returns it once it is resumed.</summary>
        public static Activity Start(Type activityType) => Looper.MainLooper.Run(() => Launch(new Intent(null, activityType)));

        /// <summary>Presses the hardware Back key.</summary>
        public static void PressBack() => Looper.MainLooper.Run(() => stack.LastOrDefault()?.OnBackPressed());

        /// <summary>The user hides the soft keyboard with its own key; the focused field keeps the focus
        /// (and the input method still accepts text). The window is laid out again.</summary>
        public static void HideKeyboard() => Looper.MainLooper.Run(() =>
        {
            var activity = stack.LastOrDefault();
            ((Views.InputMethods.InputMethodManager)activity.GetSystemService(Context.InputMethodService)).IsShown = false;
            activity.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        });

        internal static Activity Launch(Intent intent)
        {
            var previous = stack.LastOrDefault();
            previous?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            stack.Add(activity);
            try
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            }
            catch
            {
                stack.Remove(activity);
                throw;
            }
            if (previous != null)
            {
                previous.PerformStop();
                if (previous.NoHistory)
                    previous.Finish();
            }
            return activity;
        }

        /// <summary>Takes a finishing activity off the stack; the one below it comes back.</summary>
        internal static void Remove(Activity activity)
        {
            int index = stack.IndexOf(activity);
            if (index < 0)
                return;
            bool top = index == stack.Count - 1;
            stack.RemoveAt(index);
            if (top)
            {
                activity.PerformPause();
                stack.LastOrDefault()?.PerformRestart();
                stack.LastOrDefault()?.PerformResume();
                activity.PerformStop();
            }
            activity.PerformDestroy();
        }
    }
}
