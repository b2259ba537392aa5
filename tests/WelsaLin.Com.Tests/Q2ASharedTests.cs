using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WelsaLin.Com.Q2A;
using WelsaLin.Com.Q2A.Models;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using WelsaLin.Com.Q2A.Utilities;
using WelsaLin.Com.Q2A.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelsaLin.Com.Tests
{
    public class Q2ASharedTests
    {
        public Q2ASharedTests() => Assembly.Load("WelsaLin.Com.Q2A.Droid");

        /// <summary>Leaves one document, the default one, with no text.</summary>
        static async Task<TextDocItem> OneDefaultDocument()
        {
            var docs = TextDoc.Current;
            await docs.AddOrDelete(docs.GetList());
            await docs.AddOrDelete(null);
            var item = docs.GetList().Single();
            await docs.MakeDefault(item);
            return item;
        }

        [Fact]
        public async Task TextDoc_SavesAndGetsTheDefaultDocument()
        {
            var item = await OneDefaultDocument();

            Assert.Equal(item.Id, await TextDoc.Current.Save("Nagaa, akkam jirta?"));
            Assert.Equal("Nagaa, akkam jirta?", await TextDoc.Current.Get());
            Assert.Equal(19, TextDoc.Current.GetList().Single().DocumentSize);

            Assert.Equal(-1, await TextDoc.Current.Save(string.Empty));
            Assert.Equal(string.Empty, await TextDoc.Current.Get());
        }

        [Fact]
        public async Task TextDoc_KeepsAtMostTenDocuments()
        {
            await OneDefaultDocument();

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

            Assert.Equal(second.Id.ToString(), AppSettings.CurrentBackupId);
            Assert.Equal(string.Empty, await TextDoc.Current.Get());
            Assert.Equal("document", TextDoc.Current.GetList().Single(d => d.Id == first.Id).DocumentType);
            await TextDoc.Current.MakeDefault(first);
            Assert.Equal("tokko", await TextDoc.Current.Get());
        }

        [Fact]
        public async Task TextDoc_RenamesWithoutTouchingTheText()
        {
            var item = await OneDefaultDocument();
            await TextDoc.Current.Save("lama");

            await TextDoc.Current.UpdateList(item, "Xalayaa");

            Assert.Equal("Xalayaa", TextDoc.Current.GetList().Single().DocumentName);
            Assert.Equal("lama", await TextDoc.Current.Get());
        }

        [Fact]
        public async Task TextDoc_DeletingTheDefaultLeavesNothingToSaveInto()
        {
            var item = await OneDefaultDocument();

            await TextDoc.Current.AddOrDelete(TextDoc.Current.GetList());

            Assert.Empty(TextDoc.Current.GetList());
            Assert.Equal(string.Empty, AppSettings.CurrentBackupId);
            Assert.Equal(-2, await TextDoc.Current.Save("sadii"));
        }

        [Fact]
        public void AppCoupon_RefusesAWrongCode()
        {
            var (isValid, message) = AppCoupon.IsValid("12345678", "someone@example.com");

            Assert.False(isValid);
            Assert.Equal(AppStrings.PassCodeIncorrect, message);
        }

        /// <summary>Forms started on the stand-in host with Q2A's App (its styles and strings) current.</summary>
        static App StartApp()
        {
            Host.InitForms();
            return Host.Run(() => Application.Current as App ?? new App());
        }

        [Fact]
        public void EveryScreen_LoadsOnTheStandInHost()
        {
            var app = StartApp();

            var pages = Host.Run(() => new Page[]
            {
                new SettingsPage(),
                new DocSaveListViewPage(null),
                new HelpAboutTabbedPage(false),
                new PopUpPage("code", false, false, false, "header"),
                new LoginMSmailPage(null),
            });

            Assert.IsType<MainPage>(((NavigationPage)app.MainPage).RootPage);
            Assert.Equal("Home", ((ContentPage)pages[0]).ToolbarItems.Single().Text);
            Assert.Equal(new[] { "About", "Command", "letters", "Glossary" }, ((TabbedPage)pages[2]).Children.Select(p => p.Title));
        }

        [Fact]
        public void SettingsPage_RefusesAWrongVerificationCode()
        {
            StartApp();
            var page = Host.Run(() => new SettingsPage { IsPlatformEnabled = true });

            Host.Run(() =>
            {
                page.FindByName<Entry>("ValidationCode").Text = "not-the-phrase";
                page.FindByName<Button>("SettingSaveButton").SendClicked();
            });

            Assert.True(Host.WaitUntil(() => Dialogs.Shown.Any(d => d.Message == AppStrings.PassCodeIncorrect)));
            Assert.False(AppSettings.IsEngUiCouponEnabled);
        }

        [Fact]
        public void HelpAbout_ListsTheLettersAndSortsTheGlossaryByTheTappedColumn()
        {
            StartApp();
            var page = Host.Run(() => new HelpAboutTabbedPage(false));
            ListView ListOn(int tab) => ((Grid)((ContentPage)page.Children[tab]).Content).Children.OfType<ListView>().Single();
            List<KeyValuePair<string, string>> Items(ListView list) => ((IEnumerable<KeyValuePair<string, string>>)list.ItemsSource).ToList();

            Host.Run(() =>
            {
                page.Children[2].SendAppearing();
                page.Children[3].SendAppearing();
            });

            Assert.Contains(new KeyValuePair<string, string>("b", Trans.Instance.LiteralDictionary["b"]), Items(ListOn(2)));
            var glossary = Items(ListOn(3));
            Assert.True(glossary.Count > 30);
            Assert.Equal(glossary.OrderBy(t => t.Key, System.StringComparer.OrdinalIgnoreCase), glossary);

            var englishHeader = ((Grid)((ContentPage)page.Children[3]).Content).Children.OfType<Label>().ElementAt(1);
            Host.Run(() => ((TapGestureRecognizer)englishHeader.FormattedText.Spans[0].GestureRecognizers[0]).SendTapped(englishHeader));

            var byEnglish = Items(ListOn(3));
            Assert.Equal(glossary.OrderBy(t => t.Value, System.StringComparer.OrdinalIgnoreCase), byEnglish);
        }
    }
}
