using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Android.App;

namespace StartApp
{
    /// <summary>
    /// Does what the device does when its icon is tapped: loads the head and starts its MainLauncher
    /// activity on the stand-in Android host. The host prints the pages that show and the alerts.
    /// </summary>
    static class Program
    {
        static readonly Dictionary<string, string> heads = new Dictionary<string, string>
        {
            ["quavito"] = "WelsaLin.Com.QUAVITO.Droid",
            ["q2a"] = "WelsaLin.Com.Q2A.Droid",
        };

        static int Main(string[] args)
        {
            if (args.Length != 1 || !heads.TryGetValue(args[0].ToLowerInvariant(), out var name))
            {
                Console.Error.WriteLine("usage: dotnet run --project examples/StartApp -- quavito|q2a");
                return 2;
            }
            try
            {
                var activity = Launcher.Start(Assembly.Load(name));
                Console.WriteLine($"Started {activity.GetType().FullName}. Press Enter to exit.");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"The {args[0]} head ({name}) could not load: {e.GetBaseException().Message}");
                return 1;
            }
            // The launcher activity may start the app's main activity a little later (a splash screen).
            var waiting = new Timer(_ =>
            {
                if (Xamarin.Forms.Application.Current?.MainPage == null)
                    Console.WriteLine($"The {args[0]} head ({name}) loaded no Forms application: its activity does not start one yet.");
            }, null, 6000, Timeout.Infinite);
            Console.ReadLine();
            waiting.Dispose();
            return 0;
        }
    }
}
