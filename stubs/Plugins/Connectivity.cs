// Stand-in for Plugin.Connectivity: IsRemoteReachable makes a real TCP connection attempt.
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();

        class ConnectivityImplementation : IConnectivity
        {
            /// <summary>True when a TCP connection to host:port opens within msTimeout. A host
            /// given as a URL ("https://name/...") is reduced to its host name.</summary>
            public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
            {
                if (string.IsNullOrEmpty(host))
                    throw new ArgumentNullException(nameof(host));
                if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
                    host = uri.Host;

                using (var cancel = new CancellationTokenSource(msTimeout))
                using (var client = new TcpClient())
                {
                    try
                    {
                        await client.ConnectAsync(host, port, cancel.Token);
                        return client.Connected;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
    }
}
