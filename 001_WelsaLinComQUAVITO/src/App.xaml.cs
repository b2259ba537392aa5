using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Essentials;

using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.ViewModels;
using WelsaLin.Com.QUAVITO.Services;
using WelsaLin.Com.QUAVITO.Navigation;
using WelsaLin.Com.QUAVITO.Strings;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Utilities;

namespace WelsaLin.Com.QUAVITO
{
    public partial class App : Application
    {
        #region "General Properties."
        public static App Instance => (App)Application.Current;
        public static bool IsPushNotificationRegstered { get; set; } = false;
        public string PopUpInputText { get; set; }
        public string WhereAt { get; set; }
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

        public static string CurrentPageName { get; set; }

        public static string Name { get; } = AppInfo.Name;
        public static string PackageName { get; } = AppInfo.PackageName;
        public static string VersionString { get; } = AppInfo.VersionString;

        /// <summary>
        /// BuildString must be a plain integer. Otherwise Convert.ToInt32 throws while the type is
        /// being initialised.
        /// </summary>
        public static int VersionNumber { get; } = Convert.ToInt32(AppInfo.BuildString);

        public static bool IsServerPullSyncDetected { get; set; } = false;
        public static bool IsServerRefreshRequired { get; set; } = false;
        public bool HasCheckedForAppUpdate { get; set; } = false;

        //-Added this boolean IsToTrySyncRefresh to make sure that "redundant refresh" will not happen more than 1 time - 24-Oct-2019 
        public bool IsStartUp { get; set; } = true;
        public bool IsToTrySyncRefresh { get; set; } = true;

        public static bool IsMultiSelectMode { get; set; } = true;

        public static bool IsPaused { get; set; } = false;
        /// <summary>
        /// Set false when the home page appears and true once a sync of the local data succeeds.
        /// </summary>
        public static bool DataRefreshed { get; set; } = false;
        public static int TipMessageIndex { get; set; }
        public static string TipMessage { get; set; } = string.Empty;

        public DateTime LastSyncDateTime { get; set; }
        public bool IsLastSyncSuccess { get; set; }
        public int HasCancelledAuthentication { get; set; }
        #endregion

        #region "Construstors."
        public App()
        {
            InitializeComponent();

            try
            {
                AppSettings.StartUpDateTime = DateTime.UtcNow;

                // Subtracting MaxValue from the current time gives a negative span, so the
                // 30-minute check in TimedTask cannot fire until LastSyncDateTime is set to a real
                // time.
                LastSyncDateTime = DateTime.MaxValue; //-Also resetted at Contentpage Initialization - 24-Oct-2019 T1519

                if (Network.Current.IsInternetAvailable)
                {
                    AppSettings.AppRunTimesCount = AppSettings.AppRunTimesCount; //-Marking it as dirty to Save immediately - 24-Oct-2019 T1519  
                }

                if (string.IsNullOrEmpty(AppSettings.UserIdEmail) && !string.IsNullOrEmpty(AppSettings.EmailAddress)) AppSettings.UserIdEmail = AppSettings.EmailAddress;

                // Below build 1906201 the install date is overwritten on every launch. From that
                // build on it is set once, and only while it is still MinValue.
                if (VersionNumber < 1906201)
                {
                    AppSettings.DateTimeAppInstalled = DateTime.UtcNow; //-Existing Video Play is throwing error, that will take care of it - 1906201 
                }
                else if (AppSettings.DateTimeAppInstalled == DateTime.MinValue) AppSettings.DateTimeAppInstalled = AppSettings.StartUpDateTime;


                // This must run before the increment below. The count is 0 only on the first run,
                // so these settings are switched on once, and only on UWP.
                if (AppSettings.AppRunTimesCount == 0 && DeviceInfo.Platform == DevicePlatform.UWP)
                {
                    AppSettings.IsStartupStatusCheckEnabled = true;
                    AppSettings.IsNetworkEnabledSetting = true;
                }

                AppSettings.AppRunTimesCount = AppSettings.AppRunTimesCount + 1;

                DeviceOsAndVer = DeviceInfo.Platform == DevicePlatform.UWP ? "Windows" : DeviceInfo.Platform.ToString();

                DeviceOsAndVer = DeviceOsAndVer + " " + DeviceInfo.VersionString;

                // The larger side always comes first. For example, 1080 x 1920 becomes "(1920 x
                // 1080 pixels)".
                DisplayRes = (ScreenWidthInRawPixels > ScreenHeightInRawPixels) ? string.Format("({0} x {1} pixels)", ScreenWidthInRawPixels, ScreenHeightInRawPixels) : string.Format("({0} x {1} pixels)", ScreenHeightInRawPixels, ScreenWidthInRawPixels);

                DeviceModel = DeviceInfo.Model + " (" + DeviceInfo.Manufacturer + ")";
            }
            catch { }

            // The size is computed only when no real value has been set yet.
            if (DisplaySize <= 0.1) DisplaySize = GetDisplaySize();

            // Fires every 180 seconds and always returns true, so it repeats for the life of the
            // app. TimedTask is not awaited, so a tick never waits for the update check to finish.
            Device.StartTimer(TimeSpan.FromSeconds(180), () => { TimedTask().ContinueWith(t => { return true; }); return true; }); //-The Timer has been enabled to Check Sync after every 30 minutes of inactivity, regardless of foreground/background - 25-Oct-2019 

            Instance.GoHomeWithClearedNavigation();
        }

        async Task TimedTask()
        {
            // Any activity recorded since the last tick counts. The stack is cleared below, so
            // each tick sees only what happened since the previous one.
            if (Utilities.Activity.Stack.Count > 0 || IsServerPullSyncDetected)
            {
                if (IsServerPullSyncDetected)
                {
                    IsServerPullSyncDetected = false;
                    IsToTrySyncRefresh = true;
                }
                else if (DateTime.UtcNow.Subtract(Instance.LastSyncDateTime).TotalSeconds > 30 * 60) // A full 30 minutes of continuous inactivity and no one to see that app is in background or foreground, so that it refreshes itself
                {
                    IsToTrySyncRefresh = true;
                }

                Utilities.Activity.Stack.Clear();
            }
            else if (AppSettings.IsCheckUpdateEnabled && !Instance.HasCheckedForAppUpdate)
            {
                //- First ever is on Startup, donot check any more after this. It should be user initiated in-app or from Settings - 18-Jul-2019 
                Instance.HasCheckedForAppUpdate = true;

                await Check.ForUpdate(false); //-> Success Dialog - "Latest Version already installed" with OK button is done by method - 18-Jul-2019  
            }
        }

        #endregion "Construstors."

        #region "Methods."
        /// <summary>
        /// Replacing MainPage discards the whole navigation stack.
        /// </summary>
        public void GoHomeWithClearedNavigation(string tab = "")
        {
            Instance.MainPage = new CustomNavigationPage(new Views.MainPage(tab))
            {
                BarBackgroundColor = Color.FromHex("#FFB71C1C"),
                BarTextColor = Color.White
            };
        }

        protected override void OnStart()
        {
            // The culture is applied only on iOS and Android, both to the string resources and to
            // the platform locale.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppStrings.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
            }

            // Handle when your app starts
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
        /// The logical diagonal times ScaleFactor gives raw pixels, divided by the smaller DPI. For
        /// example, 360x640 at scale 3 gives 2202.9 px; at 420 dpi that is 5.2.
        /// </summary>
        private static double GetDisplaySize()
        {
            double width = ScreenWidth;
            double height = ScreenHeight;

            var diagonalPixels = Math.Sqrt(width * width + height * height) * ScaleFactor;
            var size = diagonalPixels / RawDpiX;

            if (RawDpiY <= RawDpiX)
                size = diagonalPixels / RawDpiY;

            size = Math.Round(size, 1);
            // Sizes that round close to 17.3 or 7.0 are snapped to those values.
            if (size >= 17.0 && size <= 17.3) size = 17.3;
            else if (size >= 6.9 && size <= 7.0) size = 7.0;

            return size;
        }

        #endregion "Methods."
    }
}
