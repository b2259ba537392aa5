// Stand-in for the Azure Mobile Apps backend (the service side of the app's ApplicationURL): its
// tables are JSON files in a folder on this machine, so data outlives the process and every run
// pointed at the same URL shares it. Folder: MOBILE_SERVICE_DATA (default under the system temp
// folder), one sub-folder per application URL host and port. Also its custom API "Notification"
// and the sign-in endpoint. A URL on this machine (localhost) is answered at its port. Not a port
// of the service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Mobile.Client
{
    internal class MobileServiceBackend
    {
        static readonly object gate = new object();

        readonly string folder;

        public MobileServiceBackend(Uri applicationUri)
        {
            var root = Environment.GetEnvironmentVariable("MOBILE_SERVICE_DATA");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Path.GetTempPath(), "mobile-service-data");
            folder = Path.Combine(root, $"{applicationUri.Host}_{applicationUri.Port}");
            Directory.CreateDirectory(Path.Combine(folder, "tables"));
            if (applicationUri.IsLoopback)
                Listen(applicationUri.Port);
        }

        #region Address
        static readonly Dictionary<int, TcpListener> listeners = new Dictionary<int, TcpListener>();

        /// <summary>
        /// The service answers at its URL on this machine: connections to the port are accepted (and
        /// closed), so a reachability probe finds it. The client itself reaches the service in-process.
        /// When another process on this machine already answers there, that one is left to answer.
        /// </summary>
        static void Listen(int port)
        {
            lock (listeners)
            {
                if (listeners.ContainsKey(port))
                    return;
                var listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                }
                catch (SocketException)
                {
                    return;
                }
                listeners[port] = listener;
                Task.Run(async () =>
                {
                    while (true)
                        using (var connection = await listener.AcceptTcpClientAsync())
                        {
                        }
                });
            }
        }
        #endregion

        #region Tables
        public List<JObject> Read(string table) => WithTable(table, false, rows => rows.Select(r => (JObject)r.DeepClone()).ToList());

        /// <summary>Stores a new row; an id is assigned when none is given, createdAt/updatedAt are stamped.</summary>
        public JObject Insert(string table, JObject item)
        {
            return WithTable(table, true, rows =>
            {
                var row = (JObject)item.DeepClone();
                var idName = Name(row, "id");
                var id = (string)row[idName];
                if (string.IsNullOrEmpty(id))
                    row[idName] = id = Guid.NewGuid().ToString();
                var existing = rows.FirstOrDefault(r => IdOf(r) == id);
                if (existing != null)
                    throw Error(HttpStatusCode.Conflict, "An item with the same id already exists.", existing);
                var now = DateTimeOffset.UtcNow;
                row[Name(row, "createdAt")] = now;
                row[Name(row, "updatedAt")] = now;
                rows.Add(row);
                return (JObject)row.DeepClone();
            });
        }

        /// <summary>Merges the given fields into the stored row (as a PATCH does) and stamps updatedAt.</summary>
        public JObject Update(string table, JObject item)
        {
            return WithTable(table, true, rows =>
            {
                var id = IdOf(item);
                var row = rows.FirstOrDefault(r => IdOf(r) == id)
                    ?? throw Error(HttpStatusCode.NotFound, "The item does not exist.", null);
                foreach (var property in item.Properties())
                {
                    if (!IsName(property.Name, "createdAt"))
                        row[Name(row, property.Name)] = property.Value.DeepClone();
                }
                row[Name(row, "updatedAt")] = DateTimeOffset.UtcNow;
                return (JObject)row.DeepClone();
            });
        }

        public void Delete(string table, string id)
        {
            WithTable(table, true, rows =>
            {
                var row = rows.FirstOrDefault(r => IdOf(r) == id)
                    ?? throw Error(HttpStatusCode.NotFound, "The item does not exist.", null);
                rows.Remove(row);
                return 0;
            });
        }

        internal static string IdOf(JObject row) => (string)row[Name(row, "id")];

        internal static bool IsName(string name, string systemName) => string.Equals(name, systemName, StringComparison.OrdinalIgnoreCase);

        /// <summary>The row's own spelling of a system property ("Id" or "id"), or the system name.</summary>
        internal static string Name(JObject row, string systemName) =>
            row.Properties().FirstOrDefault(p => IsName(p.Name, systemName))?.Name ?? systemName;

        internal static MobileServiceInvalidOperationException Error(HttpStatusCode status, string message, JObject value) =>
            new MobileServiceInvalidOperationException(message, null, new HttpResponseMessage(status)) { Value = value };

        T WithTable<T>(string table, bool write, Func<List<JObject>, T> action)
        {
            var path = Path.Combine(folder, "tables", table + ".json");
            lock (gate)
            using (LockFile(path + ".lock"))
            {
                var rows = File.Exists(path) ? Parse(File.ReadAllText(path)).Children<JObject>().ToList() : new List<JObject>();
                var result = action(rows);
                if (write)
                {
                    File.WriteAllText(path + ".tmp", new JArray(rows).ToString());
                    File.Move(path + ".tmp", path, true);
                }
                return result;
            }
        }

        /// <summary>Another process may hold the table; wait for it.</summary>
        static FileStream LockFile(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 500)
                {
                    Thread.Sleep(20);
                }
            }
        }

        internal static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }
        #endregion

        #region Custom API
        public JToken InvokeApi(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters)
        {
            if (apiName == "Notification" && method == HttpMethod.Post && body is JObject message)
                return SendNotification(message);
            throw Error(HttpStatusCode.NotFound, $"The API '{apiName}' ({method}) does not exist.", null);
        }

        /// <summary>
        /// The "Notification" API: sends the template notification (title, message, params) through the
        /// Notification Hub to every registration whose tags match the target tags, and answers with the
        /// request marked as a success.
        /// </summary>
        JToken SendNotification(JObject message)
        {
            var properties = new Dictionary<string, string>
            {
                ["title"] = (string)message["TokenTitle"] ?? string.Empty,
                ["message"] = (string)message["TokenMessage"] ?? string.Empty,
                ["params"] = (string)message["TokenParams"] ?? string.Empty,
            };
            var tags = (message["TargetTags"] as JArray)?.Select(t => (string)t).ToArray();
            int sent = NotificationHubService.Send(properties, tags);

            var answer = (JObject)message.DeepClone();
            answer["IsSuccess"] = true;
            answer["ResponseCode"] = 10; // Success
            answer["ResponseInfo"] = $"{sent} notification(s) sent";
            return answer;
        }
        #endregion

        #region Sign-in
        /// <summary>
        /// App Service sign-in with a provider token: the account is the one the sign-in stand-in gives
        /// (GOOGLE_ACCOUNT_EMAIL); without one the service answers 401.
        /// </summary>
        public MobileServiceUser Login(MobileServiceAuthenticationProvider provider, JObject token)
        {
            var email = Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT_EMAIL");
            if (string.IsNullOrEmpty(email))
                throw Error(HttpStatusCode.Unauthorized, "The request could not be authenticated.", null);
            using (var sha = SHA256.Create())
            {
                var sid = sha.ComputeHash(Encoding.UTF8.GetBytes($"{provider}:{email.ToLowerInvariant()}"));
                return new MobileServiceUser("sid:" + Convert.ToHexString(sid, 0, 16).ToLowerInvariant())
                {
                    MobileServiceAuthenticationToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray())
                };
            }
        }
        #endregion
    }
}
