/*
 * Shows an input popup and polls the shared App.Instance.PopUpInputText until other code sets it;
 * for passwords, the text is then saved to secure storage or removed if blank.
 */
#nullable enable
using System.Threading.Tasks;
using WelsaLin.Com.Popup.Services;
using Xamarin.Essentials;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.Q2A.Views;

namespace WelsaLin.Com.Q2A
{
    public class TextInput
    {
        public static async Task GetAsync(string? placeHolder = null, bool IsPassword = false, bool IsToShowIncorrectPwd = false, bool IsValidateMatch = false, string? HeaderText = null)
        {
            var popup = new PopUpPage(placeHolder, IsPassword, IsToShowIncorrectPwd, IsValidateMatch, HeaderText);
            await PopupNavigation.Instance.PushAsync(popup);
            // Cleared after the push so the loop waits for a new value, not a previous one.
            App.Instance.PopUpInputText = null!;
            // There is no timeout: this returns only after the text becomes non-null.
            while (App.Instance.PopUpInputText == null)
            {
                await Task.Delay(200);
            }
            if (IsPassword) 
            {
                try
                { 
                    if (!App.Instance.PopUpInputText.IsBlank())
                        await SecureStorage.SetAsync("cipher", App.Instance.PopUpInputText);
                    else 
                    { 
                        SecureStorage.Remove("cipher");
                        await SecureStorage.GetAsync("cipher");
                    };
                    // Emptied so the password text does not stay in the shared property.
                    App.Instance.PopUpInputText = string.Empty;
                }
                catch (System.Exception) { };
            }
        }
    }
}
