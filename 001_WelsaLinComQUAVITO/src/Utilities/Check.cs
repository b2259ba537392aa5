/*
 * Asks the Plugin.LatestVersion library whether the installed build is current and opens the app's
 * store listing once the user agrees in an alert. A failed lookup ends the check, with an alert
 * only for recognised connection or certificate errors. The isToPromptUptodate argument decides
 * whether an up-to-date result stays silent or still offers the store.
 */
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Strings;
using Plugin.LatestVersion;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Utilities
{
    internal class Check
    {
        public static async Task ForUpdate(bool isToPromptUptodate = false)
        {
            bool isLatest = false;
            try
            {
                isLatest = await CrossLatestVersion.Current.IsUsingLatestVersion();
            }
            catch (Exception ex)
            {
                // Only the inner exception's message is inspected; a missing one becomes empty,
                // matches neither case, and the failure passes with no alert.
                string msg = ex?.InnerException?.Message ?? string.Empty;
                if (msg.Contains("Error connecting to"))
                {
                    await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.ErrorConnectingToStore, AppStrings.OK);
                }
                else if (msg.Contains("certificate"))
                {
                    await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.CertificateErrorToServer, AppStrings.OK);
                }
                return;
            }

            // With the default argument a current build returns silently; the store opens only
            // after a Yes in one of the two prompts below.
            if (isLatest && !isToPromptUptodate)
            {
                return;
            }
            else if (isLatest && isToPromptUptodate)
            {
                if (!(await Application.Current.MainPage.DisplayAlert(App.Name, $"You are using the latest App, version {App.VersionString}.\n\nGo to the App Store anyway?", AppStrings.Yes, AppStrings.No)))
                {
                    return;
                }
            }
            else if (!(await Application.Current.MainPage.DisplayAlert(App.Name, $"There is a new version of Oromo Lexicon App.\n\nUpdate it now?", AppStrings.Yes, AppStrings.No)))
            {
                return;
            }

            // Android opens the listing with no arguments while UWP passes App.Name; other
            // platforms get only a message.
            if (Device.RuntimePlatform == Device.Android)
            {
                await CrossLatestVersion.Current.OpenAppInStore();
            }
            else if (Device.RuntimePlatform == Device.UWP)
            {
                await CrossLatestVersion.Current.OpenAppInStore(App.Name);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(App.Name, $"TODO: Opening this App Store not yet implemented.", AppStrings.OK);
            }
        }
    }
}
