using WelsaLin.Com.Q2A.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.Q2A.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMSmailPage : ContentPage
    {
        /// <summary>
        /// The settings page passes its view model, so the sign-in can report back to it.
        /// </summary>
        public LoginMSmailPage(object settingViewModel)
        {
            InitializeComponent();
            BindingContext = new LoginMSMailPageViewModel { SettingViewModel = settingViewModel as SettingsPageViewModel };

            this.Title = "Login";
        }
    }
}
