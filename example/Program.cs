/*
 * Runs a sender and a receiver over a loopback TCP connection in one process and prints the
 * results. The sender reads NEW and the receiver writes OUT, taking reused blocks from OLD. Both
 * run at the same time. Main waits for both before calling either End method, then prints the
 * bytes EndSend returns as lowercase hex, the length of OUT and the total of BytesReceived from
 * the receiver's progress callback.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RSyncLib.Actions;

namespace RSyncLib.Example
{
    /// <summary>
    /// Rebuilds NEW as OUT from the old copy OLD, with the sender and the receiver joined by a TCP
    /// connection on 127.0.0.1: dotnet run --project example -- OLD NEW OUT [--compress]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: OLD NEW OUT [--compress]");
                // Exit code 2 means the usage was wrong, 1 means an exception and 0 means success.
                return 2;
            }

            // Compression is on only when the fourth argument is exactly "--compress". Any other
            // extra argument is ignored.
            var compress = args.Length > 3 && args[3] == "--compress";
            try
            {
                // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
                // when connecting.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                using (var oldFile = File.OpenRead(args[0]))
                using (var newFile = File.OpenRead(args[1]))
                using (var client = new TcpClient())
                {
                    // Connect returns once the listener's backlog holds the connection, so the
                    // AcceptTcpClient that follows on the same thread does not block.
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (var server = listener.AcceptTcpClient())
                    using (var outFile = File.Create(args[2]))
                    {
                        // No other connection is needed, and the accepted socket stays open after
                        // the listener stops.
                        listener.Stop();
                        var sender = new RSyncSender { Compress = compress };
                        var receiver = new RSyncReceiver { AllowCompression = compress };
                        long dataBytes = 0;
                        var sent = sender.BeginSend(newFile, new PackageOrientedStream(client.GetStream()), null, null);
                        var received = receiver.BeginReceive(outFile, oldFile, new PackageOrientedStream(server.GetStream()), null, null,
                            (source, e) => Interlocked.Add(ref dataBytes, e.BytesReceived));
                        sent.AsyncWaitHandle.WaitOne();
                        received.AsyncWaitHandle.WaitOne();
                        var md5 = sender.EndSend(sent);
                        receiver.EndReceive(received);
                        Console.WriteLine("MD5: " + Convert.ToHexString(md5).ToLowerInvariant());
                        Console.WriteLine("OUT length: " + outFile.Length);
                        Console.WriteLine("bytes sent as data: " + dataBytes);
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
