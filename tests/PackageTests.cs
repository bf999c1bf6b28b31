/*
 * Sends packages across a real loopback connection and checks what the other end decodes. A
 * download request and a directory upload request round trip, the second through the Begin/End
 * calls. An error package keeps its code and id, and bad input is refused with a specific
 * exception. Each test writes on streams[0] and reads on streams[1].
 */
using System;
using System.Threading.Tasks;
using RSyncLib.DataPackages;
using RSyncLib.DataPackages.InitTaskPackages;
using RSyncLib.Exceptions;
using Xunit;

namespace RSyncLib.Tests
{
    public class PackageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fresh connection.
        /// </summary>
        private readonly PackageOrientedStream[] streams = Loopback.Connect();

        /// <summary>
        /// Concrete request packages are the caller's.
        /// </summary>
        private class DirectoryPackage : UploadDirectoryPackage
        {
            public DirectoryPackage(RawPackage package)
                : base(PackageTypes.AddDirectoryPackageV4, package)
            {
            }

            /// <summary>
            /// Fixes the attributes at 16, the status at "new" and the encryption type at 1; no
            /// compression argument is passed, and the round trip test expects Uncompressed back.
            /// </summary>
            public DirectoryPackage(string fileName, DateTime date, string localPath)
                : base(PackageTypes.AddDirectoryPackageV4, fileName, date, 16, localPath, "new", 1)
            {
            }
        }

        [Fact]
        public void DownloadRequestRoundTrips()
        {
            this.streams[0].SendPackage(new DownloadFilePackage(1234567890123L));

            Assert.Equal(1234567890123L, new DownloadFilePackage(this.streams[1].ReadPackage()).FileId);
        }

        [Fact]
        public async Task UploadDirectoryRequestRoundTripsAsynchronously()
        {
            var date = new DateTime(2026, 12, 13, 10, 30, 0, DateTimeKind.Utc);
            var read = new TaskCompletionSource<IAsyncResult>();

            // Calling EndSendPackage straight after BeginSendPackage waits for the send to finish,
            // so the package is on the wire before the read starts.
            this.streams[0].EndSendPackage(this.streams[0].BeginSendPackage(new DirectoryPackage("docs", date, "/home/docs"), null, null));
            // SetResult fits AsyncCallback, so the completion source finishes with the
            // IAsyncResult that EndReadPackage then needs.
            this.streams[1].BeginReadPackage(read.SetResult, null);
            var package = new DirectoryPackage(this.streams[1].EndReadPackage(await read.Task));

            Assert.Equal(("docs", date, (byte)16, "/home/docs", "new", (byte)1, CompressionType.Uncompressed),
                (package.FileName, package.LastLocalModificationDate, package.Attributes, package.LocalPath, package.Status, package.EncryptionType, package.CompressionType));
        }

        [Fact]
        public void ErrorReadsBackWithItsCodeAndId()
        {
            var id = Guid.NewGuid();
            this.streams[0].SendError(ErrorCodes.FileLocked, id);

            var error = new ErrorInfoPackage(this.streams[1].ReadPackage());

            Assert.Equal(ErrorCodes.FileLocked, error.ErrorCode);
            Assert.Equal(id, error.ErrorId);
        }

        [Fact]
        public void UndefinedErrorCodeIsRefused()
        {
            // 999 names no ErrorCodes member; the reading side must reject it and still report the
            // raw number.
            this.streams[0].SendError((ErrorCodes)999, Guid.NewGuid());

            var exception = Assert.Throws<UnknownErrorCodeException>(() => new ErrorInfoPackage(this.streams[1].ReadPackage()));
            Assert.Equal(999, exception.UnknownErrorCode);
        }

        [Fact]
        public void PackageOfAnotherTypeIsRefused()
        {
            this.streams[0].SendOk();

            Assert.Throws<WrongPackageTypeException>(() => new DownloadFilePackage(this.streams[1].ReadPackage()));
        }

        [Fact]
        public async Task StreamCutInsideAPackageIsReported()
        {
            // Two bytes: the type of a package whose length never comes.
            this.streams[0].SendProtocolVersion((ushort)PackageTypes.DownloadFilePackage);
            // Closing after the two bytes makes the reader meet the end of the stream where the
            // package length should be.
            this.streams[0].Close();
            var read = new TaskCompletionSource<IAsyncResult>();

            Assert.Throws<StreamEndedUnexpectedlyException>(() => this.streams[1].ReadPackage());
            // The asynchronous path must report the same failure, raised when EndReadPackage is
            // called.
            this.streams[1].BeginReadPackage(read.SetResult, null);
            var asyncResult = await read.Task;
            Assert.Throws<StreamEndedUnexpectedlyException>(() => this.streams[1].EndReadPackage(asyncResult));
        }
    }
}
