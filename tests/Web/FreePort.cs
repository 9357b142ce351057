using System.Net;
using System.Net.Sockets;

internal static class FreePort
{
    /// <summary>A port of 127.0.0.1 that no one listens on now, for a stand-in server of a test.</summary>
    internal static int Next()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
