using Android.App;
using Android.Content.PM;

using Xamarin.Essentials;

namespace WelsaLin.Com.Q2A.Droid
{
    [Activity(Theme = "@style/MainTheme", Icon = "@mipmap/icon",
        MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Static activity reference that KeyboardVisibility uses for system services and the
        /// window.
        /// </summary>
        internal static MainActivity LocalContext { get; private set; }
    }
}
