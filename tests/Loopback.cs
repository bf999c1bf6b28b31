using System.Net;
using System.Net.Sockets;

namespace RSyncLib.Tests
{
    /// <summary>
    /// Two PackageOrientedStreams joined by a TCP connection on 127.0.0.1, standing in for the
    /// network between the two sides; a read that gets nothing for 30 s fails.
    /// </summary>
    internal static class Loopback
    {
        public static PackageOrientedStream[] Connect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var server = listener.AcceptTcpClient();
            listener.Stop();
            client.ReceiveTimeout = server.ReceiveTimeout = 30000;
            return new[] { new PackageOrientedStream(client.GetStream()), new PackageOrientedStream(server.GetStream()) };
        }
    }
}
