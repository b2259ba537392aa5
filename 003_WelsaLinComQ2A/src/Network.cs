/*
 * Wraps Xamarin.Essentials connectivity queries to report internet access and Wi-Fi presence, with
 * a handler shaped for connectivity-change events.
 */
using System.Linq;
using Xamarin.Essentials;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace WelsaLin.Com.Q2A
{
    public static class Network
    {
        public static bool IsInternetAvailable()
        {
            // Any exception while reading the access state counts as no internet.
            try { return Connectivity.NetworkAccess == NetworkAccess.Internet;} catch (System.Exception) {return false;}
        }

        public static bool IsWiFi()
        {
            // True whenever Wi-Fi is among the active profiles, even alongside cellular.
            return Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
        }

        public static void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var access = e.NetworkAccess;
            var profiles = e.ConnectionProfiles;
        }
    }
}
