/*
 * End-to-end tests of QUAVITO's contribution features, driven the way a user would: Start resets
 * the settings and opens the main page, and the helpers then press toolbar items, click buttons,
 * type into fields and tap rows through Host.Run. Results are awaited with Host.WaitUntil rather
 * than read at once. Each test checks the alerts recorded in Dialogs.Shown, the drafts in
 * MyItemDatabase and the PropItem table on the server. The tests share the signed-in state, admin
 * mode, the device-account environment variable and the app settings; Dispose resets the first
 * three after every test, and Start sets them again before the next one. Alert checks pass a
 * running count, seen, so that only alerts raised after the previous check can match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.CustomControls;
using WelsaLin.Com.QUAVITO.Data;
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
    /// QUAVITO's contribution jobs as a user does them in the started app: composing entries, the
    /// drafts listing, comments and replies, and the dictionary.
    /// </summary>
    public class QuavitoContributionTests : IDisposable
    {
        #region Driving the app

        /// <summary>Signs out and leaves admin mode, as the next start of the app finds it.</summary>
        public void Dispose()
        {
            // xUnit disposes each test's instance when the test ends, so the next test never
            // starts signed in or in admin mode.
            User.Current.IsLoggedIn = false;
            AppSettings.IsAdminModeEnabled = false;
            Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", null);
        }

        /// <summary>
        /// Drafts carry this address's MD5 hash, so the app treats them as the started user's own.
        /// </summary>
        const string Email = "chala.test@example.com";

        /// <summary>
        /// QUAVITO started and on its main page, used by a member who signed in before the app last
        /// started (the device account and the settings hold the address, the nickname is kept).
        /// </summary>
        static MainPage Start(bool admin = false, string nickName = "chala", string email = Email)
        {
            Host.UseQuavito();
            // Both the device account and the stored addresses hold the same address, so the app
            // sees a member who already signed in.
            Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", email);
            AppSettings.EmailAddress = AppSettings.UserIdEmail = email;
            AppSettings.NickName = nickName;
            AppSettings.IsAdminModeEnabled = admin;
            User.Current.IsLoggedIn = false;
            // Clearing WhereAt first means the wait below succeeds only when the newly shown main
            // page writes it, not because of a value left from an earlier test.
            App.Instance.WhereAt = string.Empty;
            Host.Run(() => App.Instance.GoHomeWithClearedNavigation());
            var main = Shows<MainPage>();
            // The page has settled once it records where the user is.
            Assert.True(Host.WaitUntil(() => App.Instance.WhereAt.StartsWith("MainPage")));
            return main;
        }

        /// <summary>
        /// The cast requires the app's main page to be a NavigationPage; any other page type throws
        /// here.
        /// </summary>
        static NavigationPage Navigation => Host.Run(() => (NavigationPage)Application.Current.MainPage);

        /// <summary>Waits until a page of the type is on top and returns it.</summary>
        static T Shows<T>() where T : Page
        {
            // The failure message names the page type that never appeared.
            Assert.True(Host.WaitUntil(() => Navigation.CurrentPage is T), $"{typeof(T).Name} is not shown");
            return (T)Navigation.CurrentPage;
        }

        /// <summary>
        /// Single throws if no toolbar item, or more than one, has the text, so a renamed item
        /// fails loudly.
        /// </summary>
        static void Press(Page page, string toolbarItem) =>
            Host.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate());

        static void Click(Element page, string button) => Host.Run(() => page.FindByName<Button>(button).SendClicked());

        static void Type(Element page, string field, string text) => Host.Run(() => page.FindByName<InputView>(field).Text = text);

        /// <summary>Waits for an alert with the message after the first <paramref name="seen"/> alerts; returns the count seen with it.</summary>
        static int Alert(int seen, string message)
        {
            // Reads of the shared alert list are locked, and Skip(seen) ignores alerts raised
            // before this point.
            Assert.True(Host.WaitUntil(() => { lock (Dialogs.Shown) return Dialogs.Shown.Skip(seen).Any(d => d.Message == message); }),
                $"no alert \"{message}\" among: {string.Join(" / ", Dialogs.Shown.Skip(seen))}");
            // The result is the matched alert's index plus one. For example, with seen 3 and a
            // match at index 4 it returns 5, so the next call skips the matched alert and every
            // alert before it.
            lock (Dialogs.Shown)
                return Dialogs.Shown.FindIndex(seen, d => d.Message == message) + 1;
        }

        /// <summary>Saves on the contribution page; the save is done when it hides the save-as-new button.</summary>
        static void Save(ContributionPage page, string button, string saveAsNew)
        {
            Click(page, button);
            // The inner Host.Run reads the button's visibility each time the condition is checked.
            Assert.True(Host.WaitUntil(() => !Host.Run(() => page.FindByName<Button>(saveAsNew).IsVisible)));
        }

        /// <summary>
        /// The pop is not awaited; callers wait for the next page with Shows.
        /// </summary>
        static void Back() => Host.Run(() => Navigation.PopAsync());

        /// <summary>Activates the context menu item of the list row showing the item.</summary>
        static void Menu(ListView list, object item, string text) => Host.Run(() =>
        {
            // The row is found by reference identity of its binding context, so the exact item
            // object from the ItemsSource must be passed.
            var cell = list.TemplatedItems.Single(c => c.BindingContext == item);
            ((IMenuItemController)cell.ContextActions.Single(m => m.Text == text)).Activate();
        });

        /// <summary>
        /// Relies on the page being a ScrollView around a Grid that holds exactly one button.
        /// </summary>
        static void Submit(ReplyAndCommentPage page) =>
            Host.Run(() => ((Grid)((ScrollView)page.Content).Content).Children.OfType<Button>().Single().SendClicked());

        static ListView List(SendDelListviewPage page) => Host.Run(() => ((StackLayout)page.Content).Children.OfType<ListView>().Single());

        /// <summary>
        /// Returns a snapshot of the current items; it does not follow later reloads.
        /// </summary>
        static List<ListViewModel> Rows(SendDelListviewPage page) => Host.Run(() => ((IEnumerable<ListViewModel>)List(page).ItemsSource).ToList());

        /// <summary>The listing's row for the item, once it shows.</summary>
        static ListViewModel Row(SendDelListviewPage page, Func<ListViewModel, bool> item)
        {
            // Rows is read again on every check, so a row from a reload is found.
            Assert.True(Host.WaitUntil(() => Rows(page).Any(item)));
            return Rows(page).Single(item);
        }

        /// <summary>Taps the listing's rows that show the texts (selecting them).</summary>
        static void Tap(SendDelListviewPage page, params string[] texts)
        {
            foreach (var text in texts)
            {
                // The failure message is the row text that never appeared.
                Assert.True(Host.WaitUntil(() => Rows(page).Any(r => r.ProposalEntry == text)), text);
                Host.Run(() =>
                {
                    // The index is looked up inside the same Host.Run as the tap, so it matches
                    // the list at the moment of the tap.
                    int index = Rows(page).FindIndex(r => r.ProposalEntry == text);
                    List(page).NotifyRowTapped(index, List(page).TemplatedItems[index]);
                });
            }
        }

        /// <summary>The drafts listing, opened from the contribution page's toolbar, once it shows its count.</summary>
        static SendDelListviewPage Listing(MainPage main)
        {
            // The listing is reached from the contribution page's toolbar, not directly from the
            // main page.
            Press(main, "team-work");
            Press(Shows<ContributionPage>(), "List");
            var page = Shows<SendDelListviewPage>();
            // The "Total items" label shows only once the listing has loaded its rows.
            Assert.True(Host.WaitUntil(() => Host.Run(() => Texts(page).Any(t => t?.StartsWith("Total items") == true))));
            return page;
        }

        static IEnumerable<string> Texts(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(Texts).Prepend((element as Label)?.Text);

        static async Task<PropItem> Draft(string type, string entry, string solution, string remarks = "")
        {
            // The title is stored lower-cased, matching what the assertions on saved drafts
            // expect, and the hashed email marks the draft as the user's own.
            var item = new PropItem { ProposalType = type, ProposalTitle = entry.ToLower(), ProposalEntry = entry, ProposedSolution = solution, ProposalRemarks = remarks, EntryGuid = Guid.NewGuid().ToString(), Email = Email.MD5Hash() };
            await MyItemDatabase.Instance.SaveItemAsync(item);
            return item;
        }

        /// <summary>An entry another member posted, synced to this device.</summary>
        static async Task<PropItem> Posted(string type, string entry, string solution, string nickName = "tolera", string categories = null)
        {
            // Categories go into MemberId, the field in which the dictionary tests expect an
            // entry's categories.
            var item = new PropItem { ProposalType = type, ProposalTitle = entry, ProposalEntry = entry, ProposedSolution = solution, MemberId = categories, NickName = nickName, Email = (nickName + "@example.com").MD5Hash(), EntryGuid = Guid.NewGuid().ToString(), IsSubmitted = true, SubmittedAt = DateTimeOffset.UtcNow };
            await Server.InsertAsync(item);
            // After the direct insert, a sync brings the entry into the device's local data where
            // the pages read it.
            await CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync();
            return item;
        }

        /// <summary>
        /// A new client is made on every access; every call uses the same application URL.
        /// </summary>
        static IMobileServiceTable<PropItem> Server => new MobileServiceClient(CONSTANT.ApplicationURL).GetTable<PropItem>();

        /// <summary>
        /// Matches ProposalEntry exactly, so case matters.
        /// </summary>
        static Task<List<PropItem>> OnServer(string entry) => Server.Where(i => i.ProposalEntry == entry).ToListAsync();

        #endregion

        [Fact]
        public async Task ContributionPage_SavesAWordAGrammarRuleAnOroNoteAndAQuestionThatTheListingSubmits()
        {
            var main = Start();
            Press(main, "team-work");
            var page = Shows<ContributionPage>();
            // Only alerts raised after this count are considered.
            int seen = Dialogs.Shown.Count;

            // The Message tab is for admins; no tab is left waiting.
            Assert.Equal(new[] { "Lexicon", "Grammar", "OroNotes", "Question" }, Host.Run(() => page.Children.Select(c => c.Title).ToArray()));
            Assert.DoesNotContain(new[] { "LexiconPleaseWaitPanel", "GrammarPleaseWaitPanel", "OroNotesPleaseWaitPanel", "QuestionPleaseWaitPanel" }, p => Host.Run(() => page.FindByName<StackLayout>(p).IsVisible));

            // Saving with an empty title raises the missing-title alert.
            Click(page, "LexiconSaveButton");
            seen = Alert(seen, "The title field must be filled in.");
            // A title with digits and brackets is rejected as an English word with invalid
            // characters.
            Type(page, "LexiconTitle", "7up cola (drink)");
            Type(page, "LexiconEntry", "kola");
            Click(page, "LexiconSaveButton");
            seen = Alert(seen, "The English word has invalid characters. Please correct this and try again.");

            Type(page, "LexiconTitle", "Water");
            Type(page, "LexiconEntry", "bishaan");
            // Typed as "noun", the category is expected to be saved as "Noun", as checked further
            // down.
            Type(page, "LexiconCategories", "noun");
            Save(page, "LexiconSaveButton", "SaveAsNewLexicon");
            // Once saved, another word is saved as new (saving would rename the first).
            Type(page, "LexiconTitle", "Bread");
            Type(page, "LexiconEntry", "buddeena");
            // Typing a new word after a save brings the save-as-new button back.
            Assert.True(Host.WaitUntil(() => Host.Run(() => page.FindByName<Button>("SaveAsNewLexicon").IsVisible)));
            Save(page, "SaveAsNewLexicon", "SaveAsNewLexicon");

            // Children 1 to 3 are the Grammar, OroNotes and Question tabs, in the order asserted
            // above.
            Host.Run(() => page.CurrentPage = page.Children[1]);
            Type(page, "GrammarTitle", "Plural nouns");
            Type(page, "GrammarEntry", "Add -oota to the stem: mana becomes manoota.");
            Type(page, "GrammarRemarks", "Other endings exist.");
            Save(page, "GrammarSaveButton", "SaveAsNewGrammar");
            Host.Run(() => page.CurrentPage = page.Children[2]);
            Type(page, "OroNotesTitle", "Greetings");
            Type(page, "OroNotesEntry", "Akkam jirta? is asked of one person.");
            // A fresh tab is saved straight through its save-as-new button.
            Click(page, "SaveAsNewOroNotes");
            Host.Run(() => page.CurrentPage = page.Children[3]);
            Type(page, "QuestionTitle", "Long vowels");
            Type(page, "QuestionEntry", "When is a vowel written twice?");
            Click(page, "SaveAsNewQuestion");

            var titles = new[] { "water", "bread", "plural nouns", "greetings", "long vowels" };
            // The database call is blocked on with .Result inside the polled condition, since
            // WaitUntil takes a synchronous condition.
            Assert.True(Host.WaitUntil(() => titles.All(t => MyItemDatabase.Instance.GetAllItemsAsync().Result.Any(d => d.ProposalTitle == t))));
            var drafts = (await MyItemDatabase.Instance.GetAllItemsAsync()).Where(d => titles.Contains(d.ProposalTitle)).ToList();
            // The type is the tab name in lower case, and both words are lexicon drafts.
            Assert.Equal(new[] { "lexicon", "lexicon", "grammar", "oronotes", "question" }, titles.Select(t => drafts.Single(d => d.ProposalTitle == t).ProposalType));
            Assert.Equal("Noun", drafts.Single(d => d.ProposalTitle == "water").MemberId);

            Press(page, "List");
            var listing = Shows<SendDelListviewPage>();
            // Lexicon rows read "translation: title => solution"; the other types show their label
            // and the title as typed.
            Tap(listing, "translation: water => bishaan", "translation: bread => buddeena", "grammar: Plural nouns", "OroNotes: Greetings", "question: Long vowels");
            // The answer is set before submit is pressed, so the confirmation raised by the submit
            // gets "OK".
            Dialogs.Answer("OK");
            Press(listing, "submit");
            Alert(seen, string.Format("{0} items submitted. Thank you!", 5));

            var water = (await OnServer("water")).Single();
            // The server copy carries the solution, the nickname and the hashed address of the
            // submitting member.
            Assert.Equal(("bishaan", "chala", Email.MD5Hash()), (water.ProposedSolution, water.NickName, water.Email));
            Assert.Single(await OnServer("Long vowels"));
        }

        [Fact]
        public async Task ContributionPage_InAdminModeSendsMessagesThroughTheListing()
        {
            var main = Start(admin: true);
            Press(main, "team-work");
            var page = Shows<ContributionPage>();
            int seen = Dialogs.Shown.Count;

            // Admin mode adds Message as a fifth tab.
            Assert.Equal("Message", Host.Run(() => page.Children.Last().Title));
            Host.Run(() => page.CurrentPage = page.Children[4]);
            Assert.False(Host.Run(() => page.FindByName<StackLayout>("MessagePleaseWaitPanel").IsVisible));
            Type(page, "MessageTitle", "Maintenance");
            Type(page, "MessageEntry", "The service pauses on Sunday.");
            Type(page, "MessageDetails", "From two to four in the morning.");
            Click(page, "MessageSaveButton");
            Assert.True(Host.WaitUntil(() => MyItemDatabase.Instance.GetAllItemsAsync().Result.Any(d => d.ProposalTitle == "maintenance")));
            Type(page, "MessageTitle", "New words");
            Type(page, "MessageEntry", "Fifty words were added.");
            Click(page, "SaveAsNewMessage");
            Assert.True(Host.WaitUntil(() => MyItemDatabase.Instance.GetAllItemsAsync().Result.Any(d => d.ProposalTitle == "new words")));

            Press(page, "List");
            var listing = Shows<SendDelListviewPage>();
            Tap(listing, "Messages: Maintenance", "Messages: New words");
            Dialogs.Answer("OK");
            Press(listing, "submit");
            Alert(seen, string.Format("{0} items submitted. Thank you!", 2));

            var messages = await CloudLexiconManager.DefaultManager.GetMessagesAsync();
            // The server may hold other messages, so only these two titles are compared, sorted.
            Assert.Equal(new[] { "Maintenance", "New words" }, messages.Select(m => m.MessageTitle).Where(t => t == "Maintenance" || t == "New words").OrderBy(t => t));
        }

        [Fact]
        public async Task Listing_SubmitsTheSelectedDraftsAfterSignIn_AnExistingWordIsOfferedForTheTentativeList()
        {
            var main = Start();
            // The word is posted on the server first, so the matching draft below is a duplicate.
            var milk = await Posted("lexicon", "milk", "aannan");
            await Draft("lexicon", "milk", "aannan");
            await Draft("lexicon", "house", "mana, manni");
            await Draft("question", "Word order", "Does the verb always come last?");
            await Draft("lexicon", "ox", "qo");
            // Clearing the stored addresses leaves the user not signed in, so the first submit has
            // to go through sign-in.
            AppSettings.EmailAddress = AppSettings.UserIdEmail = string.Empty;
            var listing = Listing(main);
            int seen = Dialogs.Shown.Count;

            // Not signed in: submitting opens the sign-in page.
            Tap(listing, "translation: milk => aannan");
            Press(listing, "submit");
            var login = Shows<LoginGmailPage>();
            // The sign-in uses the device account that Start put in the environment variable.
            Host.Run(() => ((StackLayout)login.Content).Children.OfType<Button>().Single(b => b.Text == "Sign In").SendClicked());
            Assert.True(Host.WaitUntil(() => User.Current.IsLoggedIn));
            var before = Rows(listing);
            Back();
            // After returning, the listing is expected to reload: it has rows again and none of
            // the earlier row objects remain.
            Assert.True(Host.WaitUntil(() => Rows(listing).Count > 0 && !Rows(listing).Intersect(before).Any()));

            Tap(listing, "translation: milk => aannan");
            // This answer is picked when the app reports that the word already exists.
            Dialogs.Answer("Add to Tentative List");
            Press(listing, "submit");
            seen = Alert(seen, "The word 'milk => aannan' already exists in the dictionary.");
            // The existing server entry, keyed by its Id, lands in the tentative entries.
            Assert.True(Host.WaitUntil(() => AppSettings.TentativeEntries.ContainsKey(milk.Id)));
            // No second copy of the word reaches the server.
            Assert.Single(await OnServer("milk"));

            // With other drafts waiting, an incomplete one alone is not sent, and the alert says why.
            Tap(listing, "translation: milk => aannan", "translation: ox => qo");
            Press(listing, "submit");
            // The alert explains the incomplete selection and does not send it.
            seen = Alert(seen, "\n\nAlso ...\n\nYou selected incomplete items; they cannot be submitted.");
            Tap(listing, "translation: ox => qo");

            // Both Oromo words of a draft go as items of their own.
            Tap(listing, "translation: house => mana, manni", "question: Word order");
            Dialogs.Answer("OK");
            Press(listing, "submit");
            Alert(seen, string.Format("{0} items submitted. Thank you!", 3));
            // A solution holding two words separated by a comma is sent as two server items, one
            // per word.
            Assert.Equal(new[] { "mana", "manni" }, (await OnServer("house")).Select(i => i.ProposedSolution).OrderBy(s => s));
            Assert.Equal("chala", (await OnServer("Word order")).Single().NickName);
        }

        [Fact]
        public async Task Listing_DeletesTheSelectedDrafts()
        {
            var main = Start();
            await Draft("lexicon", "table", "minjaala");
            await Draft("grammar", "Negation", "hin before the verb", "Also with the suffix -u.");
            var listing = Listing(main);
            int seen = Dialogs.Shown.Count;

            // Pressing delete with nothing selected only raises the nothing-selected alert.
            Press(listing, "delete");
            seen = Alert(seen, "Nothing is selected to delete.");

            Tap(listing, "translation: table => minjaala", "grammar: Negation");
            Press(listing, "delete");
            // The prompt reports the number of selected drafts; the wait below shows that the
            // deletion goes ahead.
            Alert(seen, "You are about to delete 2 non-submitted item(s) and will be lost.\n\nAre you sure to delete?");
            Assert.True(Host.WaitUntil(() => !Rows(listing).Any(r => r.ProposalEntry.Contains("minjaala") || r.ProposalEntry.Contains("Negation"))));
            Assert.DoesNotContain(await MyItemDatabase.Instance.GetAllItemsAsync(), d => d.ProposalEntry == "table" || d.ProposalEntry == "Negation");
        }

        [Fact]
        public async Task Listing_DemoRowsAreShownButNeitherSubmittedNorDeleted()
        {
            var listing = Listing(Start());
            int seen = Dialogs.Shown.Count;

            Press(listing, "demo");
            // Demo rows are those whose DataFlags have the Demo bit set; the wait holds once every
            // row has it.
            Assert.True(Host.WaitUntil(() => Rows(listing).All(r => (r.MyItem.DataFlags & (int)DataIs.Demo) != 0)));
            Tap(listing, "translation: decimal => kurnee");
            Press(listing, "submit");
            seen = Alert(seen, "Demo items are not sent.");
            Press(listing, "delete");
            Alert(seen, "Demo items are not deleted.");

            var demo = await MyItemDatabase.Instance.GetDemoItemsAsync();
            // The demo item is still stored locally and still not submitted.
            Assert.Contains(demo, d => d.ProposalEntry == "decimal" && !d.IsSubmitted);
            Assert.Empty(await OnServer("decimal"));
        }

        [Fact]
        public async Task Listing_EditOpensADraftInTheContributionPageAndACommentInTheCommentPage()
        {
            var main = Start();
            var word = await Posted("lexicon", "stone", "dhagaa");
            // The comment is tied to the word through RelatedGuid, which holds the word's
            // EntryGuid.
            var comment = new PropItem { ProposalType = "comment", ProposalTitle = "stone", ProposalEntry = "stone", ProposedSolution = "Also a unit of weight.", RelatedGuid = word.EntryGuid, EntryGuid = Guid.NewGuid().ToString() };
            await CloudLexiconManager.DefaultManager.SubmitLexiconItemAsync(comment);
            var draft = await Draft("lexicon", "river", "laga");
            var listing = Listing(main);
            int seen = Dialogs.Shown.Count;

            // Edit on a draft opens the contribution page with the draft's fields filled in.
            Menu(List(listing), Row(listing, r => r.MyItem.DbId == draft.DbId), "Edit");
            var page = Shows<ContributionPage>();
            Assert.Equal("river", Host.Run(() => page.FindByName<InputView>("LexiconTitle").Text));
            Type(page, "LexiconEntry", "lagaa");
            Click(page, "LexiconSaveButton");
            // The save updates the same local draft, found by DbId, instead of adding a new one.
            Assert.True(Host.WaitUntil(() => MyItemDatabase.Instance.GetItemByIdAsync(draft.DbId).Result.ProposedSolution == "lagaa"));
            Back();
            // Going back, the listing shows the draft's new text.
            Assert.True(Host.WaitUntil(() => Rows(Shows<SendDelListviewPage>()).Any(r => r.ProposalEntry == "translation: river => lagaa")));

            Menu(List(listing), Row(listing, r => r.MyItem.EntryGuid == comment.EntryGuid), "Edit");
            var edit = Shows<ReplyAndCommentPage>();
            // The comment page shows the related word's solution above the comment being edited.
            Assert.True(Host.WaitUntil(() => Host.Run(() => edit.FindByName<InputView>("ItemforCommentReply").Text) == "dhagaa"));
            Assert.Equal("Also a unit of weight.", Host.Run(() => edit.FindByName<InputView>("CommentReplyEditor").Text));
            Type(edit, "CommentReplyEditor", "Also an old unit of weight.");
            Submit(edit);
            Alert(seen, "1 item submitted.");
            // Submitting the edit updates the existing server item, found by its Id, instead of
            // posting a new one.
            Assert.Equal("Also an old unit of weight.", (await Server.Where(i => i.Id == comment.Id).ToListAsync()).Single().ProposedSolution);
        }

        /// <summary>
        /// Tab 0 is English to Oromo, and tab 1 is Oromo to English.
        /// </summary>
        static ListView Words(DictionaryPage page, int tab) => Host.Run(() => page.FindByName<ListView>(tab == 0 ? "EnglishOromoListView" : "OromoEnglishListView"));

        static string[] Shown(DictionaryPage page, int tab) => Host.Run(() => ((IEnumerable<PropItem>)Words(page, tab).ItemsSource).Select(i => i.ProposalEntry).ToArray());

        /// <summary>Taps a letter of the tab's index.</summary>
        static void Letter(DictionaryPage page, int tab, string letter) => Host.Run(() =>
        {
            // Index letters are ClickableLabels, and the first gesture recognizer on each one does
            // the filtering.
            var label = page.FindByName<StackLayout>(tab == 0 ? "EngOromoIndexPanel" : "OromoEngIndexPanel").Children.OfType<ClickableLabel>().Single(l => l.Text == letter);
            ((TapGestureRecognizer)label.GestureRecognizers[0]).SendTapped(label);
        });

        /// <summary>Taps a column header of the tab (the text a span shows), as Android does: the label is the sender.</summary>
        static void SortBy(DictionaryPage page, int tab, string column) => Host.Run(() =>
        {
            // The tap recognizer belongs to the header label's first span, yet the label is passed
            // as the sender.
            var label = ((Grid)((ContentPage)page.Children[tab]).Content).Children.OfType<Label>().Single(l => l.FormattedText?.Spans[0].Text == column);
            ((TapGestureRecognizer)label.FormattedText.Spans[0].GestureRecognizers[0]).SendTapped(label);
        });

        [Fact]
        public async Task Dictionary_BrowsesEachTabByLetterAndSortsByCategory()
        {
            var main = Start();
            await Posted("lexicon", "zebra", "harree diidaa", categories: "Mammal");
            await Posted("lexicon", "zinc", "zinkii", categories: "Element");
            // This entry has no solution, so it has no Oromo text.
            await Posted("lexicon", "zone", null);

            Press(main, "dictionary");
            var page = Shows<DictionaryPage>();
            Letter(page, 0, "Z");
            Assert.Equal(new[] { "zebra", "zinc", "zone" }, Shown(page, 0));
            SortBy(page, 0, "Categories");
            // Sorted by category: Element before Mammal, and the entry with no category last.
            Assert.Equal(new[] { "zinc", "zebra", "zone" }, Shown(page, 0));
            SortBy(page, 0, "English");
            Assert.Equal(new[] { "zebra", "zinc", "zone" }, Shown(page, 0));

            // A word still without Oromo text is listed under no Oromo letter.
            Host.Run(() => page.CurrentPage = page.Children[1]);
            // The Oromo tab's full list still includes the word that has no Oromo text.
            Assert.Contains("zone", Shown(page, 1));
            Letter(page, 1, "H");
            // Only one of the three entries has a solution starting with H.
            Assert.Equal(new[] { "zebra" }, Shown(page, 1));
            Letter(page, 1, "V");
            Assert.Empty(Shown(page, 1));
            // An empty letter shows this text in the no-entry label.
            Assert.Equal("Haga amaatitti V jala homtuu hin jiru.", Host.Run(() => page.FindByName<Label>("OromoEngNoEntryLabel").Text));
        }

        [Fact]
        public async Task Dictionary_EditsAndDeletesOwnEntries_AnotherMembersEntryIsNotEdited()
        {
            var main = Start();
            var theirs = await Posted("lexicon", "knife", "billaa");
            // As typed in Settings when the nickname was taken back: capitals are kept.
            AppSettings.UserIdEmail = "Chala.Test@Example.com";
            var key = new PropItem { ProposalType = "lexicon", ProposalTitle = "key", ProposalEntry = "key", ProposedSolution = "furtuu", MemberId = "Tool", EntryGuid = Guid.NewGuid().ToString() };
            var kettle = new PropItem { ProposalType = "lexicon", ProposalTitle = "kettle", ProposalEntry = "kettle", ProposedSolution = "jabanaa", EntryGuid = Guid.NewGuid().ToString() };
            // The call returns the number of items submitted.
            Assert.Equal(2, await CloudLexiconManager.DefaultManager.SubmitLexiconItemsAsync(new List<PropItem> { key, kettle }));
            Press(main, "dictionary");
            var page = Shows<DictionaryPage>();
            Letter(page, 0, "K");
            SortBy(page, 0, "English");
            int seen = Dialogs.Shown.Count;

            // The other member's entry only raises the no-permission alert, and no edit page
            // opens.
            Menu(Words(page, 0), Host.Run(() => ((IEnumerable<PropItem>)Words(page, 0).ItemsSource).Single(i => i.Id == theirs.Id)), "Edit");
            seen = Alert(seen, "Goccha kanaaf hayyama hin qabdu. Dhiifama.");

            Menu(Words(page, 0), Host.Run(() => ((IEnumerable<PropItem>)Words(page, 0).ItemsSource).Single(i => i.Id == key.Id)), "Edit");
            var edit = Shows<ContributionPage>();
            // The edit page is filled with the entry's title and its categories, which are held in
            // MemberId.
            Assert.Equal(("key", "Tool"), Host.Run(() => (edit.FindByName<InputView>("LexiconTitle").Text, edit.FindByName<InputView>("LexiconCategories").Text)));
            Type(edit, "LexiconEntry", "furtii");
            Click(edit, "LexiconSaveButton");
            seen = Alert(seen, "1 item submitted.");
            // Back in the dictionary, on the tab and letter it was left at.
            page = Shows<DictionaryPage>();
            // After the save the app returns to the English tab with the K filter still applied,
            // sorted as before.
            Assert.True(Host.WaitUntil(() => Host.Run(() => page.CurrentPage == page.Children[0]) && Shown(page, 0).SequenceEqual(new[] { "kettle", "key", "knife" })));
            // The server copy has the new solution and keeps its categories.
            Assert.Equal(("furtii", "Tool"), (await OnServer("key")).Select(i => (i.ProposedSolution, i.MemberId)).Single());

            Menu(Words(page, 0), Host.Run(() => ((IEnumerable<PropItem>)Words(page, 0).ItemsSource).Single(i => i.Id == kettle.Id)), "Delete");
            Assert.True(Host.WaitUntil(() => Shown(page, 0).SequenceEqual(new[] { "key", "knife" })));
            // Syncing first makes the server check reflect the deletion.
            await CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync();
            Assert.Empty(await OnServer("kettle"));
        }

        static ListView Feed(MainPage main) => Host.Run(() => main.FindByName<ListView>("PropList"));

        /// <summary>The feed's row item for the posted entry, once the feed shows it.</summary>
        static PropItem InFeed(MainPage main, PropItem posted)
        {
            PropItem shown = null;
            // The assignment inside the condition keeps the matching row item for the return.
            Assert.True(Host.WaitUntil(() => (shown = Host.Run(() => (Feed(main).ItemsSource as IEnumerable<PropItem>)?.FirstOrDefault(i => i.EntryGuid == posted.EntryGuid))) != null));
            return shown;
        }

        [Fact]
        public async Task Feed_CommentsOnAnEntryAndRepliesToAQuestion_OnceANicknameIsSet()
        {
            // QUAVITO is set up before Posted uses its server client; Start repeats the setup.
            Host.UseQuavito();
            var word = await Posted("lexicon", "sun", "aduu");
            var question = await Posted("question", "Plural of sun", "Is it aduulee?");
            // An empty nickname makes the comment submit send the user to Settings.
            var main = Start(nickName: string.Empty, email: "gadaa.test@example.com");
            int seen = Dialogs.Shown.Count;

            Menu(Feed(main), InFeed(main, word), "Comment");
            var page = Shows<ReplyAndCommentPage>();
            // Submitting with empty text only raises the fill-in alert.
            Submit(page);
            seen = Alert(seen, "Please fill in the comment text");
            Type(page, "CommentReplyEditor", "Aduu also names the daytime.");
            // Without a nickname the app asks for one in Settings, which refuses one too short.
            Submit(page);
            seen = Alert(seen, "Please set your nickname.");
            var settings = Shows<SettingsPage>();
            // A three-letter nickname fails the pattern check.
            Type(settings, "NickName", "gad");
            Click(settings, "SaveButton");
            seen = Alert(seen, "The text does not match the required pattern.");
            Type(settings, "NickName", "gadaa");
            Click(settings, "SaveButton");
            seen = Alert(seen, "Your settings are saved.");
            // Saving the settings returns to the same comment page, with the typed text still
            // waiting to be submitted.
            Assert.Same(page, Shows<ReplyAndCommentPage>());
            Submit(page);
            seen = Alert(seen, "1 item submitted. Thank you!");
            // The comment is found on the server by its link to the word.
            var comment = (await Server.Where(i => i.RelatedGuid == word.EntryGuid).ToListAsync()).Single();
            Assert.Equal(("comment", "gadaa", "Aduu also names the daytime."), (comment.ProposalType, comment.NickName, comment.ProposedSolution));

            main = Shows<MainPage>();
            // A question's row offers Reply, which posts an item of type "reply".
            Menu(Feed(main), InFeed(main, question), "Reply");
            page = Shows<ReplyAndCommentPage>();
            Type(page, "CommentReplyEditor", "Yes, aduulee.");
            Submit(page);
            Alert(seen, "1 item submitted. Thank you!");
            var reply = (await Server.Where(i => i.RelatedGuid == question.EntryGuid).ToListAsync()).Single();
            Assert.Equal(("reply", "gadaa", "Yes, aduulee."), (reply.ProposalType, reply.NickName, reply.ProposedSolution));
        }
    }
}
