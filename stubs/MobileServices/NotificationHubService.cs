// Stand-in for the Azure Notification Hub as the backend uses it: a template notification goes to
// every registration of the backend's hub whose tags match; the template is filled with the
// notification's properties and its "data" is handed to Firebase for the registration's device.
// The registrations and Firebase are those of the device host stand-in (stubs/Android), reached by
// name as a server reaches them over the network. Not a port of the service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Mobile.Client
{
    internal static class NotificationHubService
    {
        /// <summary>The hub the backend is linked to (the app registers with the same name).</summary>
        internal const string HubName = "LexiconNotificationHub";

        static Type Find(string typeName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);

        /// <summary>
        /// Sends to every registration with one of the tags (all of them when no tags are given);
        /// returns how many were delivered.
        /// </summary>
        public static int Send(IDictionary<string, string> properties, string[] tags)
        {
            var hub = Find("WindowsAzure.Messaging.NotificationHub");
            var firebase = Find("Firebase.Messaging.FirebaseMessaging");
            if (hub == null || firebase == null)
                return 0;
            var deliver = firebase.GetMethod("Deliver", BindingFlags.Public | BindingFlags.Static);
            int sent = 0;
            foreach (var registration in ((IEnumerable)hub.GetMethod("GetRegistrations").Invoke(null, new object[] { HubName })).Cast<object>().Select(JObject.FromObject))
            {
                var registered = registration["Tags"]?.Select(t => (string)t) ?? Enumerable.Empty<string>();
                if (tags != null && tags.Length > 0 && !registered.Intersect(tags).Any())
                    continue;
                var body = (string)registration["Template"];
                foreach (var property in properties)
                {
                    var quoted = JsonConvert.ToString(property.Value);
                    body = body.Replace($"$({property.Key})", quoted.Substring(1, quoted.Length - 2));
                }
                var data = ((JObject)JObject.Parse(body)["data"]).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                if ((bool)deliver.Invoke(null, new object[] { data, (string)registration["PNSHandle"] }))
                    sent++;
            }
            return sent;
        }
    }
}
