/*
 * Opens the platform share sheet with a Google Play link built from App.PackageName, and pushes
 * the settings page onto the main page's navigation stack.
 */
using Plugin.Share;
using Plugin.Share.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A
{
    public class TipMessage
    {
        public static async Task<bool> ShareAppNews()
        {
            var shareMessage = new ShareMessage
            {
                Title = App.Name + " App",
                Text = "Checkout the " + App.Name + " App at Google Play website with the link shown below.\n\n",
                Url = "https://play.google.com/store/apps/details?id=" + App.PackageName
            };
            // Returns whatever the share plugin reports for this share request.
            return await CrossShare.Current.Share(shareMessage);
        }
        public static async Task GoToSettings(string arg)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new Views.SettingsPage());
        }
    }
}
