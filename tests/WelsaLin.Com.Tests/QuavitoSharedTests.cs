using System;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.ViewModels;
using WelsaLin.Com.QUAVITO.Views;
using Xamarin.Forms;
using Xunit;

namespace WelsaLin.Com.Tests
{
    /// <summary>QUAVITO's shared classes doing the pages' jobs: sign-in, restoring tips, the about page.</summary>
    public class QuavitoSharedTests
    {
        [Fact]
        public async Task LoginPage_SignInKeepsTheAccountThatUserIsAuthenticatedAccepts()
        {
            StartQuavito();
            var page = Host.Run(() => new LoginGmailPage());
            var viewModel = (LoginGMailPageViewModel)page.BindingContext;
            var signIn = Host.Run(() => ((StackLayout)page.Content).Children.OfType<Button>().Single(b => b.Text == "Sign In"));
            var emailBefore = AppSettings.EmailAddress;
            AppSettings.NickName = "chaltu7";
            try
            {
                // No account on the device: the sign-in is cancelled and nothing is kept.
                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", null);
                Host.Run(() => signIn.SendClicked());
                Assert.True(Host.WaitUntil(() => !viewModel.IsPleaseWaitVisible));
                Assert.False(viewModel.IsLoggedIn);
                Assert.Equal(emailBefore, AppSettings.EmailAddress);

                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", "Chaltu.Test@example.com");
                Host.Run(() => signIn.SendClicked());
                Assert.True(Host.WaitUntil(() => viewModel.IsLoggedIn && !viewModel.IsPleaseWaitVisible));
                Assert.Equal("chaltu.test@example.com", AppSettings.UserIdEmail);
                Assert.NotNull(await CloudLexiconManager.DefaultManager.GetMemberByEmailAsync("chaltu.test@example.com"));

                // As after a restart: the silent sign-in must give the account the settings keep.
                User.Current.IsLoggedIn = false;
                Assert.True(await User.Current.IsAuthenticated());
            }
            finally
            {
                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", null);
            }
        }

        [Fact]
        public void SettingsPage_RestoreTipsShowsTheHiddenTipsAgain()
        {
            StartQuavito();
            AppSettings.IsLandingPageGreetingShown = true;
            AppSettings.IsVoteWithLikeTipMessageShown = true;
            var page = Host.Run(() => new SettingsPage());
            var restore = Host.Run(() => Tap(page, "tips"));

            Host.Run(() => restore.Command.Execute(restore.CommandParameter));

            Assert.True(Host.WaitUntil(() => !AppSettings.IsLandingPageGreetingShown && !AppSettings.IsVoteWithLikeTipMessageShown));
        }

        [Fact]
        public void HelpAboutPage_ShowsHowOftenTheAppRan()
        {
            StartQuavito();
            var page = Host.Run(() => new HelpAboutTabbedPage());

            var text = Host.Run(() => ((HelpAboutPageViewModel)page.BindingContext).AppRunTimesCount);

            int count = AppSettings.AppRunTimesCount;
            Assert.Equal(count == 1 ? "App ran once." : count == 2 ? "App ran twice." : $"App ran {count} times.", text);
        }

        /// <summary>QUAVITO on the stand-in host, started as tapping its icon does.</summary>
        static void StartQuavito() => Host.UseQuavito();

        /// <summary>The tap recognizer of a span in the page whose command parameter is given.</summary>
        static TapGestureRecognizer Tap(Element element, string parameter)
        {
            if (element is Label label && label.FormattedText != null)
            {
                var tap = label.FormattedText.Spans.SelectMany(s => s.GestureRecognizers).OfType<TapGestureRecognizer>().FirstOrDefault(g => (g.CommandParameter as string) == parameter);
                if (tap != null)
                    return tap;
            }
            return ((IElementController)element).LogicalChildren.Select(c => Tap(c, parameter)).FirstOrDefault(t => t != null);
        }
    }
}
