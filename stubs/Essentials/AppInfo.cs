// Stand-in for Xamarin.Essentials.AppInfo: read from the running head's AndroidManifest.xml.
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public static string PackageName => (string)Device.Manifest.Attribute("package");

        /// <summary>
        /// Gives the raw label attribute, so a resource reference stays unresolved, unlike
        /// Essentials.
        /// </summary>
        public static string Name => (string)Device.Manifest.Element("application")?.Attribute(android + "label");

        public static string VersionString => (string)Device.Manifest.Attribute(android + "versionName");

        public static string BuildString => (string)Device.Manifest.Attribute(android + "versionCode");
    }
}
