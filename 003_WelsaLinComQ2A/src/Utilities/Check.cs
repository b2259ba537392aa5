/*
 * Asks the store plugin whether the installed build is the latest. Depending on the answer, it
 * returns quietly, tells the user they are up to date, or asks whether to update and then opens
 * the platform's store page. A failed check ends the method: connection and certificate errors,
 * recognised by the inner exception's message text, are shown as alerts, and any other error is
 * dropped without a word. Every alert goes through Application.Current.MainPage, so a main page
 * must be set before this is called.
 */
using WelsaLin.Com.Q2A.Strings;
using Plugin.LatestVersion;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Utilities
{
    internal class Check
    {
        /// <summary>
        /// Offers the store only when a newer version exists; with isToPromptUptodate an up-to-date
        /// user is told so.
        /// </summary>
        public static async Task ForUpdate(bool isToPromptUptodate = false)
        {
            bool isLatest = false;
            try
            {
                isLatest = await CrossLatestVersion.Current.IsUsingLatestVersion();
            }
            catch (Exception ex)
            {
                // Only the inner exception's message is examined; an exception without one gives
                // an empty string, which matches neither case below, so nothing is shown.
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

            // With the check done, three outcomes follow: latest and no prompt returns silently,
            // latest with prompt shows one alert, otherwise the user is asked to update.
            if (isLatest && !isToPromptUptodate)
            {
                return;
            }
            else if (isLatest && isToPromptUptodate)
            {
                await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.YouAreUsingLatestApp, AppStrings.OK);
                return;
            }
            // The store does not report the new version's number, so none is shown.
            else if (!(await Application.Current.MainPage.DisplayAlert(App.Name, string.Format(AppStrings.NewVersionFoundUpdateNow, string.Empty), AppStrings.Yes, AppStrings.No)))
            {
                // Answering No leaves without opening any store.
                return;
            }

            // Android opens the store with no argument, while UWP passes App.Name to the plugin.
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
