/*
 * Wraps an Azure Mobile Apps client for three tables: a lexicon of PropItem rows kept in a local
 * SQLite sync store, and member and message tables queried directly on the server. One shared
 * instance, DefaultManager, is built with the type; its constructor creates the client, defines
 * the local store and starts that store's initialization without waiting for it. Lexicon reads and
 * writes go to the local sync table, and SynchronizeLexiconAsync pulls server rows and then pushes
 * queued local changes. Submitting stamps items with the user's nickname and hashed e-mail, saves
 * them, copies them into MyItemDatabase and then syncs. Most methods catch their exceptions and
 * return an empty list, null, false or zero instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Plugin.GoogleClient.Shared;

using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;
using static WelsaLin.Com.QUAVITO.Constants.CONSTANT;
using static WelsaLin.Com.QUAVITO.Extensions.QuavitoExtensions;
using static WelsaLin.Com.QUAVITO.Settings.AppSettings;
using static WelsaLin.Com.QUAVITO.Strings.AppStrings;

using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Models;

namespace WelsaLin.Com.QUAVITO.CloudData
{
    /// <summary>
    /// Callers reach it through DefaultManager, since the constructor is private.
    /// </summary>
    public class CloudLexiconManager
    {
        /// <summary>
        /// File name of the SQLite sync store, built from the app name plus ".sync.db".
        /// </summary>
        private readonly string offlineDbPath = $"{AppInfo.Name}.sync.db";
        /// <summary>
        /// Time of the last ServerPull store event. It starts when the type is initialized, so pull
        /// events in the first 60 seconds after startup never set the pull flag.
        /// </summary>
        private static DateTime pullTimeFilter = DateTime.UtcNow;
        /// <summary>
        /// Built once, with the type's static fields, so the client and its store are shared by
        /// every caller.
        /// </summary>
        public static CloudLexiconManager DefaultManager { get; private set; } = new CloudLexiconManager();

        /// <summary>
        /// Local table: writes land in SQLite and are queued as pending operations until a push
        /// sends them.
        /// </summary>
        private IMobileServiceSyncTable<PropItem> localLexiconTable;
        /// <summary>
        /// Server tables call the service directly and bypass the local store and its queue.
        /// </summary>
        private IMobileServiceTable<PropItem> serverLexiconTable;
        private IMobileServiceTable<Member> serverMemberTable;
        private IMobileServiceTable<Message> serverMessageTable;
        /// <summary>
        /// Task of the sync context's initialization. ReadStoreAsync awaits it, so a faulted
        /// initialization makes every raw read throw the same error.
        /// </summary>
        private Task storeInitialization;

        public MobileServiceClient CurrentClient { get; private set; }
        /// <summary>
        /// Every branch that tests this property takes its local-store path while it returns true.
        /// </summary>
        public bool IsOfflineEnabled => true; // Offline Sync support

        private CloudLexiconManager()
        {
            // UWP uses the client's default handler; other platforms pass an HttpClientHandler
            // with automatic decompression turned off.
            if (DeviceInfo.Platform == DevicePlatform.UWP)
            {
                CurrentClient = new MobileServiceClient(ApplicationURL);
            }
            else
            {
                CurrentClient = new MobileServiceClient(ApplicationURL,
                new HttpMessageHandler[]
                {
                    new HttpClientHandler
                    {
                        AutomaticDecompression = System.Net.DecompressionMethods.None
                    }
                });
            }

            // Only PropItem is defined in the store, so only the lexicon can be read or written
            // offline.
            var store = new MobileServiceSQLiteStore(offlineDbPath);
            store.DefineTable<PropItem>();

            // Initialization is not awaited here; every raw store read (ReadStoreAsync) awaits it first.
            storeInitialization = CurrentClient.SyncContext.InitializeAsync(store, StoreTrackingOptions.NotifyLocalAndServerOperations);
            // The returned subscription is discarded, so the handler stays attached for the
            // lifetime of the client.
            _ = CurrentClient.EventManager.Subscribe<StoreOperationCompletedEvent>(LocalStoreOperationEventHandler);

            localLexiconTable = CurrentClient.GetSyncTable<PropItem>();
            serverLexiconTable = CurrentClient.GetTable<PropItem>();
            serverMemberTable = CurrentClient.GetTable<Member>();
            serverMessageTable = CurrentClient.GetTable<Message>();
        }
        /// <summary>
        /// Reacts only to operations whose source is a server pull, and raises
        /// App.IsServerPullSyncDetected at most once per burst. Other operation sources are
        /// ignored. The flag is only set here, never cleared.
        /// </summary>
        public void LocalStoreOperationEventHandler(StoreOperationCompletedEvent e)
        {
            StoreOperation operation = e.Operation;
            if (operation.Source == StoreOperationSource.ServerPull)
            {
                // It seems that we could get triggered thrice at a time during a pull, so make sure we filter it!
                double delta = DateTime.UtcNow.Subtract(pullTimeFilter).TotalSeconds;
                // Example: after a quiet minute, pull events at 0, 0.2 and 0.4 seconds give deltas
                // above 60, then about 0.2 and 0.2, so only the first sets the flag. Each event
                // resets the timer, so steady pulls under 60 seconds apart never set it again.
                if (delta > 60)
                {
                    App.IsServerPullSyncDetected = true;
                }
                // Updated on every pull event, not only on the one that set the flag.
                pullTimeFilter = DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Maps each distinct ProposalEntry to one display string, "entry =&gt; solution|id", taken
        /// from the first store row with that entry. Example: entry "abc", solution "xyz", id "7"
        /// gives "abc =&gt; xyz|7". Any failure, including a null ProposalEntry that ToDictionary
        /// rejects as a key, yields an empty dictionary.
        /// </summary>
        public async Task<Dictionary<string, string>> GetDictionaryEntriesAsync()
        {
            try
            {
                // The raw store JSON is turned back into text and deserialized into PropItem.
                // Unlike GetLexiconItemsTableAsync, this read neither drops rows flagged IsDeleted
                // nor sorts them.
                List<PropItem> storeItems = JsonConvert.DeserializeObject<List<PropItem>>((await ReadStoreAsync("PropItem")).ToString());
                Dictionary<string, string> entries = storeItems
                    .GroupBy(x => x.ProposalEntry)
                    .ToDictionary(g => g.Key, g => $"{g.Key} => {g.First().ProposedSolution}|{g.First().Id}");

                return entries;
            }
            catch (Exception)
            {

            }
            return new Dictionary<string, string>();
        }
        /// <summary>
        /// Returns every local PropItem row from the raw store read, with no filter and no
        /// ordering; any error gives an empty list.
        /// </summary>
        public async Task<List<PropItem>> GetLocalSyncLexiconAsync()
        {
            var localItems = new List<PropItem>();
            try
            {
                return JsonConvert.DeserializeObject<List<PropItem>>((await ReadStoreAsync("PropItem")).ToString());
            }
            catch (Exception)
            { }
            return localItems;
        }
        /// <summary>
        /// With isSyncingData, runs a full pull and push first. That sync catches its own errors,
        /// so a failed sync still returns the local rows. The rows come without those flagged
        /// IsDeleted, newest SubmittedAt first.
        /// </summary>
        public async Task<List<PropItem>> GetLexiconItemsTableAsync(bool isSyncingData = false)
        {
            try
            {
                if (IsOfflineEnabled)
                {
                    if (isSyncingData)
                    {
                        await SynchronizeLexiconAsync();
                    }
                    return await localLexiconTable.Where(item => !item.IsDeleted).OrderByDescending(d => d.SubmittedAt).ToListAsync();
                }
                else
                {
                    return await serverLexiconTable.Where(item => !item.IsDeleted).OrderByDescending(d => d.SubmittedAt).ToListAsync();
                }

            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
            return new List<PropItem>();
        }
        /// <summary>
        /// The local lookup matches EntryGuid, the server lookup matches Id. It returns null when
        /// nothing matches or the query throws.
        /// </summary>
        public async Task<PropItem> GetLexiconItemByGuidAsync(string guid)
        {
            try
            {
                if (IsOfflineEnabled)
                {
                    return (await localLexiconTable.Where(item => item.EntryGuid == guid).ToEnumerableAsync()).FirstOrDefault();
                }
                else
                {
                    return (await serverLexiconTable.Where(item => item.Id == guid).ToEnumerableAsync()).FirstOrDefault();
                }

            }
            catch
            { }
            return null;
        }
        /// <summary>
        /// A null Id means a new row, so it inserts, and any other Id updates. On the local table
        /// the write is only queued; it reaches the server on the next SynchronizeLexiconAsync.
        /// </summary>
        public async Task<bool> SaveLexiconItemAsync(PropItem item)
        {
            try
            {
                if (item.Id == null)
                {
                    if (IsOfflineEnabled)
                    {
                        await localLexiconTable.InsertAsync(item);
                    }
                    else
                    {
                        await serverLexiconTable.InsertAsync(item);
                    }
                }
                else
                {
                    if (IsOfflineEnabled)
                    {
                        await localLexiconTable.UpdateAsync(item);
                    }
                    else
                    {
                        await serverLexiconTable.UpdateAsync(item);
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Locally this removes the row and queues a delete for the next push. True only when no
        /// exception was thrown.
        /// </summary>
        public async Task<bool> DeleteLexiconItemAsync(PropItem item)
        {
            try
            {
                if (IsOfflineEnabled)
                {
                    await localLexiconTable.DeleteAsync(item);
                }
                else
                {
                    await serverLexiconTable.DeleteAsync(item);
                }
                return true;

            }
            catch
            { }
            return false;
        }
        /// <summary>
        /// Pulls with the query id "PropItem", which lets the sync context pull incrementally, and
        /// then pushes all pending operations. Success sets the app's success flag, sync time and
        /// DataRefreshed. Any failure records an unsuccessful sync time.
        /// </summary>
        public async Task SynchronizeLexiconAsync()
        {
            ReadOnlyCollection<MobileServiceTableOperationError> syncErrors = null;
            try
            {
                await localLexiconTable.PullAsync("PropItem", localLexiconTable.CreateQuery());
                await CurrentClient.SyncContext.PushAsync(); // This sends all local changes to the server
                App.Instance.IsLastSyncSuccess = true;
                App.Instance.LastSyncDateTime = DateTime.UtcNow;
                App.DataRefreshed = true;
                return;
            }
            catch (MobileServicePushFailedException e) when (e.PushResult != null)
            {
                syncErrors = e.PushResult.Errors;
            }
            catch (Exception)
            {
            }

            if (syncErrors != null)
            {
                foreach (MobileServiceTableOperationError error in syncErrors)
                {
                    // An update rejected with a server copy is cancelled and the local row is
                    // replaced by that copy. Every other failed operation is cancelled and its
                    // local change discarded.
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        // These resolution calls run outside any try, so an exception from them
                        // reaches the caller and skips the failure stamp below.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        await error.CancelAndDiscardItemAsync();
                    }
                }
            }
            // Reached after any failure, including after the push errors were resolved, so the
            // state shows a failed sync even when the conflicts have been cleared.
            App.Instance.IsLastSyncSuccess = false;
            App.Instance.LastSyncDateTime = DateTime.UtcNow;
        }
        /// <summary>
        /// This returns the number of items written. See SubmitLexiconItemsAsync.
        /// </summary>
        public async Task<int> SubmitLexiconItemAsync(PropItem item, bool isOwnEdit = false, bool promptFeedback = true)
        {
            // Wraps the item in a one-element list, so the all-or-nothing check below compares the
            // saved count with 1.
            return await SubmitLexiconItemsAsync(new List<PropItem> { item }, isOwnEdit, promptFeedback);
        }
        /// <summary>
        /// Items are stamped and saved one by one. Any failure is swallowed per item. Only when
        /// every item was saved are they copied to MyItemDatabase and synced. Otherwise the user is
        /// alerted, and the items already saved stay queued for the next sync. The return value is
        /// the number of items saved.
        /// </summary>
        public async Task<int> SubmitLexiconItemsAsync(List<PropItem> items, bool isOwnEdit = false, 
            bool promptFeedback = true, string bulkUploadNickName = "")
        {
            var count = 0;
            // One timestamp shared by the whole batch, so its items sort together.
            DateTimeOffset now = DateTimeOffset.UtcNow;
            string emailHash = string.Empty, nickName = NickName;            
            // Picks the author identity. A bulk nickname takes the e-mail hash of the first local
            // row with that nickname: null when none matches, empty on error. Otherwise the
            // lower-cased UserIdEmail is hashed only when longer than 3 characters, e.g. "ab@c" is
            // hashed and "a@b" leaves the hash empty.
            if (!bulkUploadNickName.IsBlank())
            {
                emailHash = await GetEmailHashFromNickName(bulkUploadNickName);
                nickName = bulkUploadNickName;
            }
            else if (UserIdEmail.Length > 3)
            {
                emailHash = UserIdEmail.ToLower().MD5Hash();
            }

            foreach (PropItem item in items)
            {
                try
                {
                    // An own edit keeps its existing author, flags and timestamps and is only
                    // written back.
                    if (!isOwnEdit)
                    {
                        item.NickName = nickName;
                        item.Email = emailHash;
                        item.IsSubmitted = true;
                        item.SubmittedAt = now;
                        // The "yy-MM-dd HH:mm:ss.fff" text sorts in time order as a plain string
                        // while the years share a century.
                        item.SortingDateTime = now.UtcDateTime.ToString("yy-MM-dd HH:mm:ss.fff");
                    }
                    if (!IsSanitizedData(item))
                    {
                        continue;
                    }
                    // Same insert-or-update rule as SaveLexiconItemAsync.
                    if (item.Id == null)
                    {
                        if (IsOfflineEnabled)
                        {
                            await localLexiconTable.InsertAsync(item);
                        }
                        else
                        {
                            await serverLexiconTable.InsertAsync(item);
                        }
                    }
                    else
                    {
                        if (IsOfflineEnabled)
                        {
                            await localLexiconTable.UpdateAsync(item);
                        }
                        else
                        {
                            await serverLexiconTable.UpdateAsync(item);
                        }
                    }
                    // Counts only items whose write completed; a thrown write skips the count and
                    // the loop moves on.
                    count++;
                }
                catch (Exception)
                {
                }
            }
            //Push and/or sync
            if (count == items.Count)
            {
                // Runs only when every item was written; an empty list also passes (0 equals 0)
                // and goes on to a sync. Only non-own edits are copied into MyItemDatabase.
                if (!isOwnEdit)
                {
                    foreach (PropItem item in items)
                    {
                        item.IsSubmitted = true;
                        item.SubmittedAt = now;
                        item.SortingDateTime = now.UtcDateTime.ToString("yy-MM-dd HH:mm:ss.fff");
                        await MyItemDatabase.Instance.SaveItemAsync(item);
                    }

                    // The type of the first item decides the whole batch. A returned message batch
                    // stays queued in the local sync table until some later
                    // SynchronizeLexiconAsync pushes it.
                    if (items.FirstOrDefault()?.ProposalType == "message")
                    {
                        // For Message - no need to sync
                        return items.Count;
                    }
                }
                if (IsOfflineEnabled)
                {
                    await SynchronizeLexiconAsync();
                }                
            }
            else
            {
                // Needs Application.Current.MainPage to exist; the items already written stay
                // queued and are still counted in the return value.
                await Application.Current.MainPage.DisplayAlert(App.Name, FailedToSubmitAll, OK);
            }
            return count;
        }
        /// <summary>
        /// Hashes EmailAddress as stored, without lower-casing. It returns the nickname of the
        /// first local row with that hash, null when none matches, and an empty string on error.
        /// </summary>
        public async Task<string> GetNickNameByEmailAsync()
        {
            var emailMd5Hash = Settings.AppSettings.EmailAddress.MD5Hash();
            try
            {
                if (IsOfflineEnabled)
                {
                    return (await localLexiconTable.Where(item => item.Email == emailMd5Hash).ToEnumerableAsync()).FirstOrDefault()?.NickName;
                }
                else
                {
                    return await PropItemDatabase.Instance.GetNickNameByEmailAsync(emailMd5Hash);
                }
            }
            catch
            { }
            return string.Empty;
        }
        /// <summary>
        /// With isHashed the caller passes the hash itself. A null or empty email returns an empty
        /// string before any query; no match returns null.
        /// </summary>
        public async Task<string> GetNickNameByEmailAsync(string email, bool isHashed = false)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }
            string emailMd5Hash = isHashed ? email : email.MD5Hash();
            try
            {
                if (IsOfflineEnabled)
                {
                    return (await localLexiconTable.Where(item => item.Email == emailMd5Hash).ToEnumerableAsync()).FirstOrDefault()?.NickName;
                }
                else
                {
                    return (await serverLexiconTable.Where(item => item.Email == emailMd5Hash).ToEnumerableAsync()).FirstOrDefault()?.NickName;
                }
            }
            catch
            { }
            return string.Empty;
        }
        /// <summary>
        /// Nickname match is exact and case-sensitive. It returns the first matching row's e-mail
        /// hash, null when none matches, and an empty string on error.
        /// </summary>
        public async Task<string> GetEmailHashFromNickName(string nickName)
        {
            try
            {
                if (IsOfflineEnabled)
                {
                    return (await localLexiconTable.Where(item => item.NickName == nickName).ToEnumerableAsync()).FirstOrDefault()?.Email;
                }
                else
                {
                    return (await serverLexiconTable.Where(item => item.NickName == nickName).ToEnumerableAsync()).FirstOrDefault()?.Email;
                }
            }
            catch
            { }
            return string.Empty;
        }
        /// <summary>
        /// Returns the first match's e-mail hash and DataFlags, or (null, 0) when nothing matches
        /// or the query fails.
        /// </summary>
        public async Task<(string, int)> IsNickNameExistsAsync(string nickName)
        {
            try
            {
                if (IsOfflineEnabled)
                {
                    // The match ignores case; a row without a nickname never matches.
                    var result = await localLexiconTable.Where(item => item.NickName.ToLower() == nickName.ToLower()).ToListAsync();
                    if (result.Count == 0)
                    {
                        return (null, 0);
                    }

                    return (result[0].Email, result[0].DataFlags);
                }
                else
                {
                    return await PropItemDatabase.Instance.IsNickNameExistsAsync(nickName);
                }
            }
            catch (Exception)
            { }
            return (null, 0);

        }
        private bool IsSanitizedData(PropItem item)
        {
            return true;
        }
        /// <summary>
        /// Gets a silent token from the registered IAuthentication service and logs in to the
        /// service with the Google provider. A failed or null login returns before any request is
        /// made.
        /// </summary>
        public async Task GetUserInfoAsync()
        {
            var userToken = await DependencyService.Get<Contract.IAuthentication>().GetAuthTokenSilent();

            MobileServiceUser user = null;
            try
            {
                user = await CurrentClient.LoginAsync(MobileServiceAuthenticationProvider.Google, userToken);
            }
            catch (Exception)
            {
            }
            if (user == null)
            {
                return;
            }

            var authToken = user.MobileServiceAuthenticationToken;

            // Create a new HttpClient and set the Request Header with the key ZUMO-AUTH and provide the mobileServiceAuthenticationToken value.
            using var httpClient = new HttpClient();
            // The service token goes in the X-ZUMO-AUTH header of a separate HttpClient, which is
            // disposed when the method ends.
            httpClient.DefaultRequestHeaders.Add("X-ZUMO-AUTH", authToken);

            // Get a response with the 'me' info from Azure Mobile Service
            Uri uri = new Uri(ApplicationURL + "/.auth/me");

            using var response = await httpClient.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                string result = response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Reads the sync context's "__operations" table, the queue of pending local changes, as
        /// JSON text. Exceptions are not caught here.
        /// </summary>
        public async Task<string> GetPendingOperationsAsync()
        {
            return (await ReadStoreAsync("__operations")).ToString();
        }

        /// <summary>
        /// Reads a table of the sync store as raw JSON, once the store's initialization is done.
        /// </summary>
        private async Task<JToken> ReadStoreAsync(string tableName)
        {
            await storeInitialization;
            // Parsing the table name with a null query gives an unfiltered read of every row in
            // that table.
            return await CurrentClient.SyncContext.Store.ReadAsync(MobileServiceTableQueryDescription.Parse(tableName, null));
        }
        public async Task<bool> DropTable()
        {
            return false;
        }
        public async Task<int> Clean(PropItem item, string action = "like")
        {
            return 0;
        }
        #region Member
        /// <summary>
        /// Rows are ordered by the SortingDateTime string, so "newest" follows its text order. It
        /// returns null when nothing matches or a call fails.
        /// </summary>
        public async Task<Member> GetMemberByEmailAsync(string email)
        {
            try
            {
                // The server filters the member table by e-mail. Email is compared exactly, with
                // no hashing or case folding.
                return (await serverMemberTable
                    .Where(x => x.Email == email)
                    .OrderByDescending(d => d.SortingDateTime)
                    .ToEnumerableAsync())
                    .FirstOrDefault();

            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
            return null;
        }
        public async Task<Dictionary<string, Member>> GetMembersByEmailAsync()
        {
            try
            {

                // A member with several rows is keyed once, by its newest row. ToDictionary throws
                // on a null Email; the exception is caught, and the caller gets an empty dictionary.
                return (await serverMemberTable.ToEnumerableAsync())
                    .OrderByDescending(d => d.SortingDateTime)
                    .GroupBy(k => k.Email)
                    .ToDictionary(k => k.Key, v => v.First());

            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
            return new Dictionary<string, Member>();
        }
        /// <summary>
        /// Returns members not flagged IsDeleted, most recently updated first, read straight from
        /// the server.
        /// </summary>
        public async Task<List<Member>> GetMembersTableAsync(bool isSyncingData = false)
        {
            try
            {
                return await serverMemberTable.Where(item => !item.IsDeleted).OrderByDescending(d => d.UpdatedAt).ToListAsync();

            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
            return new List<Member>();
        }
        /// <summary>
        /// Server lookup by Id; null when missing or on error.
        /// </summary>
        public async Task<Member> GetMemberByGuid(string guid)
        {
            try
            {
                return (await serverMemberTable.Where(item => item.Id == guid).ToEnumerableAsync()).FirstOrDefault();

            }
            catch
            { }
            return null;
        }
        /// <summary>
        /// Builds a full Member from the Google profile and the device, stamped with one UTC time,
        /// and saves it. A null id inserts a new row and any other id replaces that row. createdAt
        /// defaults to the same time as UpdatedAt.
        /// </summary>
        public async Task<bool> UpdateMemberInfoAsync(string id, string email, GoogleUser userData, DateTimeOffset? createdAt = null)
        {
            var now = DateTime.UtcNow;
            createdAt ??= now;

            // Member email needs to be Md5 hashed
            string hashEmail = email.MD5Hash();

            // Missing given or family names become empty strings.
            string firstName = userData.GivenName ?? string.Empty;
            string lastName = userData.FamilyName ?? string.Empty;
            var member = new Member()
            {
                Id = id,
                FirstName = firstName,
                LastName = lastName,
                Email = email,
                Password = string.Empty,
                NickName = NickName,
                MemberId = hashEmail,
                UserName = userData.Name,
                UserId = userData.Id,
                PictureUrl = userData?.Picture?.ToString(),
                Country = string.Empty,
                AppVersion = App.VersionString,
                DeviceInfo = $"{App.DeviceOsAndVer}; "
                            + $"{App.DisplaySize}\" {App.DisplayRes}; {App.DeviceModel}",
                UpdatedAt = now,
                CreatedAt = createdAt,
                SortingDateTime = now.ToString("yy-MM-dd HH:mm:ss.fff"),
                UserGroup = 0,
                AccessFlags = 256
            };
            return await SaveMemberAsync(member);
        }
        /// <summary>
        /// Same null-Id insert-or-update rule as the lexicon, but straight to the server. False on
        /// any exception.
        /// </summary>
        public async Task<bool> SaveMemberAsync(Member item)
        {
            try
            {
                if (item.Id == null)
                {
                    await serverMemberTable.InsertAsync(item);
                }
                else
                {
                    await serverMemberTable.UpdateAsync(item);
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        public async Task<bool> DeleteMemberAsync(Member item)
        {
            try
            {
                await serverMemberTable.DeleteAsync(item);
                return true;

            }
            catch
            { }
            return false;
        }
        #endregion

        #region Messages
        /// <summary>
        /// Without a hash, returns only messages whose category equals the fixed constant. With a
        /// hash, it also returns those whose category equals the hash. Both are newest SubmittedAt
        /// first, and any failure gives an empty list.
        /// </summary>
        public async Task<List<Message>> GetMessagesAsync(string emailMd5Hash = "", bool isSyncingData = false)
        {
            try
            {
                if (emailMd5Hash.IsBlank())
                {
                    return await serverMessageTable.Where(item => item.MessageCategory == 
                        "D41D8CD98F00B204E9800998ECF8427E").OrderByDescending(d => d.SubmittedAt).ToListAsync();
                }

                return await serverMessageTable.Where(item => 
                        item.MessageCategory == "D41D8CD98F00B204E9800998ECF8427E" || 
                        item.MessageCategory == emailMd5Hash)
                    .OrderByDescending(d => d.SubmittedAt).ToListAsync();
            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
            return new List<Message>();
        }
        /// <summary>
        /// Server messages not flagged IsDeleted, newest SubmittedAt first.
        /// </summary>
        public async Task<List<Message>> GetMessagesTableAsync(bool isSyncingData = false)
        {
            try
            {
                return await serverMessageTable.Where(item => !item.IsDeleted).OrderByDescending(d => d.SubmittedAt).ToListAsync();

            }
            catch (MobileServiceInvalidOperationException)
            {
            }
            catch (Exception)
            {
            }
            return new List<Message>();
        }
        public async Task<Message> GetMessageByGuid(string guid)
        {
            try
            {
                return (await serverMessageTable.Where(item => item.Id == guid).ToEnumerableAsync()).FirstOrDefault();

            }
            catch
            { }
            return null;
        }
        /// <summary>
        /// Turns each PropItem into a new server Message, using the item's MemberId as the
        /// category, so GetMessagesAsync called with that hash finds it. Unlike lexicon submission,
        /// a partial failure shows no alert and starts no sync.
        /// </summary>
        public async Task<int> SubmitMessagesAsync(List<PropItem> items)
        {
            var count = 0;
            var now = DateTimeOffset.UtcNow;
            foreach (PropItem item in items)
            {
                try
                {
                    // The new Message has no Id, so SaveMessageAsync inserts it. The sender hash
                    // comes from the lower-cased UserIdEmail.
                    var message = new Message()
                    {
                        MessageGuid = Guid.NewGuid().ToString(),
                        MessageCategory = item.MemberId,
                        MessageOriginator = NickName,
                        MessageTitle = item.ProposalEntry,
                        MessageText = item.ProposedSolution,
                        Comment = item.ProposalRemarks,
                        CreatedAt = now,
                        SubmittedAt = now,
                        UserEmail = Settings.AppSettings.UserIdEmail.ToLower().MD5Hash(),
                        SortingDateTime = now.UtcDateTime.ToString("yy-MM-dd HH:mm:ss.fff")
                    };
                    // An item whose message failed to save is skipped, so it is neither marked
                    // submitted nor copied locally.
                    if (!await SaveMessageAsync(message))
                    {
                        continue;
                    }
                    count++;
                    item.IsSubmitted = true;
                    item.SubmittedAt = now;
                    item.SortingDateTime = now.UtcDateTime.ToString("yy-MM-dd HH:mm:ss.fff");
                    // Copied into MyItemDatabase only after its message was saved; the return
                    // value counts those saved messages.
                    await MyItemDatabase.Instance.SaveItemAsync(item);
                }
                catch (Exception)
                {
                }
            }

            return count;
        }
        /// <summary>
        /// Null Id inserts, otherwise updates, on the server message table; false on any exception.
        /// </summary>
        public async Task<bool> SaveMessageAsync(Message item)
        {
            try
            {
                if (item.Id == null)
                {
                    await serverMessageTable.InsertAsync(item);
                }
                else
                {
                    await serverMessageTable.UpdateAsync(item);
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Deletes straight on the server; true only when no exception was thrown.
        /// </summary>
        public async Task<bool> DeleteMessageAsync(Message item)
        {
            try
            {
                await serverMessageTable.DeleteAsync(item);
                return true;

            }
            catch
            { }
            return false;
        }
        #endregion
    }
}
