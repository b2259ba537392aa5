// Stand-in for Xamarin.Essentials.Platform: Init is called by the head's activity; it records the
// running head (for AppInfo) and the main thread (for MainThread).
using System.Threading;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.Head = activity.GetType().Assembly;
            MainThread.Context = SynchronizationContext.Current;
            MainThread.ThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
