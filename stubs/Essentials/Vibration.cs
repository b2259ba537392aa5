// Stand-in for Xamarin.Essentials.Vibration: the stand-in device prints that it vibrates.
using System;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate() => Console.WriteLine("[vibrate]");
    }
}
