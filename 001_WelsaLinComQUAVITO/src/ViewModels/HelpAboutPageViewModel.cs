using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Strings;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    public class HelpAboutPageViewModel : BindableBase
    {
        public string AppDeviceInfo => $"{App.DeviceOsAndVer}\n{App.DisplaySize}\" {App.DisplayRes}\nModel {App.DeviceModel}";

        /// <summary>
        /// Counts of 1 and 2 get their own wording; any other count goes through the N-times
        /// string.
        /// </summary>
        public string AppRunTimesCount => AppSettings.AppRunTimesCount == 1 ? AppStrings.AppRunOnce : AppSettings.AppRunTimesCount == 2 ? AppStrings.AppRunTwice : string.Format(AppStrings.AppRunNtimes, AppSettings.AppRunTimesCount);
    }
}
