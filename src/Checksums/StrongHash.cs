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
            var result = this.ComputeHash(data, 0, data.Length);
            return result;
        }

        public byte[] ComputeHash(byte[] data, int offset, int count)
        {
            var result = this.md5.ComputeHash(data, offset, count);
            return result;
        }

        public void Dispose()
        {
            this.md5.Dispose();
        }
    }
}
