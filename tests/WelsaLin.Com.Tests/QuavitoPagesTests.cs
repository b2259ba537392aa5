/*
 * Builds each page of the app on the UI side and pushes it over the home page: popups go onto the
 * popup stack and every other page onto the main navigation. It then waits for a sign that the
 * page's OnAppearing ran. The Looper's crash count is read before and compared after, so an
 * exception on the UI loop during loading fails the test even when the page appeared. Both stacks
 * are unwound before the assertions, so a failing page never stays on top for the next case.
 */
using Android.OS;
using System.Linq;
using WelsaLin.Com.Popup.Services;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.Views;
using Xamarin.Forms;
using Xunit;

namespace WelsaLin.Com.Tests
{
    /// <summary>Each page of QUAVITO opened in the running app on the stand-in host.</summary>
    public class QuavitoPagesTests
    {
        /// <summary>Opens the page over the home page of the running app, as its callers do, and
        /// waits for what its OnAppearing sets: the current page name (a popup: its header; the
        /// listing: its item count).</summary>
        [Theory]
        [InlineData("MainPage", "MainPage")]
        [InlineData("ContributionPage", "ContributionPage")]
        [InlineData("DictionaryPage", "DictionaryPage")]
        [InlineData("AdminTabbedPage", "AdminTabbedPage")]
        [InlineData("HelpAboutTabbedPage", "HelpAboutTabbedPage")]
        [InlineData("LoginGmailPage", "LoginGmailPage")]
        [InlineData("LoginMSmailPage", "LoginMSmailPage")]
        [InlineData("MessageTabbedPage", "MessageTabbedPage")]
        [InlineData("ReplyAndCommentPage", "ReplyAndCommentPage")]
        [InlineData("SettingsPage", "SettingsPage")]
        [InlineData("SendDelListviewPage", null)]
        [InlineData("PopUpPage", null)]
        public void Page_LoadsItsXamlAndRunsOnAppearing(string name, string currentPageName)
        {
            Host.UseQuavito();
            int crashes = Host.Run(() => Looper.Crashes.Count);
            Page page = null;

            Host.Run(() =>
            {
                // Cleared first, so a name left by an earlier page cannot satisfy the wait.
                App.CurrentPageName = null;
                page = name switch
                {
                    "MainPage" => new MainPage("home"),
                    "ContributionPage" => new ContributionPage(),
                    "DictionaryPage" => new DictionaryPage(),
                    "AdminTabbedPage" => new AdminTabbedPage(),
                    "HelpAboutTabbedPage" => new HelpAboutTabbedPage(),
                    "LoginGmailPage" => new LoginGmailPage(),
                    "LoginMSmailPage" => new LoginMSmailPage(),
                    "MessageTabbedPage" => new MessageTabbedPage(),
                    "ReplyAndCommentPage" => new ReplyAndCommentPage(),
                    "SettingsPage" => new SettingsPage(),
                    "SendDelListviewPage" => new SendDelListviewPage(),
                    _ => new PopUpPage("word", false, false, false, "Header"),
                };
                if (page is PopUpPage popup)
                    PopupNavigation.Instance.PushAsync(popup, false);
                else
                    Application.Current.MainPage.Navigation.PushAsync(page, false);
            });

            // A popup must show the header text given to its constructor. SendDelListviewPage sets
            // no page name, so a descendant label starting with its item count is looked for
            // instead. Every other page must set CurrentPageName to the expected name.
            bool appeared = Host.WaitUntil(() => Host.Run(() =>
                page is PopUpPage ? page.FindByName<Label>("HeaderTextLabel").Text == "Header"
                : page is SendDelListviewPage ? ((IElementController)page).Descendants().OfType<Label>().Any(l => l.Text?.StartsWith("Total items: ") == true)
                : App.CurrentPageName == currentPageName));
            Host.Run(() => PopupNavigation.Instance.PopAllAsync(false));
            Host.Run(() => Application.Current.MainPage.Navigation.PopToRootAsync(false));

            Assert.True(appeared, name);
            // No new crash may have been recorded on the UI loop while the page loaded.
            Assert.Equal(crashes, Host.Run(() => Looper.Crashes.Count));
        }
    }
}
