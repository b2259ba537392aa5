/*
 * Exposes device and app memory figures through IMemoryInfo. Each device property call takes a
 * fresh ActivityManager snapshot through GetMemory, which picks a field by a string key.
 * AppMemoryUsage instead reads the current process's working set.
 */
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Droid;
using Android.App;
using Android.Content;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(MemoryInfo))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class MemoryInfo : IMemoryInfo
    {
        private long GetMemory(string key)
        {
            var memoryInfo = new ActivityManager.MemoryInfo();
            var activityManager = (ActivityManager)MainActivity.Instance.GetSystemService(Context.ActivityService);
            activityManager.GetMemoryInfo(memoryInfo);

            switch (key)
            {
                case "total":
                    return memoryInfo.TotalMem;

                case "avail":
                    return memoryInfo.AvailMem;

                case "low":
                    return Convert.ToInt32(!memoryInfo.LowMemory);
            }

            // An unrecognised key yields 0 rather than an error.
            return 0;
        }

        public long AppMemoryUsage => System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;

        public long TotalMemory => GetMemory("total");

        /// <summary>
        /// MaxMemory reports the same device total as TotalMemory.
        /// </summary>
        public long MaxMemory => GetMemory("total");

        public long FreeMemory => GetMemory("avail");
    }
}
