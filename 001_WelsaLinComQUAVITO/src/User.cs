using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.GoogleClient.Shared;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO
{
    /// <summary>
    /// Single sign-in state for the app, reached through Current.
    /// </summary>
    public class User
    {
        public static User Current = new User();
        public bool IsLoggedIn { get; set; } = false;
        public GoogleUser SignedInUser { get; set; } = null;

        private User()
        {

        }

        /// <summary>
        /// Returns true only when the user is signed in, the account email matches a saved address
        /// and the nickname has at least 5 characters; otherwise it may open the login page or
        /// prompt for a nickname.
        /// </summary>
        public async Task<bool> IsAuthenticated()
        {
            bool isToLogin = false;

            // if not logged use to enter email address try to take the user to login page
            if (AppSettings.EmailAddress.Length < 6 && AppSettings.EmailAddressAlternate.Length < 6)
            {
                isToLogin = true;
            }
            else if (!IsLoggedIn)
            {
                // A null result means there was no silent sign-in, and the user is sent to the
                // login page.
                JObject token = await DependencyService.Get<IAuthentication>().GetAuthTokenSilent();
                if (token != null)
                {
                    // On UWP the token holds Microsoft Graph-style fields, so the GoogleUser is
                    // filled in by hand; a missing field throws here.
                    if (Device.RuntimePlatform == "UWP")
                    {
                        GoogleUser googleUser = new GoogleUser();
                        googleUser.Email = token["userPrincipalName"].ToString().Trim();
                        googleUser.Name = token["displayName"].ToString().Trim();
                        googleUser.GivenName = token["givenName"].ToString().Trim();
                        googleUser.Id = token["id"].ToString().Trim();
                        googleUser.FamilyName = token["surname"].ToString().Trim();
                        SignedInUser = googleUser;
                    }
                    else
                    {
                        SignedInUser = token.ToObject<GoogleUser>();
                    }
                }
                else
                {
                    SignedInUser = null;
                }

                if (token == null || SignedInUser?.Email == null)
                {
                    isToLogin = true;
                }
                else
                {
                    // Compared without case; either the main or the alternate saved address may
                    // match.
                    if ((AppSettings.EmailAddress.ToLower() != SignedInUser?.Email?.ToLower()) && (AppSettings.EmailAddressAlternate.ToLower() != SignedInUser?.Email?.ToLower()))
                    {
                        isToLogin = true;
                    }
                    else
                    {
                        IsLoggedIn = true;
                    }
                }
            }
            else
            {
                // Already signed in: without a nickname, the result is the nickname lookup, which
                // offers Settings when it finds none.
                if (string.IsNullOrEmpty(AppSettings.NickName))
                {
                    // try to get if it was previously set by this user.
                    return await TryToGetPreviousNickName();
                }
                return true;
            }

            if (isToLogin)
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginMSmailPage());
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginGmailPage());
                }
                return false;
            }

            if (string.IsNullOrEmpty(AppSettings.NickName))
            {
                // try to get if it was previously set by this user.
                if (!await TryToGetPreviousNickName())
                {
                    return false;
                }
            }

            // The nickname needs at least the 5 characters Settings asks for, e.g. "abcde"; an
            // email must be longer than 5.
            return (!string.IsNullOrEmpty(AppSettings.NickName) && AppSettings.NickName.Length > 4) &&
                   ((AppSettings.EmailAddress.Length > 5) || (AppSettings.EmailAddressAlternate.Length > 5)) &&
                   IsLoggedIn;
        }

        /// <summary>
        /// Looks the nickname up in the cloud by the user's email; with noPrompt it returns false
        /// quietly when none is found, otherwise it offers Settings.
        /// </summary>
        public async Task<bool> TryToGetPreviousNickName(bool noPrompt = false)
        {
            var nickName4UserEmail = await CloudLexiconManager.DefaultManager.GetNickNameByEmailAsync(AppSettings.UserIdEmail.ToLower(), false);
            if (string.IsNullOrEmpty(nickName4UserEmail))
            {
                if (noPrompt)
                {
                    return false;
                }
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.Name, Strings.AppStrings.SetYourNickName, Strings.AppStrings.GoToSettings, Strings.AppStrings.Cancel))
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new SettingsPage(true));
                }
                return false;
            }
            else
            {
                AppSettings.NickName = nickName4UserEmail;
            }
            return true;
        }
    }
}
