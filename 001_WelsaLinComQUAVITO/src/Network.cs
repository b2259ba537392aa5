using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Net.Http;
using WelsaLin.Com.QUAVITO.Constants;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace WelsaLin.Com.QUAVITO
{
    /// <summary>
    /// Single shared instance that caches connectivity state and keeps it updated from
    /// Xamarin.Essentials events.
    /// </summary>
    public class Network
    {
        public class IpResult
        {
            public string Ip { get; set; }
        }

        /// <summary>
        /// Used to used to determine if device connected to internet.
        /// </summary>
        public bool IsInternetAvailable { get; private set; } = false;

        public static Network Current = new Network();
        /// <summary>
        /// Used to determine if WiFi is connected.
        /// </summary>
        public bool IsWiFi => profiles.Contains(ConnectionProfile.WiFi);
        /// <summary>
        /// Network access of device. None, local, constrained internet or internet.
        /// </summary>
        public NetworkAccess Access { get; private set; }

        /// <summary>
        /// Captured when the instance is created and only replaced by ConnectivityChanged, so
        /// IsWiFi reflects the last event seen.
        /// </summary>
        IEnumerable<ConnectionProfile> profiles = Connectivity.ConnectionProfiles;

        private Network()
        {
            IsInternetAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            Access = Connectivity.NetworkAccess;

            // The private constructor runs once through Current, so this handler is attached only
            // once.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        public void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            profiles = e.ConnectionProfiles;

            IsInternetAvailable = e.NetworkAccess == NetworkAccess.Internet;
            Access = e.NetworkAccess;
        }

        /// <summary>
        /// Returns an empty string when the request throws; a response that is not the expected
        /// JSON is not caught here.
        /// </summary>
        public async Task<string> GetIPv6Address()
        {
            using var httpClient = new HttpClient();
            string responseText = null;
            try
            {
                using var response = await httpClient.GetAsync("https://api6.ipify.org/?format=json");
                responseText = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                return string.Empty;
            }

            var ipResult = JsonConvert.DeserializeObject<IpResult>(responseText);
            return ipResult.Ip;
        }

        /// <summary>
        /// Same contract as GetIPv6Address, but asks the IPv4 endpoint.
        /// </summary>
        public async Task<string> GetIPv4Address()
        {
            using var httpClient = new HttpClient();
            string responseText = null;
            try
            {
                using var response = await httpClient.GetAsync("https://api.ipify.org/?format=json");
                responseText = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                return string.Empty;
            }

            var ipResult = JsonConvert.DeserializeObject<IpResult>(responseText);
            return ipResult.Ip;
        }

        /// <summary>
        /// A null or empty hostname falls back to the application URL and a negative port to the
        /// URL's own port (443 for a plain host name); the check times out after 5000 ms.
        /// </summary>
        public async Task<bool> IsReachable(string hostname = null, int port = -1)
        {
            if (string.IsNullOrEmpty(hostname))
            {
                hostname = CONSTANT.ApplicationURL;
            }
            if (port < 0)
            {
                port = Uri.TryCreate(hostname, UriKind.Absolute, out var uri) ? uri.Port : 443;
            }
            return await CrossConnectivity.Current.IsRemoteReachable(hostname, port, 5000);
        }

    }
}
