/*
 * Describes one run of consecutive old-copy blocks as two Int64 values, 16 bytes of data. The
 * sender sends one such package per run. For example, windows matching blocks 4, 5 and 6 in a row
 * produce a single package (4, 6), and a jump to block 9 starts a new run.
 */
using System.IO;
using RSyncLib.DataPackages;

namespace RSyncLib.Communications
{
    /// <summary>
    /// Tells the receiver to copy blocks FirstBlockIndex to LastBlockIndex, both included, from
    /// the old copy.
    /// </summary>
    public class CopyFileChunkPackage : DataPackage
    {
        private readonly long firstBlockIndex;
        private readonly long lastBlockIndex;

        public CopyFileChunkPackage(long firstBlockIndex, long lastBlockIndex)
            : base(PackageTypes.CopyFileChunkPackage)
        {
            this.firstBlockIndex = firstBlockIndex;
            this.lastBlockIndex = lastBlockIndex;
        }

        public CopyFileChunkPackage(RawPackage package)
            : base(PackageTypes.CopyFileChunkPackage, package)
        {
            using (var reader = DataPackage.GetReader(package))
            {
                // The first index is read first, matching the write order in WriteData.
                this.firstBlockIndex = reader.ReadInt64();
                this.lastBlockIndex = reader.ReadInt64();
            }
        }

        public long FirstBlockIndex
        {
            get { return this.firstBlockIndex; }
        }

        public long LastBlockIndex
        {
            get { return this.lastBlockIndex; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.firstBlockIndex);
            writer.Write(this.lastBlockIndex);
        }
    }
}
