/*
 * Supplies the about page with the app name, version, device details, run count and a command that
 * opens links.
 */
using System;
using System.Windows.Input;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.ViewModels
{
    public class HelpAboutPageViewModel : BindableBase
    {
        /// <summary>
        /// Measured once when the view model is created, so the figure stays fixed while the page
        /// is open.
        /// </summary>
        private string memUsage = GC.GetTotalMemory(false).ToMegaByte(true);

        public HelpAboutPageViewModel()
        {
        }

        public string AppDeviceInfo => $"{App.DeviceOsAndVer}\n{App.DisplaySize}\" {App.DisplayRes}\nModel {App.DeviceModel}\n{AppStrings.PeakMemoryUsage} {memUsage}";
        public string AppName => App.Name;

        public string AppVersion => string.Format(AppStrings.AppVersion, App.VersionString);
        /// <summary>
        /// Picks the wording by count: 1 gives the once text, 2 the twice text, and any other
        /// count, such as 5, is formatted into the N-times text.
        /// </summary>
        public string AppRunTimesCount => AppSettings.AppRunTimesCount == 1 ? AppStrings.AppRunOnce : AppSettings.AppRunTimesCount == 2 ? AppStrings.AppRunTwice : string.Format(AppStrings.AppRunNtimes, AppSettings.AppRunTimesCount);

        /// <summary>
        /// Each read builds a new command. The bound string must be an absolute URI, or the Uri
        /// constructor throws.
        /// </summary>
        public ICommand UrlClickCommand => new Command<string>(url => Device.OpenUri(new Uri(url)));
    }
}
