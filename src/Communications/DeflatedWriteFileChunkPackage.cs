/*
 * Carries a chunk of the new file in compressed form. The data is an Int64 length before
 * compression, then the deflated bytes up to the end of the package. The sending constructor
 * compresses the chunk, and the receiving constructor only splits the prefix from the compressed
 * bytes.
 */
using System.IO;
using System.IO.Compression;
using RSyncLib.DataPackages;

namespace RSyncLib.Communications
{
    /// <summary>
    /// Carries bytes of the new file compressed with deflate, with their length before
    /// compression.
    /// </summary>
    public class DeflatedWriteFileChunkPackage : DataPackage
    {
        private readonly byte[] data;
        private readonly long originalChunkSize;

        /// <summary>
        /// Compresses the chunk to send.
        /// </summary>
        /// <param name="chunk">the bytes before compression</param>
        public DeflatedWriteFileChunkPackage(byte[] chunk)
            : base(PackageTypes.DeflatedWriteFileChunkPackage)
        {
            using (var compressed = new MemoryStream())
            {
                // Disposing the DeflateStream writes its final block. That is why this inner block
                // ends before ToArray is called. Disposing it also closes the MemoryStream, but
                // ToArray still works after a MemoryStream is closed.
                using (var deflateStream = new DeflateStream(compressed, CompressionMode.Compress))
                {
                    deflateStream.Write(chunk, 0, chunk.Length);
                }

                this.data = compressed.ToArray();
            }

            // The length before compression is sent along, for example 4096 for a full block of
            // that size.
            this.originalChunkSize = chunk.Length;
        }

        public DeflatedWriteFileChunkPackage(RawPackage package)
            : base(PackageTypes.DeflatedWriteFileChunkPackage, package)
        {
            using (var reader = DataPackage.GetReader(package))
            {
                this.originalChunkSize = reader.ReadInt64();
                // Everything after the 8-byte length is compressed data. For example, 108 bytes of
                // package data give 100 compressed bytes.
                this.data = reader.ReadBytes(package.Data.Length - sizeof(long));
            }
        }

        /// <summary>
        /// Gets the compressed bytes.
        /// </summary>
        public byte[] Data
        {
            get { return this.data; }
        }

        public long OriginalChunkSize
        {
            get { return this.originalChunkSize; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.originalChunkSize);
            writer.Write(this.data);
        }
    }
}
