// Stand-in for the Azure Mobile Apps client's offline sync (Microsoft.WindowsAzure.MobileServices.Sync:
// the sync context, sync tables, the operation queue, push and pull, push errors): local writes go to
// the local store and to its __operations queue; a push replays the queue on the backend replacement,
// a pull copies the server rows into the local store. Not a port of the client.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Azure.Mobile.Client;
using Microsoft.WindowsAzure.MobileServices.Eventing;
using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    /// <summary>Which changes to the local store raise a StoreOperationCompletedEvent.</summary>
    [Flags]
    public enum StoreTrackingOptions
    {
        NotifyLocalOperations = 1,
        NotifyLocalConflictResolutionOperations = 2,
        NotifyServerPullOperations = 4,
        NotifyServerPushOperations = 8,
        NotifyLocalAndServerOperations = 15
    }

    public enum MobileServiceTableOperationKind
    {
        Insert,
        Update,
        Delete
    }

    public interface IMobileServiceLocalStore
    {
        Task<JToken> ReadAsync(MobileServiceTableQueryDescription query);
    }

    public interface IMobileServiceSyncContext
    {
        IMobileServiceLocalStore Store { get; }

        Task InitializeAsync(IMobileServiceLocalStore store, StoreTrackingOptions trackingOptions);

        /// <summary>Sends every queued local change to the server.</summary>
        Task PushAsync();
    }

    public interface IMobileServiceSyncTable<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();

        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);

        /// <summary>
        /// Copies the server rows the query selects into the local store, pushing queued changes of the
        /// table first. With a query id only rows updated since the last pull of that id are fetched.
        /// </summary>
        Task PullAsync(string queryId, IMobileServiceTableQuery<T> query);
    }

    public class MobileServicePushCompletionResult
    {
        internal MobileServicePushCompletionResult(IList<MobileServiceTableOperationError> errors)
        {
            Errors = new ReadOnlyCollection<MobileServiceTableOperationError>(errors);
        }

        public ReadOnlyCollection<MobileServiceTableOperationError> Errors { get; }
    }

    public class MobileServicePushFailedException : Exception
    {
        public MobileServicePushFailedException(MobileServicePushCompletionResult pushResult, Exception innerException)
            : base("Push operation has failed. See the PushResult for details.", innerException)
        {
            PushResult = pushResult;
        }

        public MobileServicePushCompletionResult PushResult { get; }
    }

    /// <summary>A queued operation the server refused; it stays queued until cancelled.</summary>
    public class MobileServiceTableOperationError
    {
        readonly MobileServiceSyncContext context;
        readonly string operationId;

        internal MobileServiceTableOperationError(MobileServiceSyncContext context, JObject operation, JObject result)
        {
            this.context = context;
            operationId = (string)operation["id"];
            OperationKind = (MobileServiceTableOperationKind)(long)operation["kind"];
            TableName = (string)operation["tableName"];
            ItemId = (string)operation["itemId"];
            Result = result;
        }

        public MobileServiceTableOperationKind OperationKind { get; }

        internal string TableName { get; }

        internal string ItemId { get; }

        /// <summary>The server's copy of the item, when it answered with one.</summary>
        public JObject Result { get; }

        /// <summary>Drops the operation and keeps the given item in the local store.</summary>
        public Task CancelAndUpdateItemAsync(JObject item) => context.Cancel(this, operationId, item);

        /// <summary>Drops the operation and the local change: the item leaves the local store.</summary>
        public Task CancelAndDiscardItemAsync() => context.Cancel(this, operationId, null);
    }

    internal class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        const string Operations = MobileServiceSQLiteStore.OperationsTable;

        readonly object gate = new object();
        readonly MobileServiceClient client;
        MobileServiceSQLiteStore store;
        StoreTrackingOptions tracking;

        public MobileServiceSyncContext(MobileServiceClient client)
        {
            this.client = client;
        }

        public IMobileServiceLocalStore Store => store;

        internal MobileServiceSQLiteStore LocalStore => store ?? throw new InvalidOperationException("SyncContext is not yet initialized.");

        public Task InitializeAsync(IMobileServiceLocalStore store, StoreTrackingOptions trackingOptions)
        {
            // Any other IMobileServiceLocalStore fails this cast with InvalidCastException,
            // whereas the real context accepts any local store.
            var sqliteStore = (MobileServiceSQLiteStore)store;
            sqliteStore.Initialize();
            tracking = trackingOptions;
            this.store = sqliteStore;
            return Task.CompletedTask;
        }

        void Completed(StoreOperationSource source)
        {
            var wanted = source == StoreOperationSource.Local ? StoreTrackingOptions.NotifyLocalOperations
                : source == StoreOperationSource.LocalConflictResolution ? StoreTrackingOptions.NotifyLocalConflictResolutionOperations
                : source == StoreOperationSource.ServerPull ? StoreTrackingOptions.NotifyServerPullOperations
                : StoreTrackingOptions.NotifyServerPushOperations;
            if ((tracking & wanted) != 0)
                ((MobileServiceEventManager)client.EventManager).Publish(new StoreOperationCompletedEvent(new StoreOperation(source)));
        }

        List<JObject> Queue() => LocalStore.Read(Operations).OrderBy(o => (long)o["sequence"]).ToList();

        JObject Pending(string table, string id) =>
            Queue().FirstOrDefault(o => (string)o["tableName"] == table && (string)o["itemId"] == id);

        /// <summary>
        /// A local change: the store is written and the queue gets the operation, merged with one already
        /// queued for the item (insert then update stays an insert, insert then delete leaves nothing to
        /// send, update then delete becomes a delete).
        /// </summary>
        internal void Write(string table, MobileServiceTableOperationKind kind, JObject item)
        {
            var id = MobileServiceBackend.IdOf(item);
            lock (gate)
            {
                var local = LocalStore;
                if (kind == MobileServiceTableOperationKind.Insert && local.Lookup(table, id) != null)
                    throw new InvalidOperationException("An item with the same id already exists in the local store.");
                var pending = Pending(table, id);
                var pendingKind = pending == null ? (MobileServiceTableOperationKind?)null : (MobileServiceTableOperationKind)(long)pending["kind"];
                if (pendingKind == MobileServiceTableOperationKind.Delete)
                    throw new InvalidOperationException("A delete operation on the item is already in the queue.");
                if (pending == null)
                {
                    var queue = Queue();
                    local.Upsert(Operations, new JObject
                    {
                        ["id"] = Guid.NewGuid().ToString(), ["kind"] = (int)kind, ["state"] = 0, ["tableName"] = table, ["itemId"] = id,
                        ["item"] = kind == MobileServiceTableOperationKind.Delete ? item.ToString(Formatting.None) : null,
                        ["sequence"] = queue.Count == 0 ? 0 : (long)queue.Last()["sequence"] + 1,
                    });
                }
                else if (kind == MobileServiceTableOperationKind.Delete && pendingKind == MobileServiceTableOperationKind.Insert)
                {
                    local.Delete(Operations, (string)pending["id"]);
                }
                else if (kind == MobileServiceTableOperationKind.Delete)
                {
                    pending["kind"] = (int)kind;
                    pending["item"] = item.ToString(Formatting.None);
                    local.Upsert(Operations, pending);
                }

                if (kind == MobileServiceTableOperationKind.Delete)
                    local.Delete(table, id);
                else
                    local.Upsert(table, item);
                Completed(StoreOperationSource.Local);
            }
        }

        public Task PushAsync() => Task.Run(Push);

        void Push()
        {
            var errors = new List<MobileServiceTableOperationError>();
            lock (gate)
            {
                var local = LocalStore;
                foreach (var operation in Queue())
                {
                    string table = (string)operation["tableName"], id = (string)operation["itemId"];
                    try
                    {
                        JObject result = null;
                        switch ((MobileServiceTableOperationKind)(long)operation["kind"])
                        {
                            case MobileServiceTableOperationKind.Insert:
                                result = client.Backend.Insert(table, local.Lookup(table, id));
                                break;
                            case MobileServiceTableOperationKind.Update:
                                result = client.Backend.Update(table, local.Lookup(table, id));
                                break;
                            case MobileServiceTableOperationKind.Delete:
                                client.Backend.Delete(table, id);
                                break;
                        }
                        local.Delete(Operations, (string)operation["id"]);
                        if (result != null)
                        {
                            local.Upsert(table, result);
                            Completed(StoreOperationSource.ServerPush);
                        }
                    }
                    catch (MobileServiceInvalidOperationException e)
                    {
                        errors.Add(new MobileServiceTableOperationError(this, operation, e.Value));
                    }
                }
            }
            if (errors.Count > 0)
                throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors), null);
        }

        internal async Task Pull<T>(string table, string queryId, MobileServiceTableQuery<T> query)
        {
            if (LocalStore.Read(Operations).Any(o => (string)o["tableName"] == table))
                await PushAsync();
            await Task.Run(() =>
            {
                lock (gate)
                {
                    var local = LocalStore;
                    // An incremental pull (with a query id) is not checked for an ordering in the
                    // query, which the real client rejects with ArgumentException.
                    var tokenId = $"deltaToken|{table}|{queryId}";
                    var token = queryId == null ? null : (DateTimeOffset?)local.Lookup(MobileServiceSQLiteStore.ConfigTable, tokenId)?["value"];
                    var rows = client.Backend.Read(table).Where(r => token == null || UpdatedAt(r) >= token).OrderBy(UpdatedAt).ToList();
                    foreach (var item in query.Apply(rows).Select(i => JObject.FromObject(i)))
                    {
                        if (Pending(table, MobileServiceBackend.IdOf(item)) != null)
                            continue;
                        local.Upsert(table, item);
                        Completed(StoreOperationSource.ServerPull);
                    }
                    if (queryId != null && rows.Count > 0)
                        local.Upsert(MobileServiceSQLiteStore.ConfigTable, new JObject { ["id"] = tokenId, ["value"] = UpdatedAt(rows.Last()).ToString("o") });
                }
            });
        }

        static DateTimeOffset UpdatedAt(JObject row) => (DateTimeOffset?)row[MobileServiceBackend.Name(row, "updatedAt")] ?? DateTimeOffset.MinValue;

        internal Task Cancel(MobileServiceTableOperationError error, string operationId, JObject item)
        {
            lock (gate)
            {
                LocalStore.Delete(Operations, operationId);
                if (item != null)
                    LocalStore.Upsert(error.TableName, item);
                else
                    LocalStore.Delete(error.TableName, error.ItemId);
                Completed(StoreOperationSource.LocalConflictResolution);
            }
            return Task.CompletedTask;
        }
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        readonly MobileServiceSyncContext context;
        readonly string tableName;

        public MobileServiceSyncTable(MobileServiceSyncContext context, string tableName)
        {
            this.context = context;
            this.tableName = tableName;
        }

        public IMobileServiceTableQuery<T> CreateQuery() =>
            new MobileServiceTableQuery<T>(() => Task.FromResult<IEnumerable<JObject>>(context.LocalStore.Read(tableName)));

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => CreateQuery().Where(predicate);

        /// <summary>An item without an id gets a new one, as the client gives it.</summary>
        public Task InsertAsync(T instance)
        {
            var item = JObject.FromObject(instance);
            if (string.IsNullOrEmpty(MobileServiceBackend.IdOf(item)))
                item[MobileServiceBackend.Name(item, "id")] = Guid.NewGuid().ToString();
            context.Write(tableName, MobileServiceTableOperationKind.Insert, item);
            JsonSerializer.CreateDefault().Populate(item.CreateReader(), instance);
            return Task.CompletedTask;
        }

        public Task UpdateAsync(T instance) => Write(MobileServiceTableOperationKind.Update, instance);

        public Task DeleteAsync(T instance) => Write(MobileServiceTableOperationKind.Delete, instance);

        Task Write(MobileServiceTableOperationKind kind, T instance)
        {
            var item = JObject.FromObject(instance);
            if (string.IsNullOrEmpty(MobileServiceBackend.IdOf(item)))
                throw new ArgumentException("The item has no id.", nameof(instance));
            context.Write(tableName, kind, item);
            return Task.CompletedTask;
        }

        public Task PullAsync(string queryId, IMobileServiceTableQuery<T> query) =>
            context.Pull(tableName, queryId, (MobileServiceTableQuery<T>)query);
    }
}
