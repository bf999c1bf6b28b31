/*
 * Runs a sender and a receiver over a loopback connection and checks the rebuilt file. Each test
 * builds seeded random data and calls Transfer to start both sides and wait for them. Only after
 * that does it call the End methods, which hand back results and rethrow failures. The
 * data-received event counts the bytes that arrived as data rather than from the old copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using RSyncLib.Actions;
using RSyncLib.Exceptions;
using Xunit;

namespace RSyncLib.Tests
{
    public class TransferTests
    {
        private const int TimeoutMilliseconds = 30000;

        private readonly PackageOrientedStream[] streams = Loopback.Connect();
        private readonly RSyncSender sender = new RSyncSender();
        private readonly RSyncReceiver receiver = new RSyncReceiver();
        private readonly MemoryStream output = new MemoryStream();
        private IAsyncResult sent;
        private IAsyncResult received;
        /// <summary>
        /// Sum of BytesReceived over all events of one transfer; Interlocked keeps the sum correct
        /// if the handler runs off the test thread.
        /// </summary>
        private long dataBytes;

        /// <summary>
        /// A fixed seed gives the same bytes on every run, so a failure can be repeated.
        /// </summary>
        private static byte[] RandomBytes(int count, int seed)
        {
            var result = new byte[count];
            new Random(seed).NextBytes(result);
            return result;
        }

        /// <summary>
        /// The old copy with bytes inserted and removed in the middle and a tail that is not a
        /// whole block.
        /// </summary>
        private static byte[] Changed(byte[] old)
        {
            // From a 200000-byte old copy this takes the first 50000 bytes, 1000 new bytes and the
            // next 70000. It then jumps to 125000, which drops 5000 bytes, adds the remaining
            // 75000 and then 777 new bytes, for 196777 bytes in all.
            var result = old.Take(50000).Concat(RandomBytes(1000, 2)).Concat(old.Skip(50000).Take(70000))
                .Concat(old.Skip(125000)).Concat(RandomBytes(777, 3)).ToArray();
            return result;
        }

        private void Transfer(byte[] oldData, byte[] newData)
        {
            this.sent = this.sender.BeginSend(new MemoryStream(newData), this.streams[0], null, null);
            this.received = this.receiver.BeginReceive(this.output, new MemoryStream(oldData), this.streams[1], null, null,
                (source, e) => Interlocked.Add(ref this.dataBytes, e.BytesReceived));
            // Both waits, each limited to 30 s, must succeed before any End call; failures are
            // then seen through EndSend and EndReceive.
            Assert.True(this.sent.AsyncWaitHandle.WaitOne(TimeoutMilliseconds));
            Assert.True(this.received.AsyncWaitHandle.WaitOne(TimeoutMilliseconds));
        }

        [Fact]
        public void ChangedFileIsRebuiltFromOldBlocksAndSentBytes()
        {
            var oldData = RandomBytes(200000, 1);
            var newData = Changed(oldData);

            this.Transfer(oldData, newData);

            this.receiver.EndReceive(this.received);
            // EndSend returns an MD5 of what was sent, which must match the hash of the new data.
            Assert.Equal(MD5.HashData(newData), this.sender.EndSend(this.sent));
            Assert.Equal(newData, this.output.ToArray());
            // At most a quarter, 49194 of 196777 bytes, may arrive as data; the rest must be
            // copied from the old blocks.
            Assert.InRange(this.dataBytes, 1, newData.Length / 4);
        }

        [Fact]
        public void EmptyOldCopyGetsTheWholeFileAsData()
        {
            var newData = RandomBytes(600000, 4);

            this.Transfer(new byte[0], newData);

            this.receiver.EndReceive(this.received);
            Assert.Equal(newData, this.output.ToArray());
            // With no old blocks to match, every byte is counted as data.
            Assert.Equal(newData.Length, this.dataBytes);
        }

        [Fact]
        public void CompressedChunksAreRebuilt()
        {
            var oldData = RandomBytes(200000, 5);
            var newData = Changed(oldData);
            this.sender.Compress = true;
            this.receiver.AllowCompression = true;

            this.Transfer(oldData, newData);

            this.receiver.EndReceive(this.received);
            Assert.Equal(newData, this.output.ToArray());
        }

        [Fact]
        public void CompressionIsRefusedUnlessAllowed()
        {
            this.sender.Compress = true;

            this.Transfer(new byte[0], RandomBytes(10000, 6));

            // The receiver has not set AllowCompression, so it fails the transfer.
            Assert.Throws<UnauthorizedFeatureUse>(() => this.receiver.EndReceive(this.received));
        }

        [Fact]
        public void PackageAfterTheTransferReachesTheReceiversCaller()
        {
            this.Transfer(new byte[0], RandomBytes(10000, 7));
            // This OK is sent after the transfer ends and must stay on the stream for the caller
            // to read instead of being taken by the receiver.
            this.streams[0].SendOk();

            Assert.Equal((ushort)PackageTypes.OperationSuccessfulPackage, this.streams[1].ReadPackage().PackageType);
            this.receiver.EndReceive(this.received);
        }

        [Fact]
        public void EndCallsRefuseTheOtherSidesResult()
        {
            this.Transfer(new byte[0], RandomBytes(10000, 8));

            Assert.Throws<ArgumentException>(() => this.receiver.EndReceive(this.sent));
            Assert.Throws<ArgumentException>(() => this.sender.EndSend(this.received));
        }
    }
}
