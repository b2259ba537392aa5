/*
 * Exercises QUAVITO's local store and settings: Database.CheckDatabase builds or validates the
 * schema and seeds settings, MyItemDatabase saves, queries and deletes PropItem rows, and
 * AppSettings' collection properties are checked for their default, merge and removal rules. Each
 * test starts from Host.UseQuavito, and the item tests call CheckDatabase before any save so the
 * tables exist. Titles carry a fresh Guid so rows left in the same store by earlier runs cannot
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using Xunit;

namespace WelsaLin.Com.Tests
{
    public class QuavitoDataTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this setup runs before each one.
        /// </summary>
        public QuavitoDataTests() => Host.UseQuavito();

        [Fact]
        public async Task CheckDatabase_SeedsSettingsAndListsTables()
        {
            var info = await Database.CheckDatabase(true);

            Assert.True(info.IsDbValid);
            Assert.Contains("DbSettingItem", info.Tables.Keys);
            Assert.Contains(await DatabaseSettings.Instance.GetAllItemsAsync(), s => s.Key == "SchemaVersion");
        }

        [Fact]
        public async Task MyItemDatabase_SavesUpdatesAndDeletes()
        {
            await Database.CheckDatabase();
            var item = new PropItem { ProposalType = "lexicon", ProposalTitle = "bishaan-" + Guid.NewGuid(), ProposalEntry = "water" };

            // A new item has no DbId, so this save is expected to insert and return a positive
            // key; the second save, with DbId set, must update that row and return the same key.
            int id = await MyItemDatabase.Instance.SaveItemAsync(item);
            Assert.True(id > 0);
            item.DbId = id;
            item.IsSubmitted = true;
            Assert.Equal(id, await MyItemDatabase.Instance.SaveItemAsync(item));

            var stored = await MyItemDatabase.Instance.GetItemByIdAsync(id);
            Assert.Equal("water", stored.ProposalEntry);
            // Setting IsSubmitted before the update is what moves the row from the false listing
            // to the true one.
            Assert.Contains(await MyItemDatabase.Instance.GetItemsSubmittedAsync(true), i => i.DbId == id);
            Assert.DoesNotContain(await MyItemDatabase.Instance.GetItemsSubmittedAsync(false), i => i.DbId == id);

            Assert.Equal(1, await MyItemDatabase.Instance.DeleteItemAsync(stored));
            Assert.Null(await MyItemDatabase.Instance.GetItemByIdAsync(id));
        }

        [Fact]
        public async Task MyItemDatabase_HidesDemoRowsFromOrdinaryQueries()
        {
            await Database.CheckDatabase();
            string title = "demo-" + Guid.NewGuid();
            // The Demo flag is expected to keep the row out of title and full listings, and only
            // GetDemoItemsAsync returns it.
            await MyItemDatabase.Instance.SaveItemAsync(new PropItem { ProposalType = "lexicon", ProposalTitle = title, DataFlags = (int)DataIs.Demo });

            Assert.Empty(await MyItemDatabase.Instance.GetItemByTitleAsync(title));
            Assert.DoesNotContain(await MyItemDatabase.Instance.GetAllItemsAsync(), i => i.ProposalTitle == title);
            Assert.Contains(await MyItemDatabase.Instance.GetDemoItemsAsync(), i => i.ProposalTitle == title);
        }

        [Fact]
        public void SubscribedTags_DefaultsToLexiconAndRoundTrips()
        {
            // Null falls back to the single default tag, while an empty set is kept as empty, so
            // null and empty are not the same.
            AppSettings.SubscribedTags = null;
            Assert.Equal(new[] { "Lexicon" }, AppSettings.SubscribedTags);

            AppSettings.SubscribedTags = new HashSet<string> { "Grammar", "Question" };
            Assert.True(AppSettings.SubscribedTags.SetEquals(new[] { "Grammar", "Question" }));

            AppSettings.SubscribedTags = new HashSet<string>();
            Assert.Empty(AppSettings.SubscribedTags);
        }

        [Fact]
        public void FavoriteEntries_MergesOnSetAndDashRemoves()
        {
            AppSettings.FavoriteEntries = new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" };
            // Setting merges into the stored entries instead of replacing them: "a" survives from
            // the first set, "c" is added, and the value "-" removes "b".
            AppSettings.FavoriteEntries = new Dictionary<string, string> { ["b"] = "-", ["c"] = "3" };

            var stored = AppSettings.FavoriteEntries;
            Assert.Equal("1", stored["a"]);
            Assert.Equal("3", stored["c"]);
            Assert.False(stored.ContainsKey("b"));
        }
    }
}
