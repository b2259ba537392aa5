using Newtonsoft.Json.Linq;
using Plugin.GoogleClient.Shared;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// The same sign-in with a Microsoft account, whose token carries Microsoft Graph fields.
    /// </summary>
    public class LoginMSMailPageViewModel : LoginGMailPageViewModel
    {
        protected override GoogleUser ToUser(JObject token) => new GoogleUser
        {
            Email = token["userPrincipalName"]?.ToString().Trim(),
            Name = token["displayName"]?.ToString().Trim(),
            GivenName = token["givenName"]?.ToString().Trim(),
            Id = token["id"]?.ToString().Trim(),
            FamilyName = token["surname"]?.ToString().Trim(),
        };
    }
}
