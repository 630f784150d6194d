// Stand-in for the Azure Mobile Services client: HTTP to the service's /tables/{TypeName}, every request with
// the header X-ZUMO-APPLICATION, through the handlers given to the constructor.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.UI.Xaml.Data;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Marks the member that holds the service's system property __updatedAt.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UpdatedAtAttribute : Attribute
    {
    }

    public interface IMobileServiceClient
    {
        Uri ApplicationUri { get; }

        string ApplicationKey { get; }

        IMobileServiceSyncContext SyncContext { get; }

        IMobileServiceTable<T> GetTable<T>();

        IMobileServiceSyncTable<T> GetSyncTable<T>();
    }

    public class MobileServiceClient : IMobileServiceClient
    {
        private readonly HttpClient http;

        public MobileServiceClient(string applicationUrl, string applicationKey, params HttpMessageHandler[] handlers)
        {
            ApplicationUri = new Uri(applicationUrl);
            ApplicationKey = applicationKey;
            HttpMessageHandler pipeline = new HttpClientHandler();
            // Every handler is cast to DelegatingHandler, so a plain HttpMessageHandler throws
            // InvalidCastException here even as the last one, while the Mobile Services client
            // accepts it there as the end of the pipeline.
            foreach (var handler in handlers.Reverse().Cast<DelegatingHandler>())
            {
                handler.InnerHandler = pipeline;
                pipeline = handler;
            }
            http = new HttpClient(pipeline) { BaseAddress = ApplicationUri };
            http.DefaultRequestHeaders.Add("X-ZUMO-APPLICATION", applicationKey);
            SyncContext = new MobileServiceSyncContext(this);
        }

        public Uri ApplicationUri { get; }

        public string ApplicationKey { get; }

        public IMobileServiceSyncContext SyncContext { get; }

        /// <summary>
        /// The table here is always named after the type, while the Mobile Services client uses a
        /// name given by a DataTable attribute.
        /// </summary>
        public IMobileServiceTable<T> GetTable<T>() => new MobileServiceTable<T>(this);

        public IMobileServiceSyncTable<T> GetSyncTable<T>() => new MobileServiceSyncTable<T>(this, (MobileServiceSyncContext)SyncContext);

        internal async Task<JToken> SendAsync(HttpMethod method, string relativeUri, string json = null)
        {
            var request = new HttpRequestMessage(method, relativeUri);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await http.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            // A failed status throws HttpRequestException here, while the Mobile Services client
            // throws MobileServiceInvalidOperationException.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{method} {relativeUri}: {(int)response.StatusCode} {body}", null, response.StatusCode);
            return body.Length == 0 ? null : JToken.Parse(body);
        }
    }

    public interface IMobileServiceTable<T>
    {
        Task DeleteAsync(T instance);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
    }

    public interface IMobileServiceTableQuery<T>
    {
        Task<List<T>> ToListAsync();
    }

    internal class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        private readonly MobileServiceClient client;

        public MobileServiceTable(MobileServiceClient client)
        {
            this.client = client;
        }

        public Task DeleteAsync(T instance)
            => client.SendAsync(HttpMethod.Delete, $"tables/{typeof(T).Name}/{Uri.EscapeDataString((string)JObject.FromObject(instance)["Id"])}");

        /// <summary>
        /// A member marked [UpdatedAt] is queried as the system property __updatedAt.
        /// </summary>
        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var member = ((MemberExpression)keySelector.Body).Member;
            var field = member.IsDefined(typeof(UpdatedAtAttribute)) ? "__updatedAt" : member.Name;
            return new MobileServiceTableQuery<T>(client, $"tables/{typeof(T).Name}?$orderby={Uri.EscapeDataString(field + " desc")}");
        }
    }

    internal class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        private readonly MobileServiceClient client;
        private readonly string uri;

        public MobileServiceTableQuery(MobileServiceClient client, string uri)
        {
            this.client = client;
            this.uri = uri;
        }

        public async Task<List<T>> ReadAsync(string options) => (await client.SendAsync(HttpMethod.Get, uri + options)).ToObject<List<T>>();

        public Task<List<T>> ToListAsync() => ReadAsync(string.Empty);
    }

    /// <summary>
    /// Loads the query's items a page at a time, as a list bound to it asks.
    /// </summary>
    public class MobileServiceIncrementalLoadingCollection<T> : ObservableCollection<T>, ISupportIncrementalLoading
    {
        private readonly MobileServiceTableQuery<T> query;

        internal MobileServiceIncrementalLoadingCollection(MobileServiceTableQuery<T> query)
        {
            this.query = query;
        }

        public bool HasMoreItems { get; private set; } = true;

        public async Task<LoadMoreItemsResult> LoadMoreItemsAsync(uint count)
        {
            var items = await query.ReadAsync($"&$skip={Count}&$top={count}");
            foreach (var item in items)
                Add(item);
            HasMoreItems = items.Count == count;
            return new LoadMoreItemsResult { Count = (uint)items.Count };
        }
    }

    public static class MobileServiceTableQueryExtensions
    {
        public static MobileServiceIncrementalLoadingCollection<T> ToIncrementalLoadingCollection<T>(this IMobileServiceTableQuery<T> query)
            => new MobileServiceIncrementalLoadingCollection<T>((MobileServiceTableQuery<T>)query);
    }
}
