using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.QUAVITO.Settings;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// What the home and activity tabs show around the lists: the user's nickname, the startup
    /// greeting, the landing message and the status bar.
    /// </summary>
    public class MainPageViewModel : BindableBase
    {
        private string landingPageMessage = string.Empty;
        private bool isStartupGreetingVisible;
        private bool isStatusBarVisible;
        private string statusBarMessageIcon;

        public string NickNameOnHomePage => AppSettings.NickName;

        public string LandingPageMessage
        {
            get => landingPageMessage;
            set => Set(ref landingPageMessage, value);
        }

        public bool IsStartupGreetingVisible
        {
            get => isStartupGreetingVisible;
            set => Set(ref isStartupGreetingVisible, value);
        }

        public bool IsStatusBarVisible
        {
            get => isStatusBarVisible;
            set => Set(ref isStatusBarVisible, value);
        }

        public string StatusBarMessageIcon
        {
            get => statusBarMessageIcon;
            set => Set(ref statusBarMessageIcon, value);
        }
    }
}
