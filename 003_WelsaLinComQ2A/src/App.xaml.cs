/*
 * Sets up the application: it applies the interface culture and builds the navigation root, counts
 * runs and records device, OS and screen details in static properties. Screen metrics are held in
 * static setters that the constructor reads as they stand when it runs; the display size in inches
 * is worked out from them only when no usable value was already set. RestartHomeNavigation can be
 * called again later to rebuild the root page, optionally re-applying the culture first.
 */
using WelsaLin.Com.Q2A.Strings;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using WelsaLin.Com.Q2A.Views;
using WelsaLin.Com.QUAVITO.Contract;
using System.Globalization;
using WelsaLin.Com.Q2A.Settings;

namespace WelsaLin.Com.Q2A
{
    public partial class App : Application
    {
        public static App Instance => (App)App.Current;


        public string PopUpInputText { get; set; }
        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        public static double ScreenWidthInRawPixels { get; set; }
        public static double ScreenHeightInRawPixels { get; set; }

        public static double RawDpiX { get; set; }
        public static double RawDpiY { get; set; }

        public static double ScaleFactor { get; set; }

        public static double DisplaySize { get; set; }

        public static string DisplayRes { get; private set; }
        public static string DeviceOsAndVer { get; private set; }

        public static string DeviceModel { get; private set; }

        public static bool IsOromoUiBeforeSetting { get; set; }

        public bool IsStartUp { get; set; } = true;
        public App()
        {
            InitializeComponent();
            // Culture is applied before the root page is built so that the new MainPage resolves
            // its strings in that culture.
            Instance.RestartHomeNavigation(true);
            // Adds one to the stored run count each time the application object is constructed.
            AppSettings.AppRunTimesCount = AppSettings.AppRunTimesCount + 1;

            // UWP is reported as "Windows"; other platforms use their enum name, and the version
            // is then appended, e.g. "Android 11".
            DeviceOsAndVer = DeviceInfo.Platform == DevicePlatform.UWP ? "Windows" : DeviceInfo.Platform.ToString();
            DeviceOsAndVer = $"{DeviceOsAndVer} {DeviceInfo.VersionString}";

            // Puts the larger raw dimension first regardless of orientation, e.g. 1080 and 2340
            // give "(2340 x 1080 pixels)"; values still at 0 print as zeros.
            DisplayRes = ScreenWidthInRawPixels > ScreenHeightInRawPixels ? $"({ScreenWidthInRawPixels} x {ScreenHeightInRawPixels} pixels)" : $"({ScreenHeightInRawPixels} x {ScreenWidthInRawPixels} pixels)";


            DeviceModel = $"{DeviceInfo.Model} ({DeviceInfo.Manufacturer})";

            // A value at or below 0.1 counts as unset, so the size is computed from the screen
            // statics.
            if (DisplaySize <= 0.1)
            {
                DisplaySize = GetDisplaySize();
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts

            if (Device.RuntimePlatform == Device.iOS)
            {
            }
            else if (Device.RuntimePlatform == Device.Android)
            {

            }

        }

        protected override void OnSleep()
        {

            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes

        }

        /// <summary>
        /// Diagonal of the scaled screen size multiplied by ScaleFactor gives pixels, then divided
        /// by the smaller DPI. E.g. 360 x 780 gives a diagonal of about 859.1; at scale 3 that is
        /// about 2577.2 pixels, and at 420 DPI about 6.14, rounded to 6.1.
        /// </summary>
        private static double GetDisplaySize()
        {
            double screenWidth = App.ScreenWidth;
            double screenHeight = App.ScreenHeight;

            double sqrWidth = screenWidth * screenWidth;
            double sqrHeight = screenHeight * screenHeight;

            double diagonal = Math.Sqrt(sqrWidth + sqrHeight);

            double scaleFactor = App.ScaleFactor;

            double diagonalInPixels = diagonal * scaleFactor;

            double displaySize = diagonalInPixels / App.RawDpiX;

            // Uses RawDpiY whenever it does not exceed RawDpiX, so the lower of the two DPI values
            // wins.
            if (App.RawDpiY <= App.RawDpiX)
            {
                displaySize = diagonalInPixels / App.RawDpiY;
            }

            displaySize = Math.Round(displaySize, 1);

            // Results from 17.0 to 17.3 snap to 17.3, and 6.9 to 7.0 snap to 7.0.
            if (displaySize >= 17 && displaySize <= 17.3)
            {
                displaySize = 17.3;
            }
            else if (displaySize >= 6.9 && displaySize <= 7.0)
            {
                displaySize = 7.0;
            }

            return displaySize;
        }

        /// <summary>
        /// Replaces the whole MainPage, discarding the current navigation stack; the bar colour
        /// follows the dark-theme setting.
        /// </summary>
        public void RestartHomeNavigation(bool isToSetUi = false)
        {
            if (isToSetUi)
            {
                // The Oromo setting selects the fixed "sw" culture; otherwise the platform's
                // current culture is used.
                CultureInfo currCultureInfo = (AppSettings.IsOromoUserInterface) ? new CultureInfo("sw") : DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                DependencyService.Get<ILocalize>().SetLocale(currCultureInfo);

                Strings.AppStrings.Culture = currCultureInfo;
            }

            MainPage = new NavigationPage(new MainPage(null))
            {
                BarBackgroundColor = Color.FromHex(AppSettings.IsAppInDarkTheme ? "#FF78909C" : "#FFB71C1C"),
                BarTextColor = Color.White
            };
        }

        public static bool IsMultiSelectMode { get; set; } = true;

        public static string Name { get; } = AppInfo.Name;

        public static string PackageName { get; } = AppInfo.PackageName;

        public static string VersionString { get; } = AppInfo.VersionString;

        /// <summary>
        /// Parsed during type initialization; a non-numeric build string makes Convert.ToInt32
        /// throw.
        /// </summary>
        public static int VersionNumber { get; } = Convert.ToInt32(AppInfo.BuildString);

        public static CultureInfo OromoUserInterface { get; private set; } = new CultureInfo("sw");

        public static bool IsSettingChanged = false;

    }
}
