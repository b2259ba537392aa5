using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Plugin.GoogleClient.Shared;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.QUAVITO.Settings;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// Signs the user in through the platform's IAuthentication, keeps the account's e-mail in the
    /// settings that User.IsAuthenticated checks, and registers the account as a member.
    /// </summary>
    public class LoginGMailPageViewModel : BindableBase
    {
        private bool isLoggedIn = User.Current.IsLoggedIn;
        private bool isPleaseWaitVisible;
        private bool isWhyLogin = true;

        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set => Set(ref isLoggedIn, value);
        }

        public bool IsPleaseWaitVisible
        {
            get => isPleaseWaitVisible;
            set => Set(ref isPleaseWaitVisible, value);
        }

        /// <summary>
        /// True shows the "why sign in" question, false its answer.
        /// </summary>
        public bool IsWhyLogin
        {
            get => isWhyLogin;
            set => Set(ref isWhyLogin, value);
        }

        public ICommand LoginCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand AbortLoginCommand { get; }

        /// <summary>
        /// "hide" folds the answer away; any other parameter ("google", "show") shows it.
        /// </summary>
        public ICommand ShowWhyLoginViaEmail { get; }

        public LoginGMailPageViewModel()
        {
            LoginCommand = new Command(async () => await LoginAsync());
            LogoutCommand = new Command(async () => await LogoutAsync());
            AbortLoginCommand = new Command(async () => await AbortLoginAsync());
            ShowWhyLoginViaEmail = new Command<string>(arg => IsWhyLogin = arg == "hide");
        }

        /// <summary>
        /// Tries the silent sign-in first, then the interactive one. Without an account e-mail
        /// nothing is written and the user stays signed out. The e-mail is kept in lower case, so
        /// every hash taken of it matches.
        /// </summary>
        public async Task LoginAsync()
        {
            IsPleaseWaitVisible = true;

            var authentication = DependencyService.Get<IAuthentication>();
            JObject token = null;
            try
            {
                token = await authentication.GetAuthTokenSilent();
            }
            catch { }

            if (token == null)
            {
                token = await authentication.GetAuthTokenInteractive();
            }

            GoogleUser user = token == null ? null : ToUser(token);
            if (string.IsNullOrEmpty(user?.Email))
            {
                IsPleaseWaitVisible = false;
                return;
            }

            string email = user.Email.Trim().ToLower();
            AppSettings.EmailAddress = email;
            AppSettings.UserIdEmail = email;
            User.Current.SignedInUser = user;
            User.Current.IsLoggedIn = true;

            // A returning member keeps its record and creation date; a new one is added.
            var member = await CloudLexiconManager.DefaultManager.GetMemberByEmailAsync(email);
            await CloudLexiconManager.DefaultManager.UpdateMemberInfoAsync(member?.Id, email, user, member?.CreatedAt);

            IsLoggedIn = true;
            IsPleaseWaitVisible = false;
        }

        /// <summary>
        /// The Google token is the serialized GoogleUser.
        /// </summary>
        protected virtual GoogleUser ToUser(JObject token) => token.ToObject<GoogleUser>();

        public async Task LogoutAsync()
        {
            await DependencyService.Get<IAuthentication>().Logout();
            User.Current.IsLoggedIn = false;
            User.Current.SignedInUser = null;
            IsLoggedIn = false;
        }

        /// <summary>
        /// Leaves the page as the back button does, recording that sign-in was cancelled.
        /// </summary>
        public async Task AbortLoginAsync()
        {
            IsPleaseWaitVisible = false;
            App.Instance.HasCancelledAuthentication = 1;
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
