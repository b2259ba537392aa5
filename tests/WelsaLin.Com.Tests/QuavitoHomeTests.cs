/*
 * Drives QUAVITO's main page end to end: a backend table is seeded once with seven submitted
 * PropItems, then each test starts the app through Host, waits until the feed lists them and acts
 * as a user would through row context actions, panel actions, toolbar items, tappable spans and
 * pull to refresh. Results are read from the list's bound items, the rows' labels, alerts, toasts,
 * the clipboard, the share and audio logs and the server's rows. All UI reads and actions go
 * through Host.Run, and every check of an asynchronous result waits with Host.WaitUntil. Run is
 * appended to names and entries so this run's rows stay distinct on a shared backend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Plugin.Share;
using Plugin.SimpleAudioPlayer;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelsaLin.Com.Tests
{
    /// <summary>
    /// QUAVITO's Home and Activity feed as a user works them: the app is started as tapping its icon
    /// does, with a backend holding an item of each type, and driven through the main page.
    /// </summary>
    public class QuavitoHomeTests
    {
        #region The backend's items

        /// <summary>
        /// Six hex characters from a dashless Guid string, so repeated runs against the same
        /// backend write names and entries that differ.
        /// </summary>
        static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 6);
        static readonly string Chaltu = "chaltu" + Run, Gammachu = "gammachu" + Run;

        /// <summary>
        /// Static initializers run in textual order, and each Item call steps minutes up, so Word
        /// is submitted one minute back, Grammar two, and so on to Doomed at seven.
        /// </summary>
        static readonly PropItem Word = Item("lexicon", Chaltu, "water " + Run, "bishaan", "noun", likes: 2);
        static readonly string ChaltuEmail = Chaltu + "@example.com";
        /// <summary>
        /// ChaltuEmail must be declared above this line, or it would still be null here; Grammar is
        /// the only seeded item carrying an email, which lets the Edit test sign in as its author.
        /// </summary>
        static readonly PropItem Grammar = Item("grammar", Chaltu, "plural " + Run, "add -oota", email: ChaltuEmail);
        static readonly PropItem Question = Item("question", Chaltu, "greeting " + Run, "How is 'good morning' said?");
        static readonly PropItem Notes = Item("oronotes", Gammachu, "proverb " + Run, "Harka fudhatanii harka hin dhiisan.");
        /// <summary>
        /// Comment and Reply link to their targets through RelatedGuid, so Notes and Question must
        /// be initialized first.
        /// </summary>
        static readonly PropItem Comment = Item("comment", Gammachu, "on proverb " + Run, "A fine proverb.", related: Notes);
        static readonly PropItem Reply = Item("reply", Gammachu, "re greeting " + Run, "Akkam bulte?", related: Question);
        static readonly PropItem Doomed = Item("lexicon", "tolera" + Run, "stone " + Run, "dhagaa");

        /// <summary>
        /// Lazy runs the inserts once per test process; every Start waits on the same task, so
        /// later tests do not insert the items again.
        /// </summary>
        static readonly Lazy<Task> seeded = new Lazy<Task>(async () =>
        {
            foreach (var item in new[] { Word, Grammar, Question, Notes, Comment, Reply, Doomed })
                await Server.InsertAsync(item);
        });

        /// <summary>
        /// A new client and table handle on each use, pointed at the app's own backend URL.
        /// </summary>
        static IMobileServiceTable<PropItem> Server => new MobileServiceClient(CONSTANT.ApplicationURL).GetTable<PropItem>();

        static int minutes;

        /// <summary>
        /// Items are built already submitted, with SubmittedAt moved back one more minute per call
        /// through the pre-increment of minutes; the third call, for example, gives now minus 3
        /// minutes. Email stays null unless one is given, and otherwise holds its MD5Hash.
        /// </summary>
        static PropItem Item(string type, string nickName, string entry, string solution, string remarks = "", int likes = 0, PropItem related = null, string email = null) => new PropItem
        {
            Email = email?.MD5Hash(),
            ProposalType = type,
            NickName = nickName,
            ProposalEntry = entry,
            ProposedSolution = solution,
            ProposalRemarks = remarks,
            ProposalUpVote = likes,
            EntryGuid = Guid.NewGuid().ToString(),
            RelatedGuid = related?.EntryGuid,
            IsSubmitted = true,
            SubmittedAt = DateTimeOffset.UtcNow.AddMinutes(-++minutes),
        };

        /// <summary>
        /// Finds the server row by EntryGuid and blocks on the query; null once the row is gone,
        /// and SingleOrDefault throws if two rows share the Guid.
        /// </summary>
        static PropItem OnServer(PropItem item) => Server.Where(i => i.EntryGuid == item.EntryGuid).ToListAsync().Result.SingleOrDefault();

        #endregion

        #region Driving the app

        /// <summary>Starts QUAVITO and returns its main page once the feed lists the backend's items.</summary>
        static MainPage Start()
        {
            // Seeding has to finish before launch so that the app's first fetch can include the
            // items.
            seeded.Value.Wait();
            Host.StartQuavito();
            var main = Shows<MainPage>();
            // Reply showing in the feed, within 30000 ms, is taken as the sign that the seeded
            // items have loaded.
            Assert.True(Host.WaitUntil(() => Feed(main).Any(i => i.EntryGuid == Reply.EntryGuid), 30000));
            return main;
        }

        static NavigationPage Navigation => Host.Run(() => (NavigationPage)Application.Current.MainPage);

        /// <summary>Waits until a page of the type is on top and returns it.</summary>
        static T Shows<T>() where T : Page
        {
            Assert.True(Host.WaitUntil(() => Navigation.CurrentPage is T));
            return (T)Navigation.CurrentPage;
        }

        static ListView PropList(MainPage main) => main.FindByName<ListView>("PropList");

        /// <summary>
        /// An unset ItemsSource yields an empty list instead of null, so waits can test Count or
        /// Any directly.
        /// </summary>
        static List<PropItem> Feed(MainPage main) => Host.Run(() => ((IEnumerable)PropList(main).ItemsSource)?.Cast<PropItem>().ToList() ?? new List<PropItem>());

        /// <summary>The feed's row of the item, as the list makes it.</summary>
        static ViewCell Row(MainPage main, PropItem item) => Host.Run(() =>
        {
            var rows = Feed(main);
            // FindIndex returns -1 for an item that is not listed, and the indexer then fails, so
            // callers pass only items already in the feed.
            int index = rows.FindIndex(i => i.EntryGuid == item.EntryGuid);
            return (ViewCell)PropList(main).TemplatedItems[index];
        });

        /// <summary>The texts the row shows, one per label.</summary>
        static List<string> Texts(ViewCell row) => Host.Run(() => ((IElementController)row.View).Descendants().OfType<Label>()
            .Select(l => l.FormattedText == null ? l.Text : string.Concat(l.FormattedText.Spans.Select(s => s.Text))).ToList());

        /// <summary>Long-presses the item's row and picks the action.</summary>
        static void Pick(MainPage main, PropItem item, string action) => Host.Run(() =>
            ((IMenuItemController)Row(main, item).ContextActions.Single(m => m.Text == action)).Activate());

        /// <summary>Long-presses the status panel above the feed and picks the action.</summary>
        static void PickOnPanel(MainPage main, string action) => Host.Run(() =>
        {
            var panel = main.FindByName<ListView>("CustomMessageMenuPanel");
            ((IMenuItemController)panel.TemplatedItems[0].ContextActions.Single(m => m.Text == action)).Activate();
        });

        /// <summary>Pulls the list down as the user does where the list lets them (as its renderer does).</summary>
        static void Pull(ListView list) => Host.Run(() =>
        {
            // Asserting that pulling is enabled and allowed first means a test can refresh only a
            // list that a user could pull.
            Assert.True(list.IsPullToRefreshEnabled && ((IListViewController)list).RefreshAllowed);
            ((IListViewController)list).SendRefreshing();
        });

        static void Press(Page page, string toolbarItem) =>
            Host.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate());

        /// <summary>The alert shown after the first <paramref name="seen"/> ones.</summary>
        static Dialog Alert(int seen)
        {
            // Callers record Dialogs.Shown.Count before acting, so index seen is the first alert
            // raised after that point and not an older one.
            Assert.True(Host.WaitUntil(() => Dialogs.Shown.Count > seen));
            return Dialogs.Shown[seen];
        }

        static bool Toasted(string text) => Host.WaitUntil(() => Android.Widget.Toast.Shown.Any(t => t.Text == text));

        /// <summary>The label on the home tab whose first span is the text.</summary>
        static Label HomeLabel(MainPage main, string firstSpan) => Host.Run(() => ((IElementController)main.Children[0]).Descendants()
            .OfType<Label>().FirstOrDefault(l => l.FormattedText?.Spans.FirstOrDefault()?.Text == firstSpan && l.IsVisible));

        /// <summary>Taps the label's span whose text is given.</summary>
        static void Tap(Label label, string span) => Host.Run(() =>
        {
            // Each span is expected to carry a TapGestureRecognizer first; one bound to a command
            // runs it with its parameter, and otherwise the Tapped event is raised.
            var tap = (TapGestureRecognizer)label.FormattedText.Spans.First(s => s.Text == span).GestureRecognizers[0];
            if (tap.Command != null)
                tap.Command.Execute(tap.CommandParameter);
            else
                tap.SendTapped(label);
        });

        /// <summary>Goes back from the page on top to the main page.</summary>
        static MainPage Back()
        {
            // PopAsync is not awaited here; Shows then waits until the main page is on top.
            Host.Run(() => Navigation.PopAsync());
            return Shows<MainPage>();
        }

        #endregion

        [Fact]
        public void Feed_ShowsEachItemsOwnTextsWithCommentsAndRepliesUnderTheirTargets()
        {
            var main = Start();

            var word = Texts(Row(main, Word));
            Assert.Contains(word, t => t.StartsWith($"{Chaltu} posted a translation ("));
            // The like count from the seeded ProposalUpVote of 2 shows as a label of its own.
            Assert.Contains("2", word);
            Assert.Contains($"Entry:  water {Run}", word);
            Assert.Contains("Proposed:  bishaan", word);
            Assert.Contains("Remarks:  noun", word);

            Assert.Contains("Title:  greeting " + Run, Texts(Row(main, Question)));
            Assert.Contains("Question:  How is 'good morning' said?", Texts(Row(main, Question)));
            Assert.Contains("Reply:  Akkam bulte?", Texts(Row(main, Reply)));
            Assert.Contains("Comment:  A fine proverb.", Texts(Row(main, Comment)));

            var feed = Feed(main).Select(i => i.EntryGuid).ToList();
            // Each comment or reply must sit directly below the item it relates to, so its index
            // is exactly its target's plus one.
            Assert.Equal(feed.IndexOf(Notes.EntryGuid) + 1, feed.IndexOf(Comment.EntryGuid));
            Assert.Equal(feed.IndexOf(Question.EntryGuid) + 1, feed.IndexOf(Reply.EntryGuid));
        }

        [Fact]
        public void Like_RaisesTheCountAndReachesTheServerAtTheNextSync()
        {
            var main = Start();
            // The baseline is read from the server because other tests may already have changed
            // Grammar's likes.
            int likes = OnServer(Grammar).ProposalUpVote;

            Pick(main, Grammar, "Like");

            Assert.True(Host.WaitUntil(() => Texts(Row(main, Grammar)).Contains((likes + 1).ToString())));
            PickOnPanel(main, "sync");
            // The row's count rises at once, but the server is only expected to match after the
            // panel's sync action.
            Assert.True(Host.WaitUntil(() => OnServer(Grammar).ProposalUpVote == likes + 1));
        }

        [Fact]
        public void Favorites_ListShowsOnlyTheAddedEntryAndIsEmptyOnceItIsRemoved()
        {
            var main = Start();

            Pick(main, Notes, "Add to Favorites");
            Assert.True(Toasted("Entry added to Favorites List."));
            Pick(main, Word, "List Favorites");
            Assert.True(Host.WaitUntil(() => Feed(main).Select(i => i.EntryGuid).SequenceEqual(new[] { Notes.EntryGuid })));

            Pick(main, Notes, "Delete");
            Assert.True(Host.WaitUntil(() => Feed(main).Count == 0));
            // Deleting inside the favorites listing empties that list, while the server still has
            // the row.
            Assert.NotNull(OnServer(Notes));
        }

        [Fact]
        public void ListAll_ShowsTheWholeFeedAfterAListOfTentatives()
        {
            var main = Start();
            int all = Feed(main).Count;
            // Other jobs (the drafts listing) may have put entries on the list before.
            AppSettings.TentativeEntries = AppSettings.TentativeEntries.ToDictionary(e => e.Key, e => "-");

            Pick(main, Grammar, "Add to Tentatives");
            Assert.True(Toasted("Entry added to Tentatives List."));
            Pick(main, Word, "List Tentatives");
            Assert.True(Host.WaitUntil(() => Feed(main).Select(i => i.EntryGuid).SequenceEqual(new[] { Grammar.EntryGuid })));

            Pick(main, Grammar, "List All");
            // At least as many rows as before, since other tests may have added items to the
            // backend meanwhile.
            Assert.True(Host.WaitUntil(() => Feed(main).Count >= all));

            // A comment newer than the question it is on goes right under it, above the question's reply.
            var remark = Item("comment", Gammachu, "on greeting " + Run, "Good question.", related: Question);
            // Dated now, so this comment is newer than both Question and its Reply.
            remark.SubmittedAt = DateTimeOffset.UtcNow;
            Server.InsertAsync(remark).Wait();
            // Syncing first puts the new comment in the local data before the tentative listing is
            // built from it.
            CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync().Wait();
            // TentativeEntries is keyed by server Id, so each item's Id is read back from the
            // server through OnServer.
            AppSettings.TentativeEntries = new[] { Word, Question, Reply, remark }.Select(i => OnServer(i).Id).ToDictionary(id => id, id => id);
            Pick(main, Grammar, "List Tentatives");
            // Grammar stays on the list from earlier in this test, and the new comment is expected
            // between Question and Reply.
            Assert.True(Host.WaitUntil(() => Feed(main).Select(i => i.EntryGuid).SequenceEqual(new[] { Word, Grammar, Question, remark, Reply }.Select(i => i.EntryGuid))));
        }

        [Fact]
        public void CommentAndReply_OpenTheirPageForTheLongPressedItem()
        {
            var main = Start();

            Pick(main, Word, "Comment");
            var comment = Shows<ReplyAndCommentPage>();
            Assert.Equal(Word.ProposalEntry, Host.Run(() => comment.FindByName<Label>("CommentReplyEntryTitle").Text));
            Assert.Equal("Comment on word translation", Host.Run(() => comment.FindByName<Label>("CommentReplyHeaderTitle").Text));

            Host.Run(() => Navigation.PopAsync());
            Pick(Shows<MainPage>(), Question, "Reply");
            var reply = Shows<ReplyAndCommentPage>();
            Assert.Equal(Question.ProposalEntry, Host.Run(() => reply.FindByName<Label>("CommentReplyEntryTitle").Text));
            Assert.Equal("Reply to a question", Host.Run(() => reply.FindByName<Label>("CommentReplyHeaderTitle").Text));
        }

        [Fact]
        public void Copy_PutsTheEntryOnTheClipboard()
        {
            var main = Start();
            int seen = Dialogs.Shown.Count;

            Pick(main, Word, "Copy");

            Assert.Equal("Entry is copied to Clipboard.", Alert(seen).Message);
            // The copied text is built from the item's type label, entry, proposed solution and
            // remarks, one per line, with a blank line before the remarks.
            Assert.Equal($"Entry type: Word Translation\nEnglish: water {Run}\nOromo: bishaan\n\nRemarks: noun\n", Xamarin.Essentials.Clipboard.Text);
        }

        [Fact]
        public void Edit_OpensTheOwnEntryOnTheContributionPageAndRefusesAnothers()
        {
            // The stored addresses and nickname match the author of Grammar, and
            // GOOGLE_ACCOUNT_EMAIL is set to the same address and cleared in finally so later
            // tests do not start with it.
            AppSettings.EmailAddress = AppSettings.UserIdEmail = ChaltuEmail;
            AppSettings.NickName = Chaltu;
            Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", ChaltuEmail);
            try
            {
                var main = Start();
                int seen = Dialogs.Shown.Count;

                Pick(main, Word, "Edit");
                // Word has no email, so editing it is refused with this alert, while Grammar,
                // built with this address's hash, opens on ContributionPage bound to that same
                // item.
                Assert.Equal("Goccha kanaaf hayyama hin qabdu. Dhiifama.", Alert(seen).Message);

                Pick(main, Grammar, "Edit");
                Assert.Equal(Grammar.EntryGuid, ((PropItem)Shows<ContributionPage>().BindingContext).EntryGuid);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL", null);
            }
        }

        [Fact]
        public void Delete_IsForAdminsAndKeepsCommentsOnOroNotes()
        {
            Host.UseQuavito();
            AppSettings.IsAdminModeEnabled = false;
            var main = Start();
            int seen = Dialogs.Shown.Count;
            Pick(main, Doomed, "Delete");
            // With admin mode off, deleting from the general feed is refused with this alert, and
            // Doomed stays listed.
            Assert.Equal("This can only be used with your personal listing.", Alert(seen).Message);

            AppSettings.IsAdminModeEnabled = true;
            // An entry with a blank nickname rings the admin's "ding".
            Server.InsertAsync(Item("lexicon", string.Empty, "sun " + Run, "aduu")).Wait();
            try
            {
                main = Start();
                // Started again with admin mode on; the player's log is read under a lock, and the
                // wait allows up to 30000 ms for the ding to be logged.
                Assert.True(Host.WaitUntil(() => { lock (SimpleAudioPlayerImplementation.Log) return SimpleAudioPlayerImplementation.Log.Contains("play Audio/Ding.mp3"); }, 30000));
                Pick(main, Doomed, "Delete");
                Assert.True(Host.WaitUntil(() => !Feed(main).Any(i => i.EntryGuid == Doomed.EntryGuid)));
                PickOnPanel(main, "sync");
                // The delete reaches the server only after the sync, while Comment, tied to Notes
                // through RelatedGuid, must still exist.
                Assert.True(Host.WaitUntil(() => OnServer(Doomed) == null));
                Assert.NotNull(OnServer(Comment));
            }
            finally
            {
                AppSettings.IsAdminModeEnabled = false;
            }
        }

        [Fact]
        public void Sync_FromThePanelMenuAndByPullingTheFeedBringsNewServerItems()
        {
            var main = Start();
            var first = Item("lexicon", Doomed.NickName, "tree " + Run, "muka");
            var second = Item("lexicon", Doomed.NickName, "fire " + Run, "ibidda");

            Server.InsertAsync(first).Wait();
            // The first item arrives through the panel's sync action and the second through a
            // pull, so both routes are covered.
            PickOnPanel(main, "sync");
            Assert.True(Host.WaitUntil(() => Feed(main).Any(i => i.EntryGuid == first.EntryGuid)));

            Server.InsertAsync(second).Wait();
            Pull(PropList(main));
            Assert.True(Host.WaitUntil(() => Feed(main).Any(i => i.EntryGuid == second.EntryGuid)));
            // The refresh must also end, leaving IsRefreshing false after the pulled items are
            // shown.
            Assert.True(Host.WaitUntil(() => !Host.Run(() => PropList(main).IsRefreshing)));

            // After a server pull, the App's timer has the feed refreshed once the app is back.
            var third = Item("lexicon", Doomed.NickName, "earth " + Run, "biyyoo");
            Server.InsertAsync(third).Wait();
            Host.Home();
            App.IsServerPullSyncDetected = true;
            ((Task)typeof(App).GetMethod("TimedTask", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Instance, null)).Wait();
            Android.App.Launcher.PressBack();
            Assert.True(Host.WaitUntil(() => Feed(main).Any(i => i.EntryGuid == third.EntryGuid)));
        }

        [Fact]
        public void Contributors_ListsEachAuthorWithACountAndTheTotal()
        {
            var main = Start();

            // The third tab holds the contributors list.
            Host.Run(() => main.CurrentPage = main.Children[2]);

            var list = main.FindByName<ListView>("PropList3");
            var rows = Host.Run(() => ((IEnumerable<AuthorInfo>)list.ItemsSource).ToList());
            // Author names are expected with a capital first letter, although the items were
            // seeded with lowercase nicknames.
            Assert.Contains(rows, r => r.AuthorName == "Chaltu" + Run && r.ContribCount == "2 items");
            Assert.Contains(rows, r => r.AuthorName == "Gammachu" + Run && r.ContribCount == "3 items");
            Assert.Equal("TOTAL:", rows.Last().AuthorName);
            var row = Host.Run(() => (ViewCell)list.TemplatedItems[rows.FindIndex(r => r.AuthorName == "Gammachu" + Run)]);
            Assert.Equal(new[] { "Gammachu" + Run, "3 items" }, Texts(row));
            // The last row is the TOTAL row, so the number of persons in the label is the row
            // count minus one.
            Assert.Equal($"Contributors Since 1st June 2019 [ {rows.Count - 1} Persons ]", main.FindByName<Label>("ContributorsLabel").Text);
        }

        [Fact]
        public void HomeTips_GreetingThenTipsWhoseLinksLeadOnAndWhichHideForGood()
        {
            // Tips are restored, network access is turned off and the stored email is cleared, so
            // the network and sign-in tips have a reason to appear.
            TipMessage.Restore();
            AppSettings.IsNetworkEnabledSetting = false;
            AppSettings.EmailAddress = AppSettings.UserIdEmail = string.Empty;
            var main = Start();
            // The share tip stays hidden until the greeting's link is tapped.
            Assert.Null(HomeLabel(main, "Share this app with your friends "));

            Tap(HomeLabel(main, "Welcome to Oromo Lexicon! "), "click here");
            Assert.True(Host.WaitUntil(() => HomeLabel(main, "Share this app with your friends ") != null));

            Tap(HomeLabel(main, "Enable network access in "), "Settings");
            Shows<SettingsPage>();
            main = Back();
            Tap(HomeLabel(main, "Sign in with your account "), "here");
            Shows<LoginGmailPage>();
            main = Back();
            int shared = CrossShare.Shared.Count;
            Tap(HomeLabel(main, "Share this app with your friends "), "here");
            Assert.True(Host.WaitUntil(() => CrossShare.Shared.Count > shared));

            // Dismissing the tip sets IsShareAppNewsTipMessageShown, which is expected to keep it
            // hidden, while the sign-in tip is still shown.
            Tap(HomeLabel(main, "Share this app with your friends "), " Got it, don't show again.");
            Assert.True(Host.WaitUntil(() => HomeLabel(main, "Share this app with your friends ") == null));
            Assert.True(AppSettings.IsShareAppNewsTipMessageShown);
            Assert.NotNull(HomeLabel(main, "Sign in with your account "));
        }

        [Fact]
        public void Share_OffersTheAppsStorePage()
        {
            var main = Start();
            int shared = CrossShare.Shared.Count;

            Press(main, "share this app");

            Assert.True(Host.WaitUntil(() => CrossShare.Shared.Count > shared));
            // The shared link is the app's store page, recorded by the share plugin at the index
            // counted before the press.
            Assert.Equal("https://play.google.com/store/apps/details?id=com.companyname.WelsaLin.Com.QUAVITO", CrossShare.Shared[shared].Url);
        }

        [Fact]
        public void CheckForUpdate_SaysTheAppIsTheLatest()
        {
            var main = Start();
            int seen = Dialogs.Shown.Count;

            // "No" is set as the dialog answer before the press, so the alert read afterwards is
            // the one after the count taken above.
            Dialogs.Answer("No");
            Press(main, "check for update");

            Assert.StartsWith("You are using the latest App", Alert(seen).Message);
        }
    }
}
