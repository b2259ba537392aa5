using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelsaLin.Com.Tests
{
    /// <summary>
    /// Gives the test run a fresh stand-in device: its data folder, the backend folder and the
    /// local-data folder point at new temporary folders before any app code runs.
    /// </summary>
    static class Device
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "welsalin-tests-" + Guid.NewGuid().ToString("N"));
            foreach (var (variable, folder) in new[] { ("ANDROID_DATA", "device"), ("MOBILE_SERVICE_DATA", "backend"), ("XDG_DATA_HOME", "local") })
            {
                Directory.CreateDirectory(Path.Combine(Root, folder));
                Environment.SetEnvironmentVariable(variable, Path.Combine(Root, folder));
            }
        }
    }
}
