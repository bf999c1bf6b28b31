using System;
using System.Security.Cryptography;

namespace RSyncLib.Checksums
{
    /// <summary>
    /// The MD5 of a block, checked once the weak checksum of a block matches.
    /// </summary>
    public sealed class StrongHash : IDisposable
    {
        private readonly MD5 md5 = MD5.Create();

        public byte[] ComputeHash(byte[] data)
        {
            return this.ComputeHash(data, 0, data.Length);
        }

        public byte[] ComputeHash(byte[] data, int offset, int count)
        {
            return this.md5.ComputeHash(data, offset, count);
        }

        public void Dispose()
        {
            this.md5.Dispose();
        }
    }
}
