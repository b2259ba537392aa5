// Stand-in for Xamarin.Forms.Forms of the Xamarin.Forms Android platform: Init makes Forms run
// headless on the stand-in device (platform services on the main looper, device info, system
// resources, and the heads' [assembly: Dependency/ExportRenderer/ExportEffect] registered).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static Assembly[] assemblies = new Assembly[0];

        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            assemblies = assemblies.Union(Closure(activity.GetType().Assembly)).ToArray();
            if (!IsInitialized)
            {
                Device.PlatformServices = new PlatformServices();
                Device.Info = new StandInDeviceInfo();
                // The idiom is always Phone here and RequestedTheme is always Light, where
                // Xamarin.Forms on Android reads both from the device.
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                Platform.Android.Platform.Subscribe();
                IsInitialized = true;
            }
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        /// <summary>The head and the assemblies that ship with it, as its package holds them: what it
        /// references, directly or not, and every other assembly beside it (framework and test-runner
        /// assemblies left out).</summary>
        static IEnumerable<Assembly> Closure(Assembly head)
        {
            var names = new List<AssemblyName> { head.GetName(), typeof(Forms).Assembly.GetName() };
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(head.Location), "*.dll"))
            {
                try { names.Add(AssemblyName.GetAssemblyName(file)); }
                catch (BadImageFormatException) { }
            }
            var found = new List<Assembly>();
            for (int i = 0; i < names.Count; i++)
            {
                var name = names[i];
                if (new[] { "System", "Microsoft", "netstandard", "mscorlib", "xunit", "testhost" }.Any(name.Name.StartsWith) || found.Any(a => a.GetName().Name == name.Name))
                    continue;
                try { found.Add(Assembly.Load(name)); }
                catch (IOException) { continue; }
                names.AddRange(found[found.Count - 1].GetReferencedAssemblies());
            }
            return found;
        }

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => assemblies;

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            /// <summary>Android's text sizes in dp.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await http.GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
            }

            /// <summary>
            /// Xamarin.Forms on Android returns the app's isolated storage here; the stub always
            /// throws, so code that saves through it fails.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The stand-in device has no isolated storage.");

            /// <summary>
            /// This only logs the address, where Xamarin.Forms on Android starts an activity to
            /// open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => global::Android.Util.Log.Info("open", uri.ToString());

            /// <summary>Calls back on the main thread after each interval until the callback returns false.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => global::Android.Util.Log.Info("forms", "quit");

            /// <summary>There are no native views to measure; every view asks for a line of text's size.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        }

        /// <summary>Animation frames every 16 ms on the main thread.</summary>
        sealed class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() =>
                timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        sealed class StandInDeviceInfo : DeviceInfo
        {
            static readonly global::Android.Util.DisplayMetrics display = new global::Android.Util.DisplayMetrics();

            public override Size PixelScreenSize => new Size(display.WidthPixels, display.HeightPixels);

            public override Size ScaledScreenSize => new Size(display.WidthPixels / display.Density, display.HeightPixels / display.Density);

            public override double ScalingFactor => display.Density;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// This is always an empty dictionary, so the style keys that Xamarin.Forms on Android
            /// supplies as system resources are missing.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }
}
