using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Views;
using WelsaLin.Com.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelsaLin.Com.QUAVITO
{
    public class TextInput
    {
        /// <summary>
        /// Shows the input pop-up and polls until it sets App.Instance.PopUpInputText, so it only
        /// completes once that value is non-null.
        /// </summary>
        public static async Task GetAsync(string placeHolder = null,
                                          bool IsPassword = false,
                                          bool IsToShowIncorrectPwd = false,
                                          bool IsValidateMatch = false,
                                          string HeaderText = null
                                          )
        {
            var page = new PopUpPage(placeHolder, IsPassword, IsToShowIncorrectPwd, IsValidateMatch, HeaderText);
            // Cleared before the push, so a value left over from an earlier prompt cannot end the
            // wait at once, and an answer given while the pop-up still animates is kept.
            App.Instance.PopUpInputText = null;
            await PopupNavigation.Instance.PushAsync(page, true);

            while (App.Instance.PopUpInputText == null)
            {
                await Task.Delay(200);
            }

            // A non-blank password is stored under "cipher"; a blank one removes the stored entry.
            if (IsPassword)
            {
                try
                {
                    if (!App.Instance.PopUpInputText.IsBlank())
                    {
                        await SecureStorage.SetAsync("cipher", App.Instance.PopUpInputText);
                    }
                    else
                    {
                        SecureStorage.Remove("cipher");
                        await SecureStorage.GetAsync("cipher");
                    }
                    // Cleared after storing so the password does not stay in the shared field.
                    App.Instance.PopUpInputText = string.Empty;
                }
                catch (Exception)
                {
                    // Possible that device doesn't support secure storage on device.
                }
            }
        }
    }
}
