/*
 * Converts a list of block checksums to package data and back. The data is an Int32 count followed
 * by 24 bytes per block: an Int32 index, a UInt32 weak checksum and 16 strong-hash bytes. For
 * example, 3 blocks take 4 + 3 × 24 = 76 bytes.
 */
using System.Collections.Generic;
using System.IO;
using RSyncLib.Checksums;
using RSyncLib.DataPackages;

namespace RSyncLib.Communications
{
    /// <summary>
    /// Carries the checksums of a run of blocks of the old copy.
    /// </summary>
    public class ChecksumsListPackage : DataPackage
    {
        /// <summary>
        /// Length of an MD5.
        /// </summary>
        private const int StrongHashSize = 16;

        private readonly List<HashData> checksums;

        public ChecksumsListPackage(List<HashData> checksums)
            : base(PackageTypes.ChecksumsListPackage)
        {
            this.checksums = checksums;
        }

        public ChecksumsListPackage(RawPackage package)
            : base(PackageTypes.ChecksumsListPackage, package)
        {
            using (var reader = DataPackage.GetReader(package))
            {
                var count = reader.ReadInt32();
                this.checksums = new List<HashData>(count);
                for (var i = 0; i < count; i++)
                {
                    // Arguments are evaluated left to right, so the reads follow the order that
                    // WriteData writes the fields.
                    this.checksums.Add(new HashData(reader.ReadInt32(), reader.ReadUInt32(), reader.ReadBytes(ChecksumsListPackage.StrongHashSize)));
                }
            }
        }

        public List<HashData> Checksums
        {
            get { return this.checksums; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.checksums.Count);
            foreach (var hashData in this.checksums)
            {
                writer.Write(hashData.BlockIndex);
                writer.Write(hashData.WeakHash);
                // Write(byte[]) writes the bytes with no length prefix, so the reader stays
                // aligned only if every strong hash is exactly 16 bytes.
                writer.Write(hashData.StrongHash);
            }
        }
    }
}
