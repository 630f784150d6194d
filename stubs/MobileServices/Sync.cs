// Stand-in for the Azure Mobile Services offline sync: tables kept in the local store, with the inserts and
// updates queued until they are pushed to the service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncContext
    {
        bool IsInitialized { get; }

        Task InitializeAsync(MobileServiceSQLiteStore store);

        Task PushAsync();
    }

    public interface IMobileServiceSyncTable<T>
    {
        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task<IEnumerable<T>> ReadAsync();

        Task<List<T>> ToListAsync();

        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        Task PullAsync();

        Task PurgeAsync();
    }

    internal class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        private readonly MobileServiceClient client;
        private readonly TaskCompletionSource<MobileServiceSQLiteStore> store = new TaskCompletionSource<MobileServiceSQLiteStore>();

        public MobileServiceSyncContext(MobileServiceClient client)
        {
            this.client = client;
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Completes once InitializeAsync has; sync-table calls made before wait for it.
        /// </summary>
        internal Task<MobileServiceSQLiteStore> Store => store.Task;

        public async Task InitializeAsync(MobileServiceSQLiteStore store)
        {
            await store.InitializeAsync();
            IsInitialized = true;
            this.store.SetResult(store);
        }

        /// <summary>
        /// Sends the pending inserts (POST) and updates (PATCH) in the order they were made.
        /// </summary>
        public async Task PushAsync()
        {
            var store = await Store;
            foreach (var (sequence, table, id, kind) in await store.ReadOperationsAsync())
            {
                var json = await store.ReadItemAsync(table, id);
                // The service's reply is dropped, so server-set values never reach the local copy,
                // while the Mobile Services SDK writes the pushed item's result back to the store.
                if (kind == "insert")
                    await client.SendAsync(HttpMethod.Post, $"tables/{table}", json);
                else
                    await client.SendAsync(HttpMethod.Patch, $"tables/{table}/{Uri.EscapeDataString(id)}", json);
                await store.DeleteOperationAsync(sequence);
            }
        }
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceClient client;
        private readonly MobileServiceSyncContext context;
        private readonly string name = typeof(T).Name;

        public MobileServiceSyncTable(MobileServiceClient client, MobileServiceSyncContext context)
        {
            this.client = client;
            this.context = context;
        }

        /// <summary>
        /// An item with no Id gets a new GUID, written back to the instance.
        /// </summary>
        public async Task InsertAsync(T instance)
        {
            var item = JObject.FromObject(instance);
            if (string.IsNullOrEmpty((string)item["Id"]))
            {
                item["Id"] = Guid.NewGuid().ToString();
                JsonConvert.PopulateObject(item.ToString(), instance);
            }
            await WriteAsync(item, "insert");
        }

        public Task UpdateAsync(T instance) => WriteAsync(JObject.FromObject(instance), "update");

        private async Task WriteAsync(JObject item, string operation)
        {
            // A write made before InitializeAsync waits here, while the Mobile Services SDK throws
            // InvalidOperationException.
            var store = await context.Store;
            await store.UpsertAsync(name, ((string)item["Id"], item.ToString()));
            await store.EnqueueAsync(name, (string)item["Id"], operation);
        }

        public async Task<IEnumerable<T>> ReadAsync()
            => (await (await context.Store).ReadAsync(name)).Select(JsonConvert.DeserializeObject<T>).ToList();

        public async Task<List<T>> ToListAsync() => (await ReadAsync()).ToList();

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => new Query(this, predicate.Compile());

        /// <summary>
        /// Reads the service's table and keeps each item locally, replacing the local copy, in one transaction.
        /// </summary>
        public async Task PullAsync()
        {
            // Pending operations are not pushed first, as the Mobile Services SDK does on pull, so
            // a pulled item replaces a local change that is still queued.
            var items = await client.SendAsync(HttpMethod.Get, $"tables/{name}");
            var store = await context.Store;
            await store.UpsertAsync(name, items.Select(item => ((string)item["Id"], item.ToString(Formatting.None))).ToArray());
        }

        /// <summary>
        /// Items are purged even while their operations are queued, while the Mobile Services SDK
        /// throws unless the purge is forced.
        /// </summary>
        public async Task PurgeAsync() => await (await context.Store).PurgeAsync(name);

        private class Query : IMobileServiceTableQuery<T>
        {
            private readonly MobileServiceSyncTable<T> table;
            private readonly Func<T, bool> predicate;

            public Query(MobileServiceSyncTable<T> table, Func<T, bool> predicate)
            {
                this.table = table;
                this.predicate = predicate;
            }

            public async Task<List<T>> ToListAsync() => (await table.ReadAsync()).Where(predicate).ToList();
        }
    }
}
