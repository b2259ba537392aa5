// Stand-in for Android.OS, Android.Runtime and Android.Util of Mono.Android: the device's main
// thread (a Looper with a message queue and a SynchronizationContext), Bundle, Build and the log.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    /// <summary>
    /// A thread that runs posted work one item at a time, as Android's main thread does. Code run on
    /// it has a SynchronizationContext, so awaits come back to it. An exception that escapes posted
    /// work is printed and kept in <see cref="Crashes"/>.
    /// </summary>
    public sealed class Looper
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public static Looper MainLooper { get; } = new Looper("main");

        /// <summary>Exceptions that escaped work run on any looper (an app crash on a real device).</summary>
        public static List<System.Exception> Crashes { get; } = new List<System.Exception>();

        internal Looper(string name)
        {
            Context = new LooperContext(this);
            thread = new Thread(Loop) { IsBackground = true, Name = name };
            thread.Start();
        }

        public Thread Thread => thread;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public SynchronizationContext Context { get; }

        public void Post(Action action) => queue.Add(action);

        /// <summary>Runs the action on this looper and waits for it; exceptions reach the caller.</summary>
        public void Run(Action action) => Run<object>(() => { action(); return null; });

        public T Run<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (System.Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Starts the async work on this looper and waits until its task ends.</summary>
        public void Run(Func<Task> work) => Run<Task>(work).GetAwaiter().GetResult();

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    lock (Crashes)
                        Crashes.Add(e);
                    Console.WriteLine($"FATAL EXCEPTION: {thread.Name}{Environment.NewLine}{e}");
                }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => looper.Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device runs Android 9.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class OperationCanceledException : Java.Lang.RuntimeException
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the designer constants as they are; nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>The device log, printed to the console.</summary>
    public static class Log
    {
        public static void Info(string tag, string message) => Console.WriteLine($"[{tag}] {message}");
    }

    /// <summary>The stand-in device's display: 1080 x 1920 pixels at density 2.625 (420 dpi).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels => 1080;

        public int HeightPixels => 1920;

        public float Density => 2.625f;

        public float Xdpi => 420f;

        public float Ydpi => 420f;
    }
}
