// Stand-in for Xamarin.Essentials.MainThread: the thread the stand-in host runs the UI on, set by
// the host (Platform.Init); until then every call runs where it is made.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        internal static SynchronizationContext Context { get; set; }

        internal static int ThreadId { get; set; } = -1;

        public static bool IsMainThread => ThreadId < 0 || Thread.CurrentThread.ManagedThreadId == ThreadId;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread || Context == null)
                action();
            else
                Context.Post(_ => action(), null);
        }
    }
}
