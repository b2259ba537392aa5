// Stand-in for Microsoft.WindowsAzure.MobileServices.MobileServiceClient (Azure Mobile Apps client):
// talks to the backend replacement of this machine (MobileServiceBackend) for the application URL it
// is given. Not a port of the client.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Azure.Mobile.Client;
using Microsoft.WindowsAzure.MobileServices.Eventing;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient
    {
        internal MobileServiceBackend Backend { get; }

        /// <summary>The handlers are accepted as the client takes them; no HTTP is made.</summary>
        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            MobileAppUri = new Uri(mobileAppUri);
            Backend = new MobileServiceBackend(MobileAppUri);
            EventManager = new MobileServiceEventManager();
            SyncContext = new MobileServiceSyncContext(this);
        }

        internal Uri MobileAppUri { get; }

        public IMobileServiceSyncContext SyncContext { get; }

        public IMobileServiceEventManager EventManager { get; }

        /// <summary>The server table named after the type.</summary>
        public IMobileServiceTable<T> GetTable<T>() => new MobileServiceTable<T>(this, typeof(T).Name);

        /// <summary>The table of the local store named after the type.</summary>
        public IMobileServiceSyncTable<T> GetSyncTable<T>() => new MobileServiceSyncTable<T>((MobileServiceSyncContext)SyncContext, typeof(T).Name);

        public Task<JToken> InvokeApiAsync(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters) =>
            Task.Run(() => Backend.InvokeApi(apiName, body, method, parameters));

        public Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider, JObject token) =>
            Task.Run(() => Backend.Login(provider, token));
    }

    public enum MobileServiceAuthenticationProvider
    {
        Google
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }

        public string MobileServiceAuthenticationToken { get; set; }
    }

    /// <summary>What the client throws when the service answers with an error status.</summary>
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request, HttpResponseMessage response)
            : base($"{message} ({(int)response.StatusCode} {response.StatusCode})")
        {
        }

        /// <summary>The server's copy of the item, when it answered with one.</summary>
        internal JObject Value { get; set; }
    }
}
