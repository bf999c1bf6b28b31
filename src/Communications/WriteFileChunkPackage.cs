using System.IO;
using RSyncLib.DataPackages;

namespace RSyncLib.Communications
{
    /// <summary>
    /// Carries bytes of the new file that the old copy does not hold; an empty one ends the
    /// transfer.
    /// </summary>
    public class WriteFileChunkPackage : DataPackage
    {
        private readonly byte[] data;

        public WriteFileChunkPackage(byte[] data)
            : base(PackageTypes.WriteFileChunkPackage)
        {
            this.data = data;
        }

        public WriteFileChunkPackage(RawPackage package)
            : base(PackageTypes.WriteFileChunkPackage, package)
        {
            this.data = package.Data;
        }

        public byte[] Data
        {
            get { return this.data; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.data);
        }
    }
}
