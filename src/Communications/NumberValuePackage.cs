using System.IO;
using RSyncLib.DataPackages;

namespace RSyncLib.Communications
{
    /// <summary>
    /// Carries one number, such as the block size or the block count of the old copy.
    /// </summary>
    public class NumberValuePackage : DataPackage
    {
        private readonly long value;

        public NumberValuePackage(long value)
            : base(PackageTypes.DataSizePackage)
        {
            this.value = value;
        }

        public NumberValuePackage(RawPackage package)
            : base(PackageTypes.DataSizePackage, package)
        {
            using (var reader = DataPackage.GetReader(package))
            {
                this.value = reader.ReadInt64();
            }
        }

        public long Value
        {
            get { return this.value; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.value);
        }
    }
}
