/*
 * Android entry activity that starts Xamarin.Essentials and Xamarin.Forms and stores itself where
 * KeyboardVisibility reads its window and services. It then copies display metrics into App's
 * static fields, hands the back-press action to MainPage, registers the keyboard service and loads
 * App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using WelsaLin.Com.Q2A.Contract;
using WelsaLin.Com.Q2A.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Droid
{
    /// <summary>
    /// Rotation and screen size changes are handled without recreating the activity, so OnCreate
    /// does not rerun and the stored metrics keep their values from creation.
    /// </summary>
    [Activity(Theme = "@style/MainTheme", Icon = "@mipmap/icon",
        MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        internal static MainActivity LocalContext { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            LocalContext = this;

            // The App constructor works out the display size and resolution from these
            var metrics = Resources.DisplayMetrics;
            // Example: 1080 raw pixels at density 2.625 gives 411 after truncation.
            App.ScreenWidth = (int)(metrics.WidthPixels / metrics.Density);
            App.ScreenHeight = (int)(metrics.HeightPixels / metrics.Density);
            App.ScreenWidthInRawPixels = metrics.WidthPixels;
            App.ScreenHeightInRawPixels = metrics.HeightPixels;
            App.RawDpiX = metrics.Xdpi;
            App.RawDpiY = metrics.Ydpi;
            App.ScaleFactor = metrics.Density;

            // Exit confirmed on the main page goes on as the Back key
            MainPage.EmulateBackPressed = OnBackPressed;

            DependencyService.Register<IKeyboardVisibility, KeyboardVisibility>();

            LoadApplication(new App());
        }
    }
}
