/*
 * Signs the user in through an authentication service from DependencyService, trying a silent
 * token before an interactive one. After sign-in it loops on coupon validation against the user's
 * e-mail, storing the coupon in settings. A valid coupon enables the English interface. It then
 * pops the current page.
 */
using System.Windows.Input;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Mvvm;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.ViewModels
{
    public class LoginMSMailPageViewModel : BindableBase
    {
        private bool isLoggedIn;
        private bool isPleaseWaitVisible;

        public bool IsLoggedIn
        {
            get { return this.isLoggedIn; }
            set { Set(ref this.isLoggedIn, value); }
        }

        public bool IsPleaseWaitVisible
        {
            get { return this.isPleaseWaitVisible; }
            set { Set(ref this.isPleaseWaitVisible, value); }
        }

        public ICommand LoginCommand { get; set; }

        public ICommand LogoutCommand { get; set; }

        public SettingsPageViewModel SettingViewModel { get; set; }

        /// <summary>
        /// Both commands are wired here, so they exist before any view binds to them.
        /// </summary>
        public LoginMSMailPageViewModel()
        {
            this.LoginCommand = new Command(LoginAsync);
            this.LogoutCommand = new Command(Logout);
        }

        /// <summary>
        /// The silent token attempt may throw; any failure is swallowed and falls back to
        /// interactive sign-in. If both give null, the wait indicator is hidden and nothing else
        /// happens.
        /// </summary>
        public async void LoginAsync()
        {
            IsPleaseWaitVisible = true;

            JObject user = null;

            try
            {
                user = await DependencyService.Get<IAuthentication>().GetAuthTokenSilent();
            }
            catch { }

            if (user == null)
            {
                user = await DependencyService.Get<IAuthentication>().GetAuthTokenInteractive();
            }

            if (user != null)
            {
                // The e-mail is trimmed and lower-cased, and it stays null when the field is
                // absent. The coupon check receives this value.
                var email = user["userPrincipalName"]?.ToString()?.Trim()?.ToLower();
                // Unlike the e-mail lookup, these fields are read without null checks, so a
                // missing givenName, surname or displayName throws here.
                var givenName = user["givenName"].ToString().Trim();
                var surname = user["surname"].ToString().Trim();
                var displayName = user["displayName"].ToString().Trim();

                // The wait indicator is hidden before the coupon loop because that loop may show
                // further dialogs.
                this.IsLoggedIn = true;
                IsPleaseWaitVisible = false;

                // Repeats until the stored coupon validates for this e-mail or the user submits an
                // empty entry.
                while (true)
                {
                    var (isValid, message) = Utilities.AppCoupon.IsValid(Settings.AppSettings.ValidationCode, email);
                    if (isValid)
                    {
                        Settings.AppSettings.IsEngUiCouponEnabled = true;
                        await Application.Current.MainPage.DisplayAlert(
                            App.Name, "You're all set " + givenName + ".\n\nYour App will now work both in Afan Oromo and in English.", Strings.AppStrings.OKEng);

                        break;
                    }
                    else
                    {
                        await TextInput.GetAsync("Enter your coupon and try again.", HeaderText: message);
                        // The popup text is read only after the awaited prompt returns. The
                        // trimmed entry replaces the stored code, and the next pass checks that
                        // code.
                        Settings.AppSettings.ValidationCode = App.Instance.PopUpInputText?.Trim();

                        if (string.IsNullOrEmpty(Settings.AppSettings.ValidationCode)) break;
                    }
                }

                // Reached after a valid coupon and after an empty entry alike, so the page is left
                // either way.
                await Application.Current.MainPage.Navigation.PopAsync();

                return;
            }

            IsPleaseWaitVisible = false;
        }


        public async void Logout()
        {
            // The flag is cleared only after the service call completes.
            await DependencyService.Get<IAuthentication>().Logout();
            this.IsLoggedIn = false;
        }
    }
}
