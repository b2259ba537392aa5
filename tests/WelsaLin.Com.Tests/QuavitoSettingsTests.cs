/*
 * Holds the driving helpers that the messages tests import statically, Start, Shows, Press,
 * Alerted and Descendants, along with the tests of the Settings, Google login and Help & About
 * pages. Every view access goes through Host.Run and every wait through Host.WaitUntil, and the
 * helpers assert when a wait times out, so a missing page or item fails with a named message. The
 * tests change AppSettings, server rows and the GOOGLE_ACCOUNT_EMAIL variable that sign-in reads.
 * Dispose turns the four toggles off, and the login test signs the account in again in its finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.ViewModels;
using WelsaLin.Com.QUAVITO.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelsaLin.Com.Tests
{
    /// <summary>
    /// QUAVITO started as tapping its icon does, then driven through its Settings, login and Help &amp;
    /// About pages.
    /// </summary>
    public class QuavitoSettingsTests : IDisposable
    {
        /// <summary>
        /// Pairs each switch's name with the setting it should write. The toggle test turns every
        /// switch on and reads each setting back.
        /// </summary>
        static readonly (string Name, Func<bool> Setting)[] Toggles =
        {
            ("IsFUllNameEnabledToggle", () => AppSettings.UseFullNameInsteadOfNickname),
            ("IsNetworkEnabledToggle", () => AppSettings.IsNetworkEnabledSetting),
            ("IsStartupStatusCheckEnabledToggle", () => AppSettings.IsStartupStatusCheckEnabled),
            ("IsCheckUpdateEnabledToggle", () => AppSettings.IsCheckUpdateEnabled),
        };

        /// <summary>The toggles are off again, as on a new install, for the tests that follow.</summary>
        public void Dispose() => TogglesOff();

        /// <summary>
        /// One chained assignment sets all four settings to false.
        /// </summary>
        static void TogglesOff() =>
            AppSettings.UseFullNameInsteadOfNickname = AppSettings.IsNetworkEnabledSetting = AppSettings.IsStartupStatusCheckEnabled = AppSettings.IsCheckUpdateEnabled = false;

        #region Driving the app

        /// <summary>Starts QUAVITO and returns its main page once it shows.</summary>
        internal static MainPage Start()
        {
            Host.StartQuavito();
            return Shows<MainPage>();
        }

        /// <summary>
        /// The cast throws if the main page is not a NavigationPage. Shows reads it only after its
        /// wait has seen one.
        /// </summary>
        static NavigationPage Navigation => Host.Run(() => (NavigationPage)Application.Current.MainPage);

        /// <summary>Waits until a page of the type is on top and returns it.</summary>
        internal static T Shows<T>() where T : Page
        {
            // The as-cast and ?. keep the poll returning false, not throwing, while the app has no
            // navigation page yet.
            Assert.True(Host.WaitUntil(() => Host.Run(() => (Application.Current.MainPage as NavigationPage)?.CurrentPage is T)), $"{typeof(T).Name} is not shown");
            return (T)Navigation.CurrentPage;
        }

        /// <summary>Presses the toolbar item once the page shows it.</summary>
        internal static void Press(Page page, string toolbarItem)
        {
            // Toolbar items can be added after the page shows, so the wait comes before the Single
            // lookup, which throws on duplicate texts.
            Assert.True(Host.WaitUntil(() => Host.Run(() => page.ToolbarItems.Any(t => t.Text == toolbarItem))), $"no {toolbarItem} item");
            Host.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate());
        }

        /// <summary>Whether an alert with this message was shown after the first <paramref name="seen"/>.</summary>
        internal static bool Alerted(int seen, string message) =>
            Host.WaitUntil(() => { lock (Dialogs.Shown) return Dialogs.Shown.Skip(seen).Any(d => d.Message == message); });

        /// <summary>
        /// Searches depth-first through logical children. An element of type T is returned and not
        /// searched further, so a T nested inside another T is not found.
        /// </summary>
        internal static IEnumerable<T> Descendants<T>(Element element) where T : Element =>
            ((IElementController)element).LogicalChildren.SelectMany(c => c is T found ? new[] { found } : Descendants<T>(c));

        /// <summary>The tap recognizer of a span under the element whose command parameter is given.</summary>
        static TapGestureRecognizer Tap(Element element, string parameter)
        {
            // A label's formatted spans carry their own recognizers, so they are searched
            // directly. Otherwise the search recurses through the logical children and returns the
            // first match, or null.
            if (element is Label label && label.FormattedText != null)
            {
                var tap = label.FormattedText.Spans.SelectMany(s => s.GestureRecognizers).OfType<TapGestureRecognizer>().FirstOrDefault(g => (g.CommandParameter as string) == parameter);
                if (tap != null)
                    return tap;
            }
            return ((IElementController)element).LogicalChildren.Select(c => Tap(c, parameter)).FirstOrDefault(t => t != null);
        }

        /// <summary>Settings opened from the main page, with no nickname or full name set yet.</summary>
        static SettingsPage OpenSettings()
        {
            // Both names are cleared so the page opens with empty entries.
            Host.UseQuavito();
            AppSettings.NickName = AppSettings.FullName = string.Empty;
            Press(Start(), "settings");
            return Shows<SettingsPage>();
        }

        /// <summary>Types the names and presses Save.</summary>
        static void Save(SettingsPage page, string nickName, string fullName) => Host.Run(() =>
        {
            // The entries are filled and Save is clicked in one UI call, so the click sees both
            // texts.
            page.FindByName<Entry>("NickName").Text = nickName;
            page.FindByName<Entry>("FullName").Text = fullName;
            page.FindByName<Button>("SaveButton").SendClicked();
        });

        #endregion

        #region Settings

        [Fact]
        public async Task Settings_SavesATakenNicknameAndFullNameOnceTheNicknamesEmailIsGiven()
        {
            // Galata7 posted from Windows with this e-mail; the Android app offers to take the nickname over.
            Host.UseQuavito();
            // A lexicon entry under the nickname, with the MD5Hash of its email and the
            // DataIs.UwpEmail flag.
            await new MobileServiceClient(CONSTANT.ApplicationURL).GetTable<PropItem>().InsertAsync(new PropItem
            {
                ProposalType = "lexicon", ProposalEntry = "bishaan", ProposedSolution = "water", NickName = "Galata7",
                Email = "galata@example.com".MD5Hash(), DataFlags = (int)DataIs.UwpEmail, EntryGuid = Guid.NewGuid().ToString(), SubmittedAt = DateTimeOffset.UtcNow,
            });
            await CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync();
            // With no email stored, saving the taken nickname opens a prompt for the nickname's
            // email.
            AppSettings.UserIdEmail = string.Empty;
            var page = OpenSettings();
            int seen = Dialogs.Shown.Count;
            // The prompt is a modal PopUpPage, and this returns null while none is open.
            PopUpPage PopUp() => Host.Run(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault()) as PopUpPage;
            void Give(string email)
            {
                // Each call saves the same names again and answers the prompt that opens.
                Save(page, "galata7", "Galata Bultum");
                Assert.True(Host.WaitUntil(() => PopUp() != null));
                Host.Run(() =>
                {
                    PopUp().FindByName<Entry>("InputTextEntry").Text = email;
                    PopUp().FindByName<Button>("OkButton").SendClicked();
                });
            }

            // A third wrong e-mail within two days: the nickname is then refused without asking.
            AppSettings.NickNameConsolidateAttemptCount = 2;
            // The last attempt is set to just now, so the window for attempts is still open.
            AppSettings.LastNickNameConsolidateAttemped = DateTime.UtcNow;
            Give("someone@example.com");
            Assert.True(Alerted(seen, "The e-mail address does not match the nickname."));
            // The wrong answer closes the prompt, and the next save is refused by an alert without
            // opening it again.
            Assert.True(Host.WaitUntil(() => PopUp() == null));
            seen = Dialogs.Shown.Count;
            Save(page, "galata7", "Galata Bultum");
            Assert.True(Alerted(seen, "The e-mail address does not match the nickname."));
            Assert.Null(PopUp());
            // Two days on, the nickname's e-mail may be given again.
            AppSettings.LastNickNameConsolidateAttemped = DateTime.UtcNow.AddDays(-3);
            seen = Dialogs.Shown.Count;
            // Mixed case and a trailing space still match. The final assertion shows that the
            // stored address is lower-cased and trimmed.
            Give("Galata@Example.com ");

            // All three alerts must appear after the count taken before the answer: the match, the
            // confirmation and the saved notice.
            Assert.True(Alerted(seen, "The e-mail address matches the nickname galata7."));
            Assert.True(Alerted(seen, "Your nickname and full name will be shown with your postings. Continue?"));
            Assert.True(Alerted(seen, "Your settings are saved."));
            Assert.Equal(("galata7", "Galata Bultum", "galata@example.com"), (AppSettings.NickName, AppSettings.FullName, AppSettings.UserIdEmail));
            // After saving, the app is back on its main page.
            Shows<MainPage>();
        }

        [Fact]
        public void Settings_RefusesANicknameThatDoesNotStartWithALetter()
        {
            var page = OpenSettings();
            int seen = Dialogs.Shown.Count;

            // The nickname begins with a digit, so the pattern check refuses it and nothing is
            // stored.
            Save(page, "7galata", string.Empty);

            Assert.True(Alerted(seen, "The text does not match the required pattern."));
            Assert.Equal(string.Empty, AppSettings.NickName);
        }

        [Fact]
        public void Settings_EachToggleAndTheFirstThemePickKeepTheirSettingAndHomeLeads()
        {
            Host.UseQuavito();
            TogglesOff();
            // SelectedIndex -1 means no pick yet, so setting index 1 below is the first pick, and
            // it shows the notice alert.
            AppSettings.AppColorSchemeIndex = -1;
            var page = OpenSettings();
            int seen = Dialogs.Shown.Count;

            Host.Run(() => { foreach (var toggle in Toggles) page.FindByName<Switch>(toggle.Name).IsToggled = true; });
            Host.Run(() => page.FindByName<Picker>("AppColorThemePicker").SelectedIndex = 1);
            Assert.True(Alerted(seen, "Our design team is working on appropriate themes and this feature will be available with updates in near the future."));
            Assert.Equal(1, AppSettings.AppColorSchemeIndex);
            // Home is pressed after every toggle is set. Then each setting must read true, the
            // main page must be alone on the stack, and a newly opened Settings page shows every
            // switch on.
            Press(page, "home");

            Assert.All(Toggles, t => Assert.True(t.Setting(), t.Name));
            var main = Shows<MainPage>();
            Assert.Single(Host.Run(() => main.Navigation.NavigationStack));
            Press(main, "settings");
            page = Shows<SettingsPage>();
            Assert.All(Toggles, t => Assert.True(Host.Run(() => page.FindByName<Switch>(t.Name).IsToggled), t.Name));
        }

        [Fact]
        public void Settings_RestoreTipsShowsTheHiddenTipsOnHomeAgain()
        {
            Host.UseQuavito();
            AppSettings.IsLandingPageGreetingShown = true;
            // Both tips start marked as shown and so are hidden on the home page.
            AppSettings.IsVoteWithLikeTipMessageShown = true;
            var page = OpenSettings();
            var restore = Host.Run(() => Tap(page, "tips"));

            // SendTapped needs a view as its sender, so the page's content is passed.
            Host.Run(() => restore.SendTapped((View)page.Content));

            Assert.True(Host.WaitUntil(() => !AppSettings.IsLandingPageGreetingShown && !AppSettings.IsVoteWithLikeTipMessageShown));
            var main = Shows<MainPage>();
            // Polls the home page's view model until the greeting is visible again.
            Assert.True(Host.WaitUntil(() => Host.Run(() => ((MainPageViewModel)main.BindingContext).IsStartupGreetingVisible)));
        }

        #endregion
        #region Login

        [Fact]
        public async Task Login_TheAccountTipLeadsToGoogleSignInAndSignOut()
        {
            Host.UseQuavito();
            // No account email is stored, and the account tip has not been shown yet.
            AppSettings.EmailAddress = AppSettings.UserIdEmail = string.Empty;
            AppSettings.IsAccountLoginTipMessageShown = false;
            // While the greeting shows, the other tips wait.
            AppSettings.IsLandingPageGreetingShown = true;
            AppSettings.NickName = "chaltu7";
            // Signed out, as in an app just started.
            User.Current.IsLoggedIn = false;
            var main = Start();
            Label tip = null;
            // The tip label is recognized by the text of its first span. Its second span holds the
            // tap that opens the login page.
            Assert.True(Host.WaitUntil(() => (tip = Host.Run(() => main.FindByName<StackLayout>("TipMessagePanel").Children.OfType<Label>()
                .FirstOrDefault(l => l.FormattedText?.Spans[0].Text == "Sign in with your account "))) != null));
            Host.Run(() => ((TapGestureRecognizer)tip.FormattedText.Spans[1].GestureRecognizers[0]).SendTapped(tip));
            var page = Shows<LoginGmailPage>();
            var viewModel = (LoginGMailPageViewModel)page.BindingContext;
            // The buttons are direct children of the page's StackLayout.
            Button Button(string text) => Host.Run(() => ((StackLayout)page.Content).Children.OfType<Button>().Single(b => b.Text == text));
            try
            {
                // No account on the device: the sign-in is cancelled and nothing is kept.
                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", null);
                // With the variable unset, the sign-in ends without a login and the email setting
                // stays empty.
                Host.Run(() => Button("Sign In").SendClicked());
                Assert.True(Host.WaitUntil(() => !viewModel.IsPleaseWaitVisible));
                Assert.False(viewModel.IsLoggedIn);
                Assert.Equal(string.Empty, AppSettings.EmailAddress);

                // A mixed-case account address, used to show that the stored address is
                // lower-cased.
                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", "Chaltu.Test@example.com");
                Host.Run(() => Button("Sign In").SendClicked());
                Assert.True(Host.WaitUntil(() => viewModel.IsLoggedIn && !viewModel.IsPleaseWaitVisible));
                Assert.Equal("chaltu.test@example.com", AppSettings.UserIdEmail);
                // Signing in also creates a member for the address on the server.
                Assert.NotNull(await CloudLexiconManager.DefaultManager.GetMemberByEmailAsync("chaltu.test@example.com"));
                // As after a restart: the silent sign-in must give the account the settings keep.
                User.Current.IsLoggedIn = false;
                // IsAuthenticated must succeed silently even though IsLoggedIn was just cleared.
                Assert.True(await User.Current.IsAuthenticated());

                Host.Run(() => Button("Sign Out").SendClicked());
                Assert.True(Host.WaitUntil(() => !viewModel.IsLoggedIn));
                Assert.False(await Host.Run(() => User.Current.IsAuthenticated()));
                // After sign-out a new LoginGmailPage instance is on top, not the same page.
                Assert.NotSame(page, Shows<LoginGmailPage>());
            }
            finally
            {
                // The device's Google account is signed in again for the tests that follow.
                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", "Chaltu.Test@example.com");
                // LoginAsync is called directly with the variable set, and the variable is then
                // cleared again.
                await Plugin.GoogleClient.CrossGoogleClient.Current.LoginAsync();
                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", null);
            }
        }

        #endregion

        #region Help & About

        [Fact]
        public void HelpAbout_ShowsTheDeviceAndHowOftenTheAppRan()
        {
            Host.UseQuavito();
            // Read before Start, because starting the app counts one more run.
            int runs = AppSettings.AppRunTimesCount;
            Press(Start(), "help and about");
            var page = Shows<HelpAboutTabbedPage>();

            var texts = Host.Run(() => Descendants<Label>(page).Select(l => l.Text).ToList());

            Assert.Contains($"App ran {runs + 1} times.", texts);
            // The device label starts with the OS version line, then gives the screen size in
            // pixels, then the model line.
            Assert.Contains(texts, t => t != null && t.StartsWith("Android 9\n") && t.Contains(" pixels)\nModel Stand-in (Stand-in)"));
        }

        #endregion
    }
}
