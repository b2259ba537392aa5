// Stand-in for Xamarin.Essentials (device side): where the stand-in device keeps its data and
// which head application is running on it. Not a port of the package.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

[assembly: InternalsVisibleTo("Microsoft.Azure.Mobile.Client")]

namespace Xamarin.Essentials
{
    static class Device
    {
        static Assembly head;
        static XElement manifest;

        /// <summary>The running head (the assembly that ships Properties/AndroidManifest.xml).</summary>
        internal static Assembly Head
        {
            get => head ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"));
            set { head = value; manifest = null; }
        }

        internal static XElement Manifest
        {
            get
            {
                if (manifest == null)
                {
                    var asm = Head ?? throw new InvalidOperationException("No head application with an AndroidManifest.xml is loaded.");
                    using (var stream = asm.GetManifestResourceStream("AndroidManifest.xml"))
                        manifest = XElement.Load(stream);
                }
                return manifest;
            }
        }

        /// <summary>ANDROID_DATA, or a folder under the user's local data folder.</summary>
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

        /// <summary>The running application's own folder on the device: DATA/data/PACKAGE.</summary>
        internal static string AppFolder
        {
            get
            {
                var dir = Path.Combine(DataFolder, "data", AppInfo.PackageName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
