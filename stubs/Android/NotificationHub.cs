// Stand-in for the Azure Notification Hubs client on Android (WindowsAzure.Messaging). A
// registration is kept as the hub would keep it: in a JSON file per hub,
// ANDROID_DATA/notificationhubs/<hub path>.json, one entry per device handle and template name
// (registering again replaces it). NotificationHub.GetRegistrations(hubPath) reads them for the
// sending side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        public string RegistrationId { get; set; }

        public string PNSHandle { get; set; }

        public string NotificationHubPath { get; set; }

        public List<string> Tags { get; set; } = new List<string>();
    }

    public class TemplateRegistration : Registration
    {
        public string TemplateName { get; set; }

        public string Template { get; set; }
    }

    public class NotificationHub : Java.Lang.Object
    {
        static readonly object sync = new object();
        readonly string path;

        /// <summary>
        /// The connection string and context are ignored here, unlike the real client, which needs
        /// the connection string to reach and sign in to the hub.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            path = notificationHubPath;
        }

        static string FilePath(string hubPath) => Path.Combine(Launcher.DataFolder, "notificationhubs", hubPath + ".json");

        /// <summary>Every registration of the hub.</summary>
        public static List<TemplateRegistration> GetRegistrations(string notificationHubPath)
        {
            lock (sync)
            {
                var file = FilePath(notificationHubPath);
                return File.Exists(file) ? JsonSerializer.Deserialize<List<TemplateRegistration>>(File.ReadAllText(file)) : new List<TemplateRegistration>();
            }
        }

        public virtual TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle))
                throw new ArgumentException("pnsHandle");
            var registration = new TemplateRegistration
            {
                RegistrationId = Guid.NewGuid().ToString("N"),
                PNSHandle = pnsHandle,
                NotificationHubPath = path,
                Tags = tags.ToList(),
                TemplateName = templateName,
                Template = template,
            };
            // The registration goes to a local file instead of the hub service, which the real
            // client calls over the network; an entry with the same handle and template name is
            // replaced.
            lock (sync)
            {
                var all = GetRegistrations(path);
                all.RemoveAll(r => r.PNSHandle == pnsHandle && r.TemplateName == templateName);
                all.Add(registration);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath(path)));
                File.WriteAllText(FilePath(path), JsonSerializer.Serialize(all));
            }
            return registration;
        }
    }
}
