/*
 * Tests the Q2A document store, coupon check, Gmail-style sign-in view model and page loading, all
 * run against the app set up by Q2AJobsTests.UseQ2A. Every TextDoc test works on the shared
 * TextDoc.Current store, so each one first calls OneDefaultDocument to reset it to a single empty
 * default document. The store's results are read through Save return codes, Get, GetList and
 * AppSettings.CurrentBackupId. The sign-in test temporarily clears the device-account environment
 * variable and restores it in a finally block so later tests see the value they started with.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.Q2A;
using WelsaLin.Com.Q2A.Models;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using WelsaLin.Com.Q2A.Utilities;
using WelsaLin.Com.Q2A.ViewModels;
using WelsaLin.Com.Q2A.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelsaLin.Com.Tests
{
    public class Q2ASharedTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the Q2A setup runs before each one.
        /// </summary>
        public Q2ASharedTests() => Q2AJobsTests.UseQ2A();

        /// <summary>Leaves one document, the default one, with no text.</summary>
        internal static async Task<TextDocItem> OneDefaultDocument()
        {
            var docs = TextDoc.Current;
            // Passing the whole list deletes every document; doing this first is what lets the
            // Single below succeed.
            await docs.AddOrDelete(docs.GetList());
            // A null argument adds one new, empty document.
            await docs.AddOrDelete(null);
            var item = docs.GetList().Single();
            // Save and Get act on the default document, so the remaining one is made default
            // before it is returned.
            await docs.MakeDefault(item);
            return item;
        }

        [Fact]
        public async Task TextDoc_SavesAndGetsTheDefaultDocument()
        {
            var item = await OneDefaultDocument();

            // A successful save returns the default document's id.
            Assert.Equal(item.Id, await TextDoc.Current.Save("Nagaa, akkam jirta?"));
            Assert.Equal("Nagaa, akkam jirta?", await TextDoc.Current.Get());
            // The saved text has 19 characters, all ASCII, so the expected size is the same
            // whether the size counts characters or bytes.
            Assert.Equal(19, TextDoc.Current.GetList().Single().DocumentSize);

            // Saving empty text is expected to return -1, and Get then returns empty text.
            Assert.Equal(-1, await TextDoc.Current.Save(string.Empty));
            Assert.Equal(string.Empty, await TextDoc.Current.Get());
        }

        [Fact]
        public async Task TextDoc_KeepsAtMostTenDocuments()
        {
            await OneDefaultDocument();

            // Twelve additions on top of the one document would make thirteen without the cap.
            for (int i = 0; i < 12; i++)
                await TextDoc.Current.AddOrDelete(null);

            Assert.Equal(TextDoc.MaxDocuments, TextDoc.Current.GetList().Count);
        }

        [Fact]
        public async Task TextDoc_MakeDefaultMovesTheTextAndCurrentBackupId()
        {
            var first = await OneDefaultDocument();
            await TextDoc.Current.Save("tokko");
            await TextDoc.Current.AddOrDelete(null);
            var second = TextDoc.Current.GetList().Single(d => d.Id != first.Id);

            await TextDoc.Current.MakeDefault(second);

            // The backup id setting holds the new default's id as a string.
            Assert.Equal(second.Id.ToString(), AppSettings.CurrentBackupId);
            Assert.Equal(string.Empty, await TextDoc.Current.Get());
            // The former default stays in the list as a plain "document".
            Assert.Equal("document", TextDoc.Current.GetList().Single(d => d.Id == first.Id).DocumentType);
            // Switching back shows that the first document's text was kept while it was not the
            // default.
            await TextDoc.Current.MakeDefault(first);
            Assert.Equal("tokko", await TextDoc.Current.Get());
        }

        [Fact]
        public async Task TextDoc_RenamesWithoutTouchingTheText()
        {
            var item = await OneDefaultDocument();
            await TextDoc.Current.Save("lama");

            // UpdateList changes only the name; the assertions below check that the saved text is
            // untouched.
            await TextDoc.Current.UpdateList(item, "Xalayaa");

            Assert.Equal("Xalayaa", TextDoc.Current.GetList().Single().DocumentName);
            Assert.Equal("lama", await TextDoc.Current.Get());
        }

        [Fact]
        public async Task TextDoc_DeletingTheDefaultLeavesNothingToSaveInto()
        {
            var item = await OneDefaultDocument();

            // Deleting every document, including the default, also clears CurrentBackupId.
            await TextDoc.Current.AddOrDelete(TextDoc.Current.GetList());

            Assert.Empty(TextDoc.Current.GetList());
            Assert.Equal(string.Empty, AppSettings.CurrentBackupId);
            // With no default, Save returns -2, which is distinct from the -1 returned for empty
            // text.
            Assert.Equal(-2, await TextDoc.Current.Save("sadii"));
        }

        [Fact]
        public void AppCoupon_RefusesAWrongCode()
        {
            // An arbitrary eight-digit code with a sample address must fail with the
            // PassCodeIncorrect message.
            var (isValid, message) = AppCoupon.IsValid("12345678", "someone@example.com");

            Assert.False(isValid);
            Assert.Equal(AppStrings.PassCodeIncorrect, message);
        }

        [Fact]
        public void LoginMSMail_CancelledSignInHidesTheWaitIndicator()
        {
            var account = System.Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL");
            // No account on the device: both the silent and the interactive sign-in give no user.
            System.Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", null);
            try
            {
                // Host.Run executes the delegate and returns its value, so the view model is built
                // and its command executed through it.
                var viewModel = Host.Run(() => new LoginMSMailPageViewModel());

                Host.Run(() => viewModel.LoginCommand.Execute(null));

                // The test passes only if WaitUntil reports the wait indicator hidden within the
                // 3000 limit.
                Assert.True(Host.WaitUntil(() => !viewModel.IsPleaseWaitVisible, 3000));
                Assert.False(viewModel.IsLoggedIn);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", account);
            }
        }

        [Fact]
        public void PopupAndLoginPages_LoadInTheStartedApp()
        {
            // The app is started first, so Application.Current is the App checked below.
            Host.Start("q2a");

            var pages = Host.Run(() => new ContentPage[]
            {
                new PopUpPage("code", false, false, false, "header"),
                new LoginMSmailPage(null),
            });

            Assert.IsType<App>(Application.Current);
            // Each page must have built its Content while being constructed.
            Assert.All(pages, page => Assert.NotNull(page.Content));
        }
    }
}
