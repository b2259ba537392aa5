using System;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms;

namespace WelsaLin.Com.Tests
{
    /// <summary>
    /// Starts a head on the stand-in Android host as tapping its icon does, and runs work on the
    /// device's main thread.
    /// </summary>
    static class Host
    {
        /// <summary>Starts the MainLauncher activity of "quavito" or "q2a" and returns it once resumed.</summary>
        public static Activity Start(string app) =>
            Launcher.Start(Assembly.Load(app == "quavito" ? "WelsaLin.Com.QUAVITO.Droid" : "WelsaLin.Com.Q2A.Droid"));

        /// <summary>Presses Home: the home screen covers the running app, which pauses and stops.</summary>
        public static void Home() => Launcher.Start(typeof(Activity));

        /// <summary>Starts QUAVITO as tapping its icon does and returns its MainActivity once the splash
        /// has started it (the App loaded).</summary>
        public static WelsaLin.Com.QUAVITO.Droid.MainActivity StartQuavito()
        {
            Start("quavito");
            if (!WaitUntil(() => Launcher.Current is WelsaLin.Com.QUAVITO.Droid.MainActivity))
                throw new TimeoutException("QUAVITO's splash did not start its MainActivity.");
            return (WelsaLin.Com.QUAVITO.Droid.MainActivity)Launcher.Current;
        }

        /// <summary>QUAVITO on the screen: the running one, else started.</summary>
        public static void UseQuavito()
        {
            if (!(Launcher.Current is WelsaLin.Com.QUAVITO.Droid.MainActivity))
                StartQuavito();
        }

        /// <summary>Forms initialised by the running activity (starting Q2A's when none runs), as a head's OnCreate does.</summary>
        public static Activity InitForms()
        {
            var activity = Launcher.Current ?? Start("q2a");
            Run(() => Forms.Init(activity, null));
            return activity;
        }

        public static void Run(Action action) => Looper.MainLooper.Run(action);

        public static T Run<T>(Func<T> func) => Looper.MainLooper.Run(func);

        /// <summary>Waits until the condition holds; false when it never did within the time.</summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
