// Stand-in for the Azure Notification Hub as the backend uses it (send a template notification to the
// registrations whose tags match). Joined to the Notification Hub / Firebase stand-ins of stubs/Android.
using System.Collections.Generic;

namespace Microsoft.Azure.Mobile.Client
{
    internal static class NotificationHubService
    {
        /// <summary>Sends to every registration whose tags match; returns how many were sent.</summary>
        public static int Send(IDictionary<string, string> properties, string[] tags)
        {
            return 0;
        }
    }
}
