/*
 * Builds tip labels from a lead string, an optional tappable link and a trailing string, followed
 * by a red span that passes the tip's arg key to the caller's hide callback. The arg key decides
 * what the link does: share the app, open the platform's login page, or open Settings. Restore
 * sets seven Is…Shown settings flags back to false.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Views;
using WelsaLin.Com.QUAVITO.Settings;
using Plugin.Share;
using Plugin.Share.Abstractions;
using WelsaLin.Com.QUAVITO.Strings;

namespace WelsaLin.Com.QUAVITO
{
    public class TipMessage
    {
        public static Label Get(string arg, string leadString, string hyperLink, string trailString, Action<string> HideThisTipMessage)
        {
            // The style is read from the application resources by key, and the ResourceDictionary
            // indexer throws if "SmallTextFontStyle" is absent.
            var tipMessageLabel = new Label
            {
                Margin= new Thickness(6, 12),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                TextColor = Color.Black,
                Style = (Xamarin.Forms.Style)(Xamarin.Forms.Application.Current.Resources["SmallTextFontStyle"]),
            };
            var tipMessageText = new FormattedString();            

            tipMessageText.Spans.Add(new Span() { Text = leadString, ForegroundColor = Color.Black });

            // With blank link text no tappable span is added, and the label is just lead, trail
            // and the dismiss span.
            if (!hyperLink.IsBlank())
            {
                Span span = new Span() { Text = hyperLink, TextColor = Color.Blue, TextDecorations = TextDecorations.Underline };

                // Any arg other than "share" or "account", "vote" included, makes the link open
                // Settings.
                if (arg == "share")
                {
                    span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { await ShareAppNews(); }) });
                }
                else if (arg == "account")
                {                    
                    span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { await GoToAccountLogin(arg); }) });
                }
                else
                {
                    span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { await GoToSettings(arg); }) });
                }

                tipMessageText.Spans.Add(span);
            }

            tipMessageText.Spans.Add(new Span() { Text = trailString, ForegroundColor = Color.Black });

            // Only the "vote" tip uses GotItDontShowAgainOromo as its dismiss text.
            Span dontShowAgainSpan = new Span() { Text = arg == "vote" ? AppStrings.GotItDontShowAgainOromo : AppStrings.GotItDontShowAgain, TextColor = Color.Red };
            // The canExecute delegate always returns true, so the dismiss span stays tappable, and
            // the callback gets the same arg that picked the link action.
            dontShowAgainSpan.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { HideThisTipMessage(arg); }, () => true) });
            tipMessageText.Spans.Add(dontShowAgainSpan);
            // Span order in the FormattedString is the display order: lead, link, trail, dismiss.
            tipMessageLabel.FormattedText = tipMessageText;

            return tipMessageLabel;
        }

        public static async Task<bool> ShareAppNews()
        {
            // Share With Community
            ShareMessage shareMessage;
            // UWP gets the first share message and every other platform gets the second; the
            // result is what CrossShare reports for the share.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.UWP)
            {
                shareMessage = new ShareMessage
                {
                    Title = App.Name + " App",
                    Text = "Check out the " + App.Name + " App at Microsoft Apps Store with the link shown below.\n\n",
                    Url = "https://www.microsoft.com/store/apps/STORE_PRODUCT_ID"
                }; 
            }
            else
            {
                shareMessage = new ShareMessage
                {
                    Title = App.Name + " App",
                    Text = "Check out the " + App.Name + " App at Google Play Apps Store with the link shown below.\n\n",
                    Url = "https://play.google.com/store/apps/details?id=com.companyname.WelsaLin.Com.QUAVITO"
                };
            }
            // End Share With Community
            return await CrossShare.Current.Share(shareMessage);
        }
        public static async Task GoToSettings(string arg)
        {                        
            // PushAsync needs MainPage to host a navigation stack, such as a NavigationPage.
            await Application.Current.MainPage.Navigation.PushAsync(new SettingsPage(false));
        }
        public static async Task GoToAccountLogin(string arg)
        {            
            // UWP signs in through LoginMSmailPage and all other platforms through LoginGmailPage,
            // the same split that User.IsAuthenticated makes.
            if (Device.RuntimePlatform == "UWP")
            {                    
                await Application.Current.MainPage.Navigation.PushAsync(new LoginMSmailPage());
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushAsync(new LoginGmailPage());                    
            }
        }

        public static void Restore()
        {
            AppSettings.IsLandingPageGreetingShown = false;
            AppSettings.IsOroNotesTipMessageShown = false;
            AppSettings.IsEnableNetworkTipMessageShown = false;
            AppSettings.IsVoteWithLikeTipMessageShown = false;
            AppSettings.IsShareAppNewsTipMessageShown = false;
            AppSettings.IsTapHoldForSortingTipMessageShown = false;
            AppSettings.IsAccountLoginTipMessageShown = false;
        }
    }
}
