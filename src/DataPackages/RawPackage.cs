using System;
using System.IO;
using System.Threading;
using RSyncLib.Exceptions;

namespace RSyncLib.DataPackages
{
    /// <summary>
    /// One package as it travels on the wire: the package type as a ushort, the data length as an
    /// int and the data, in the byte order that BitConverter uses.
    /// </summary>
    public class RawPackage
    {
        /// <summary>
        /// Bytes taken by the type and the data length.
        /// </summary>
        private const int HeaderSize = sizeof(ushort) + sizeof(int);

        private readonly ushort packageType;
        private readonly byte[] data;

        /// <summary>
        /// Builds a package to send.
        /// </summary>
        /// <param name="packageType">the package type</param>
        /// <param name="data">the package data</param>
        public RawPackage(PackageTypes packageType, byte[] data)
        {
            this.packageType = (ushort)packageType;
            this.data = data;
        }

        /// <summary>
        /// Reads one whole package from the stream.
        /// </summary>
        /// <param name="stream">the stream to read from</param>
        /// <exception cref="StreamEndedUnexpectedlyException">the stream ends inside the package</exception>
        public RawPackage(Stream stream)
        {
            var header = RawPackage.ReadExactly(stream, RawPackage.HeaderSize);
            this.packageType = BitConverter.ToUInt16(header, 0);
            this.data = RawPackage.ReadExactly(stream, BitConverter.ToInt32(header, sizeof(ushort)));
        }

        /// <summary>
        /// Gets the package type, which may be one that PackageTypes does not define.
        /// </summary>
        public ushort PackageType
        {
            get { return this.packageType; }
        }

        /// <summary>
        /// Gets the package data.
        /// </summary>
        public byte[] Data
        {
            get { return this.data; }
        }

        /// <summary>
        /// Gets the bytes of the whole package as they are written to the stream.
        /// </summary>
        public byte[] GetBytesToSend()
        {
            var result = new byte[RawPackage.HeaderSize + this.data.Length];
            BitConverter.GetBytes(this.packageType).CopyTo(result, 0);
            BitConverter.GetBytes(this.data.Length).CopyTo(result, sizeof(ushort));
            this.data.CopyTo(result, RawPackage.HeaderSize);
            return result;
        }

        /// <summary>
        /// Reads one package on a thread-pool thread; the callback gets the result once the
        /// package is read or the read failed.
        /// </summary>
        public static IAsyncResult BeginRead(Stream stream, AsyncCallback callback, object state)
        {
            var result = new ReadAsyncResult(callback, state);
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    result.Package = new RawPackage(stream);
                }
                catch (Exception ex)
                {
                    result.Exception = ex;
                }

                result.Complete();
            });
            return result;
        }

        /// <summary>
        /// Gives the package read by BeginRead, or throws the exception that the read failed with.
        /// </summary>
        public static RawPackage EndBeginRead(IAsyncResult asyncResult)
        {
            var result = (ReadAsyncResult)asyncResult;
            if (result.Exception != null)
            {
                throw result.Exception;
            }

            return result.Package;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var result = new byte[count];
            if (stream.ReadAtLeast(result, count, false) < count)
            {
                throw new StreamEndedUnexpectedlyException();
            }

            return result;
        }

        /// <summary>
        /// Completion of BeginRead, carrying the package read.
        /// </summary>
        private class ReadAsyncResult : LazyAsyncResult
        {
            public ReadAsyncResult(AsyncCallback callback, object state)
                : base(callback, state)
            {
            }

            public RawPackage Package { get; set; }
        }
    }
}
