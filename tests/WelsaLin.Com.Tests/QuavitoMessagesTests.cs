/*
 * Drives the running app through its Messages list, its admin dashboard and its push
 * notifications, and checks both what the views show and what the server tables hold. Every touch
 * of a view goes through Host.Run, and anything that settles later is polled with Host.WaitUntil.
 * Rows, Menu and TapRow find a row by its index in the list's current ItemsSource, so a row object
 * is only usable while that list still holds it. Each test tags its records with a fresh GUID so
 * rows left by other runs on the same backend are ignored. xUnit makes a new instance for every
 * test and disposes it afterwards, so Dispose resets the static modes these tests turn on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Droid;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.ViewModels;
using WelsaLin.Com.QUAVITO.Views;
using WindowsAzure.Messaging;
using Xamarin.Forms;
using Xunit;
using static WelsaLin.Com.Tests.QuavitoSettingsTests;
using NotificationManager = Android.App.NotificationManager;
using Row = WelsaLin.Com.QUAVITO.Views.MessageTabbedPage.ServerMessageObject;

namespace WelsaLin.Com.Tests
{
    /// <summary>
    /// QUAVITO started as tapping its icon does, then driven through its Messages and Admin pages, and
    /// its push notifications.
    /// </summary>
    public class QuavitoMessagesTests : IDisposable
    {
        /// <summary>
        /// One client on the app's own service URL, shared by all tests, seeds and reads the cloud
        /// tables directly, so the assertions see what the server holds rather than what the app
        /// shows.
        /// </summary>
        static readonly MobileServiceClient Backend = new MobileServiceClient(CONSTANT.ApplicationURL);

        /// <summary>The modes these tests switch on are off again for the tests that follow.</summary>
        public void Dispose()
        {
            // AppSettings are static and outlive the test instance, so a mode left on here would
            // change what Start and the pages do in the next test.
            AppSettings.IsAdminModeEnabled = false;
            AppSettings.IsPushNotificationEnabled = false;
            AppSettings.UseFullNameInsteadOfNickname = false;
        }

        /// <summary>The list's rows once one is shown that the condition accepts.</summary>
        static List<T> Rows<T>(ListView list, Func<List<T>, bool> condition)
        {
            List<T> rows = null;
            // Each poll copies ItemsSource on the UI side, and a null or non-T source reads as an
            // empty list, so the condition sees zero rows instead of throwing. The variable
            // captured by the lambda keeps the snapshot last tested, which is the one the
            // condition accepted. If the wait times out, the Assert fails the test.
            Assert.True(Host.WaitUntil(() => condition(rows = Host.Run(() => (list.ItemsSource as IEnumerable<T>)?.ToList() ?? new List<T>()))));
            return rows;
        }

        /// <summary>Long-presses the row and picks the menu entry.</summary>
        static void Menu(ListView list, object row, string text) => Host.Run(() =>
        {
            // ItemsSource and TemplatedItems are taken to share the same order. A row no longer in
            // the list gives index -1 and the lookup throws. Single also throws unless exactly one
            // context action has the text.
            var cell = list.TemplatedItems[list.ItemsSource.Cast<object>().ToList().IndexOf(row)];
            ((IMenuItemController)cell.ContextActions.Single(m => m.Text == text)).Activate();
        });

        static void TapRow(ListView list, object row) => Host.Run(() =>
        {
            // Uses the same index lookup as Menu. NotifyRowTapped runs the list's tap handling as
            // a user's tap would.
            int index = list.ItemsSource.Cast<object>().ToList().IndexOf(row);
            list.NotifyRowTapped(index, list.TemplatedItems[index]);
        });

        #region Messages

        [Fact]
        public async Task Messages_ListsThisDevicesAndTheUsersServerMessagesAndDeletesThem()
        {
            Host.UseQuavito();
            AppSettings.UserIdEmail = "tolera@example.com";
            AppSettings.NickName = "lensa7";
            // The GUID is appended to every message text, so only this run's rows are counted
            // below.
            string id = Guid.NewGuid().ToString("N");
            // This message is logged only in the device's local database and is never sent to the
            // server.
            await MessageDatabase.Instance.LogMessage("Sent", "kept here " + id, "2;;Android", MessageType.TxPNS);
            // Lensa's messages as the composer words them (title, body, details, audience): to Tolera, to all, to Galata.
            await CloudLexiconManager.DefaultManager.SubmitMessagesAsync(new[] { ("tolera@example.com", "to Tolera "), ("", "to all "), ("galata@example.com", "to Galata ") }
                .Select(m => new PropItem { ProposalType = "message", ProposalEntry = "News", ProposedSolution = m.Item2 + id, ProposalRemarks = "more", MemberId = m.Item1.MD5Hash() }).ToList());
            Press(Start(), "messages");
            var list = Shows<MessageTabbedPage>().FindByName<ListView>("MessagesList");

            // Three of the four messages must be listed: the one addressed to a different member
            // is not shown to this user. The wait is for exactly three suffixed rows, and only
            // those rows are kept.
            var rows = Rows<Row>(list, r => r.Count(m => m.MessageText.EndsWith(id)) == 3).Where(m => m.MessageText.EndsWith(id)).ToList();
            Assert.Equal(new[] { "kept here ", "to Tolera ", "to all " }.Select(t => t + id).OrderBy(t => t), rows.Select(r => r.MessageText).OrderBy(t => t));
            var toTolera = rows.Single(r => r.MessageText == "to Tolera " + id);
            // A message from the server shows its sender's nickname as the originator.
            Assert.Equal("lensa7", toTolera.MessageOriginator);

            // The local message and the message addressed to this user are deleted through the
            // long-press menu.
            Menu(list, rows.Single(r => r.MessageText == "kept here " + id), "delete");
            Menu(list, toTolera, "delete");

            // Waits until only the broadcast row is left in the list.
            Rows<Row>(list, r => r.Count(m => m.MessageText.EndsWith(id)) == 1);
            Assert.DoesNotContain(await MessageDatabase.Instance.GetAllItemsAsync(), m => m.MessageText == "kept here " + id);
            // The local row is gone from the device database. On the server the broadcast and the
            // message to the other member remain, so deleting the addressed message also removed
            // it from the backend.
            Assert.Equal(new[] { "to all " + id, "to Galata " + id }.OrderBy(t => t), (await Backend.GetTable<Message>().ToEnumerableAsync()).Select(m => m.MessageText).Where(t => t.EndsWith(id)).OrderBy(t => t));
        }

        [Fact]
        public void Messages_AdminButtonOpensTheDashboardAgainAfterReturning()
        {
            Host.UseQuavito();
            AppSettings.IsAdminModeEnabled = true;
            Press(Start(), "messages");
            var page = Shows<MessageTabbedPage>();

            // Opened once, then popped, to get back to the Messages page.
            Press(page, "admin");
            Shows<AdminTabbedPage>();
            Host.Run(() => page.Navigation.PopAsync());
            Shows<MessageTabbedPage>();
            // A second press after returning is the case under test. Shows waits until the
            // dashboard is on top again.
            Press(page, "admin");

            Shows<AdminTabbedPage>();
        }

        #endregion

        #region Admin

        /// <summary>The admin dashboard's members tab, opened from the main page in admin mode.</summary>
        static (AdminTabbedPage Page, ListView List) Members(Action<AdminTabbedPage> onFirstTab = null)
        {
            // In admin mode the main page shows the admin toolbar item. onFirstTab runs while the
            // first tab is still current, before the members tab has loaded its list. Children[1]
            // is the members tab, and its ListView is found by name.
            Host.UseQuavito();
            AppSettings.IsAdminModeEnabled = true;
            Press(Start(), "admin");
            var page = Shows<AdminTabbedPage>();
            onFirstTab?.Invoke(page);
            Host.Run(() => page.CurrentPage = page.Children[1]);
            return (page, page.FindByName<ListView>("MembersList"));
        }

        /// <summary>
        /// Inserts the member straight into the backend. InsertAsync fills in the object's Id,
        /// which Stored compares. SortingDateTime is a two-digit-year string with milliseconds.
        /// </summary>
        static async Task<Member> Member(string email, string nickName = "")
        {
            var member = new Member { Email = email, NickName = nickName, SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff") };
            await Backend.GetTable<Member>().InsertAsync(member);
            return member;
        }

        /// <summary>
        /// Returns the server rows whose Id matches one of the given members, so the count drops as
        /// the app deletes them.
        /// </summary>
        static async Task<List<Member>> Stored(params Member[] members) =>
            (await Backend.GetTable<Member>().ToEnumerableAsync()).Where(m => members.Any(x => x.Id == m.Id)).ToList();

        [Fact]
        public async Task Admin_TapOrSelectAllSelectsMembersAndTheSelectedAreRefreshedOrDeleted()
        {
            string id = Guid.NewGuid().ToString("N");
            // One member is to be refreshed with a newer nickname, and the other is to be deleted.
            var renamed = await Member($"boontu{id}@example.com", "boontu");
            var leaving = await Member($"dawit{id}@example.com");
            // Boontu's entries carry the nickname taken later.
            Host.UseQuavito();
            await Backend.GetTable<PropItem>().InsertAsync(new PropItem { ProposalType = "lexicon", ProposalEntry = "bona " + id, ProposedSolution = "dry season", NickName = "Boontu7", Email = renamed.Email.MD5Hash(), EntryGuid = id, SubmittedAt = DateTimeOffset.UtcNow });
            // Synchronizing before the dashboard opens makes the entry with the newer nickname
            // available to the app when the refresh runs.
            await CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync();
            void SelectAll(AdminTabbedPage admin) => Host.Run(() =>
            {
                // The header checkbox is an Image with a tap recognizer. SendTapped fires that
                // recognizer as a user's tap would.
                var box = admin.FindByName<Image>("CheckBoxImage");
                ((TapGestureRecognizer)box.GestureRecognizers[0]).SendTapped(box);
            });
            // The header checkbox already works before the members tab has loaded its list.
            var (page, list) = Members(p => { SelectAll(p); SelectAll(p); });
            // Waits until the list holds the member inserted above.
            var rows = Rows<MemberViewModel>(list, r => r.Any(m => m.Email == leaving.Email));
            Button Button(string text) => Host.Run(() => Descendants<Button>(page).Single(b => b.Text == text));
            var checkBox = Host.Run(() => page.FindByName<Image>("CheckBoxImage"));

            // A tap on one row selects only that row, as the next assertion checks on the view
            // models.
            TapRow(list, rows.Single(m => m.Email == renamed.Email));
            Assert.Equal(new[] { renamed.Email }, rows.Where(m => m.IsSelected).Select(m => m.Email));
            Host.Run(() => Button("Refresh Selected").SendClicked());
            // Polls the server until the refreshed member carries the nickname from the lexicon
            // entry. .Result blocks inside the poll.
            Assert.True(Host.WaitUntil(() => Stored(renamed).Result.Single().NickName == "Boontu7"));

            // Refreshing rebuilds the list with new view-model objects. So the wait is for the old
            // first row to be gone, and then the new rows are read.
            rows = Rows<MemberViewModel>(list, r => !r.Contains(rows[0]));
            SelectAll(page);
            // The header's state after one tap is read from its image file. If it shows
            // "selected", every row must be selected. Otherwise none may be.
            bool all = Host.Run(() => ((FileImageSource)checkBox.Source).File) == "selected";
            Assert.All(rows, m => Assert.Equal(all, m.IsSelected));
            SelectAll(page);
            Assert.All(rows, m => Assert.Equal(!all, m.IsSelected));
            // The second tap flipped every row. When it selected them all, a third tap clears
            // them, so either way every row is deselected before the single tap below.
            if (!all)
                SelectAll(page);
            TapRow(list, rows.Single(m => m.Email == leaving.Email));
            Assert.Equal(new[] { leaving.Email }, rows.Where(m => m.IsSelected).Select(m => m.Email));
            // Only the one selected member is deleted.
            Host.Run(() => Button("Delete Selected").SendClicked());

            // Waits until one of the two members is left on the server, checks that it is the
            // refreshed one, and then waits for the list to drop the deleted row.
            Assert.True(Host.WaitUntil(() => Stored(renamed, leaving).Result.Count == 1));
            Assert.Equal(renamed.Id, Stored(renamed, leaving).Result.Single().Id);
            Rows<MemberViewModel>(list, r => r.Any(m => m.Email == renamed.Email) && !r.Any(m => m.Email == leaving.Email));
        }

        [Fact]
        public async Task Admin_AMembersMenuWritesAMessageToItOrDeletesIt()
        {
            var member = await Member($"hawi{Guid.NewGuid():N}@example.com");
            var staying = await Member($"lensa{Guid.NewGuid():N}@example.com");
            // Opens the members tab of the dashboard.
            var (page, list) = Members();
            var row = Rows<MemberViewModel>(list, r => r.Any(m => m.Email == member.Email)).Single(m => m.Email == member.Email);

            // The message entry opens the composer, bound to a PropItem of type "message" whose
            // MemberId is the MD5Hash of the member's email.
            Menu(list, row, "message");
            var composer = Shows<ContributionPage>();
            Assert.Equal(("message", member.Email.MD5Hash()), Host.Run(() => (((PropItem)composer.BindingContext).ProposalType, ((PropItem)composer.BindingContext).MemberId)));
            Host.Run(() => composer.Navigation.PopAsync());
            Shows<AdminTabbedPage>();
            // Back on the tab, its list is loaded again.
            row = Rows<MemberViewModel>(list, r => !r.Contains(row) && r.Any(m => m.Email == member.Email)).Single(m => m.Email == member.Email);
            // The row is taken from the reloaded list, because the earlier row object is no longer
            // in ItemsSource.
            Menu(list, row, "delete");

            Assert.True(Host.WaitUntil(() => Stored(member).Result.Count == 0));
            // The other member is still listed, which shows the list was reloaded and not just
            // emptied.
            Rows<MemberViewModel>(list, r => r.Any(m => m.Email == staying.Email) && !r.Any(m => m.Email == member.Email));
        }

        [Fact]
        public void Admin_UploadingAListIsLeftToTheWindowsApp()
        {
            var (page, _) = Members();
            // Children[0] is the first tab, which holds the upload button.
            Host.Run(() => page.CurrentPage = page.Children[0]);

            Host.Run(() => Descendants<Button>(page).Single(b => b.Text == "Upload Excel File").SendClicked());

            // On Android the button only reports the platform limit in the label, and the submit
            // button stays hidden.
            Assert.True(Host.WaitUntil(() => Host.Run(() => page.FindByName<Label>("UploadLabel").Text) == "This feature is available only on UWP."));
            Assert.False(Host.Run(() => page.FindByName<Button>("SubmitButton").IsVisible));
        }

        #endregion
        #region Push notifications

        [Fact]
        public void Push_TurnedOnInSettingsRegistersTheDeviceWithTheNotificationHub()
        {
            Host.UseQuavito();
            // Both are cleared, so a non-empty registration id can only come from turning the
            // switch on.
            AppSettings.IsPushNotificationEnabled = false;
            AppSettings.PushNotificationRegId = string.Empty;
            Press(Start(), "settings");
            var page = Shows<SettingsPage>();

            Host.Run(() => page.FindByName<Switch>("IsNotificationEnabledToggle").IsToggled = true);

            // Registration finishes later, so the id is polled from the settings.
            Assert.True(Host.WaitUntil(() => !string.IsNullOrEmpty(AppSettings.PushNotificationRegId)));
            // The hub is queried for that id, and its PNS handle must equal the device's current
            // Firebase token.
            var registration = NotificationHub.GetRegistrations(CONSTANT.NotificationHubName).Single(r => r.RegistrationId == AppSettings.PushNotificationRegId);
            Assert.Equal(Firebase.Iid.FirebaseInstanceId.Instance.Token, registration.PNSHandle);
            Assert.True(MainActivity.Instance.IsNotificationRegistered);
        }

        [Fact]
        public async Task Push_ASubmissionIsShownAndLoggedOnAnotherUsersDeviceButNotOnItsSenders()
        {
            Host.UseQuavito();
            // Push is on, and there is no registration id and no subscribed tags, so Start
            // registers afresh. With full-name mode on, the expected notification text uses the
            // full name, capitalised.
            AppSettings.IsPushNotificationEnabled = true;
            AppSettings.PushNotificationRegId = string.Empty;
            AppSettings.SubscribedTags = null;
            AppSettings.TestNormalSubmitOption = "N";
            AppSettings.NickName = "chaltu7";
            AppSettings.FullName = "chaltu gamachu";
            AppSettings.UseFullNameInsteadOfNickname = true;
            AppSettings.UserIdEmail = "chaltu@example.com";
            // Registered as on a device where the app never ran.
            MainActivity.Instance.IsNotificationRegistered = false;
            // Start alone must register the device, because the id is polled right after it.
            Start();
            Assert.True(Host.WaitUntil(() => !string.IsNullOrEmpty(AppSettings.PushNotificationRegId)));
            var item = new PropItem { ProposalType = "lexicon", ProposalEntry = "bishaan", ProposedSolution = "water" };

            // Chaltu's own device passes over her submission of two items...
            await QUAVITO.Services.Notification.SendAndLog(new List<PropItem> { item, item });
            // ...while the push of her next one reaches the device Tolera uses. This one device
            // becomes Tolera's as the push leaves; a push that still finds Chaltu's address is
            // passed over as hers, and she submits again.
            bool Shown() { lock (NotificationManager.Posted) return NotificationManager.Posted.Any(n => n.ContentText == "Chaltu Gamachu submitted 1 item(s)."); }
            // At most five rounds, stopping once the one-item notification is posted. SendAndLog
            // is started without being awaited so the address can change to the receiver's while
            // the send is in flight. Only then is it awaited, and the posted notifications are
            // polled with a shorter wait.
            for (int attempt = 0; attempt < 5 && !Shown(); attempt++)
            {
                AppSettings.UserIdEmail = "chaltu@example.com";
                var sent = QUAVITO.Services.Notification.SendAndLog(new List<PropItem> { item });
                AppSettings.UserIdEmail = "tolera@example.com";
                await sent;
                Host.WaitUntil(Shown, 3000);
            }

            // Pushes arrive in order: once the second is shown, the first was passed over.
            Assert.True(Shown());
            // Posted is read under its own lock, as it is in Shown.
            lock (NotificationManager.Posted)
                Assert.DoesNotContain(NotificationManager.Posted, n => n.ContentText == "Chaltu Gamachu submitted 2 item(s).");
            // Both the sent (TxPNS) and the received (RxPNS) entries for the one-item text must
            // appear in the local message database.
            foreach (var type in new[] { MessageType.TxPNS, MessageType.RxPNS })
                Assert.True(Host.WaitUntil(() => MessageDatabase.Instance.GetAllItemsAsync().Result.Any(m => m.MessageType == (int)type && m.MessageText == "Chaltu Gamachu submitted 1 item(s).")), type.ToString());
        }

        #endregion
    }
}
