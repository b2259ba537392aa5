/*
 * Tests that lexicon items saved through CloudLexiconManager land in its local sync store, wait as
 * pending operations and reach the shared backend when synced. Each manager is built by OnDevice
 * as a separate device with its own data folder but the backend folder set by Device, so a second
 * device sees items only through the server. The constructor first puts QUAVITO on the screen,
 * because the tests read App.Instance.IsLastSyncSuccess after each sync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Models;
using Xunit;

namespace WelsaLin.Com.Tests
{
    /// <summary>The cloud manager keeping lexicon items in the sync store and syncing them with the server tables.</summary>
    public class CloudLexiconManagerTests
    {
        /// <summary>QUAVITO on the stand-in host, started as tapping its icon does.</summary>
        public CloudLexiconManagerTests() => Host.UseQuavito();

        /// <summary>
        /// The same app on a device of its own: its own data folder (so its own sync store), the same
        /// backend folder. The running app's manager syncs on its own schedule, so the tests keep theirs apart.
        /// </summary>
        static CloudLexiconManager OnDevice()
        {
            // The current folder is kept so the finally block can restore it, leaving later code
            // on the test run's own device folder.
            var data = Environment.GetEnvironmentVariable("ANDROID_DATA");
            Environment.SetEnvironmentVariable("ANDROID_DATA", System.IO.Path.Combine(Device.Root, "device-" + Guid.NewGuid().ToString("N")));
            try
            {
                // The manager's constructor is not public, so it is created through reflection
                // with nonPublic set.
                return (CloudLexiconManager)Activator.CreateInstance(typeof(CloudLexiconManager), nonPublic: true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANDROID_DATA", data);
            }
        }

        /// <summary>
        /// A random suffix keeps each entry distinct, since all tests share one backend.
        /// </summary>
        static PropItem NewLexiconItem() => new PropItem
        {
            ProposalType = "lexicon",
            ProposalEntry = "bishaan-" + Guid.NewGuid().ToString("N"),
            ProposedSolution = "water",
            EntryGuid = Guid.NewGuid().ToString(),
        };

        [Fact]
        public async Task SavedLexiconItem_IsReadBackAndReachesAnotherDeviceThroughSync()
        {
            var manager = OnDevice();
            var item = NewLexiconItem();

            await manager.SaveLexiconItemAsync(item);

            Assert.NotNull(item.Id);
            Assert.Equal("water", (await manager.GetLexiconItemByGuidAsync(item.EntryGuid)).ProposedSolution);
            Assert.Contains(item.Id, await manager.GetPendingOperationsAsync());

            // Passing true syncs here, as the checks below show: the item gains a server CreatedAt
            // and leaves the pending operations.
            var synced = await manager.GetLexiconItemsTableAsync(true);

            Assert.True(App.Instance.IsLastSyncSuccess);
            Assert.NotNull(synced.Single(i => i.Id == item.Id).CreatedAt);
            Assert.DoesNotContain(item.Id, await manager.GetPendingOperationsAsync());

            var other = OnDevice();
            // Before its own sync, the second device's local store does not hold the item.
            Assert.DoesNotContain(await other.GetLocalSyncLexiconAsync(), i => i.Id == item.Id);
            Assert.Contains(await other.GetLexiconItemsTableAsync(true), i => i.Id == item.Id && i.ProposalEntry == item.ProposalEntry);
            // Dictionary values take the form "entry => solution|id".
            Assert.Equal($"{item.ProposalEntry} => water|{item.Id}", (await other.GetDictionaryEntriesAsync())[item.ProposalEntry]);
        }

        [Fact]
        public async Task EditOfAnItemDeletedOnTheServer_IsDiscardedAtSync()
        {
            var manager = OnDevice();
            var item = NewLexiconItem();
            await manager.SaveLexiconItemAsync(item);
            await manager.SynchronizeLexiconAsync();

            var other = OnDevice();
            var theirs = (await other.GetLexiconItemsTableAsync(true)).Single(i => i.Id == item.Id);
            Assert.True(await other.DeleteLexiconItemAsync(theirs));
            await other.SynchronizeLexiconAsync();

            // The edit queues an update for an id the server has deleted, so this sync reports
            // failure and drops both the item and its pending operation.
            item.ProposalUpVote += 1;
            await manager.SaveLexiconItemAsync(item);
            var items = await manager.GetLexiconItemsTableAsync(true);

            Assert.False(App.Instance.IsLastSyncSuccess);
            Assert.DoesNotContain(items, i => i.Id == item.Id);
            Assert.DoesNotContain(item.Id, await manager.GetPendingOperationsAsync());
        }
    }
}
