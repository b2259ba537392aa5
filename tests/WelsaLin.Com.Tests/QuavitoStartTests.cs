/*
 * Starts QUAVITO's Android activity through Host and checks what the app then does: it syncs items
 * from the backend, asks before exiting, registers for push, shows pushes from other users, and
 * reports memory. The tests share static state (AppSettings, MainActivity.Instance, App.Instance
 * and the item and message databases), so each test first sets the values it depends on. Views are
 * always read through Host.Run. Conditions that settle later are polled with Host.WaitUntil, and
 * each result is asserted true.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Microsoft.WindowsAzure.MobileServices;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Droid;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.ViewModels;
using WelsaLin.Com.QUAVITO.Views;
using WindowsAzure.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using NotificationManager = Android.App.NotificationManager;

namespace WelsaLin.Com.Tests
{
    /// <summary>QUAVITO's Android head starting the app, as tapping its icon does, and its push notifications.</summary>
    public class QuavitoStartTests
    {
        /// <summary>The main page once it shows (the Home tab first).</summary>
        static MainPage Main()
        {
            // The null-conditional keeps the check false, rather than throwing, while
            // Application.Current is not yet an App.
            Assert.True(Host.WaitUntil(() => Host.Run(() => (Application.Current as App)?.MainPage is NavigationPage { CurrentPage: MainPage })));
            // The casts rely on the wait above having seen a NavigationPage showing a MainPage.
            return Host.Run(() => (MainPage)((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public async Task Start_ShowsTheHomeTabWithTipsAndTheItemsSyncedFromTheBackend()
        {
            // The item goes straight into the backend table, not through the app, so it can only
            // reach PropList through the sync on start.
            var theirs = new PropItem { ProposalType = "lexicon", ProposalEntry = "aduu", ProposedSolution = "sun", EntryGuid = Guid.NewGuid().ToString(), SubmittedAt = DateTimeOffset.UtcNow };
            await new MobileServiceClient(CONSTANT.ApplicationURL).GetTable<PropItem>().InsertAsync(theirs);
            // No sync happened lately, so the main page syncs as it first shows.
            QUAVITO.Utilities.Activity.LastSyncDbRefresh = DateTime.MinValue;

            var activity = Host.StartQuavito();
            var main = Main();

            Assert.Same(activity, MainActivity.Instance);
            // Keeps polling while ItemsSource is null or does not yet hold an item with the
            // inserted item's Id.
            Assert.True(Host.WaitUntil(() => Host.Run(() => main.FindByName<ListView>("PropList").ItemsSource?.Cast<PropItem>().Any(i => i.Id == theirs.Id) == true)));
            Assert.True(App.Instance.IsLastSyncSuccess);
            Assert.True(AppSettings.IsDemoDataAdded);
            Assert.True((await MyItemDatabase.Instance.GetDemoItemsAsync()).Count >= 2);
            // Passes once the startup greeting is visible or the tip panel holds at least one
            // child.
            Assert.True(Host.WaitUntil(() => Host.Run(() => ((MainPageViewModel)main.BindingContext).IsStartupGreetingVisible || main.FindByName<StackLayout>("TipMessagePanel").Children.Count > 0)));
            // The first child is the Home tab, so this checks that start leaves Home selected.
            Assert.Same(Host.Run(() => main.Children[0]), Host.Run(() => main.CurrentPage));
            // The backend answers where the application URL says, so the app is not told it is offline.
            Assert.True(await Network.Current.IsReachable(null, -1));
            Assert.Equal(1080, App.ScreenWidthInRawPixels);
        }

        [Fact]
        public void BackOnTheMainPage_AsksToExitAndYesFinishesTheActivity()
        {
            var activity = Host.StartQuavito();
            Main();
            // The count is taken first, so the message check below reads only dialogs shown after
            // this point.
            int seen = Dialogs.Shown.Count;
            // The answer is set before Back is pressed, so the exit dialog gets "Yes" as soon as
            // it shows.
            Dialogs.Answer("Yes");

            Launcher.PressBack();

            Assert.True(Host.WaitUntil(() => activity.IsFinishing));
            Assert.Equal("Are you sure you want to exit?", Dialogs.Shown.Skip(seen).First().Message);
            // Finishing alone is not enough: this waits until the launcher's current activity is
            // another one.
            Assert.True(Host.WaitUntil(() => Launcher.Current != activity));
        }

        /// <summary>Starts QUAVITO with push notifications on, as on a device where it never registered
        /// (subscribed to the default tags), and waits for its registration.</summary>
        static void StartWithPushEnabled()
        {
            AppSettings.IsPushNotificationEnabled = true;
            // With no tags and an empty registration id, registration runs as on a first start.
            AppSettings.SubscribedTags = null;
            AppSettings.PushNotificationRegId = string.Empty;
            // The instance is kept between tests, so its registered flag is cleared; otherwise the
            // start could skip registering.
            if (MainActivity.Instance != null)
                MainActivity.Instance.IsNotificationRegistered = false;

            Host.StartQuavito();

            // An empty registration id keeps the wait going, so a failed registration fails the
            // test here.
            Assert.True(Host.WaitUntil(() => !string.IsNullOrEmpty(AppSettings.PushNotificationRegId)));
            // Push is turned back off after registration, so later starts that don't use this
            // helper begin with push disabled.
            AppSettings.IsPushNotificationEnabled = false;
        }

        [Fact]
        public void FirstStartWithPushEnabled_RegistersTheDeviceWithTheNotificationHub()
        {
            StartWithPushEnabled();

            // Single fails if the hub holds no registration, or more than one, with this id.
            var registration = NotificationHub.GetRegistrations(CONSTANT.NotificationHubName).Single(r => r.RegistrationId == AppSettings.PushNotificationRegId);
            Assert.Equal(Firebase.Iid.FirebaseInstanceId.Instance.Token, registration.PNSHandle);
            Assert.Equal("FcmTemplate", registration.TemplateName);
            Assert.Contains("Lexicon", registration.Tags);
            Assert.True(App.IsPushNotificationRegstered);
        }

        [Fact]
        public async Task PushSentByAnotherUser_IsShownOnARegisteredDevice()
        {
            StartWithPushEnabled();
            AppSettings.UserIdEmail = "chaltu@example.com";
            // Sender tags take the form request code, MD5 of the user's email, then platform. The
            // first tag matches the current user; the second matches another user.
            string own = $"{(int)RequestCode.Notifications};{"chaltu@example.com".MD5Hash()};Android";
            string other = $"{(int)RequestCode.Notifications};{"tolera@example.com".MD5Hash()};Android";

            Assert.True(await QUAVITO.Services.Notification.Send("", "Chaltu submitted 1 item(s).", own));
            Assert.True(await QUAVITO.Services.Notification.Send("New entries", "Tolera submitted 2 item(s).", other));

            // Pushes arrive in order: once the second is shown, the first (this user's own) was passed over.
            Assert.True(Host.WaitUntil(() => { lock (NotificationManager.Posted) return NotificationManager.Posted.Any(n => n.ContentTitle == "New entries" && n.ContentText == "Tolera submitted 2 item(s)."); }));
            // Posted is locked for each read, as in the wait above.
            lock (NotificationManager.Posted)
                Assert.DoesNotContain(NotificationManager.Posted, n => n.ContentText == "Chaltu submitted 1 item(s).");
            // .Result blocks inside the polling lambda until each database read completes.
            Assert.True(Host.WaitUntil(() => MessageDatabase.Instance.GetAllItemsAsync().Result.Any(m => m.MessageText == "Tolera submitted 2 item(s).")));
        }

        [Fact]
        public void MemoryInfo_GivesTheDevicesTotalAndFreeMemory()
        {
            Host.UseQuavito();

            var memory = DependencyService.Get<IMemoryInfo>();

            Assert.IsType<WelsaLin.Com.QUAVITO.Droid.MemoryInfo>(memory);
            Assert.True(memory.TotalMemory > 0);
            // The free memory must lie between one byte and the total.
            Assert.InRange(memory.FreeMemory, 1, memory.TotalMemory);
            Assert.Equal(memory.TotalMemory, memory.MaxMemory);
        }
    }
}
