/*
 * Base for packages whose data is a single Int64 file id. A derived class passes its package type.
 * When receiving, the base DataPackage constructor checks that type before the id is read from the
 * first 8 bytes.
 */
using System.IO;

namespace RSyncLib.DataPackages
{
    /// <summary>
    /// A request about one file, named by its id.
    /// </summary>
    public abstract class SingleFileOperationPackage : DataPackage
    {
        private readonly long fileId;

        protected SingleFileOperationPackage(PackageTypes type, RawPackage package)
            : base(type, package)
        {
            using (var reader = DataPackage.GetReader(package))
            {
                // Only the first 8 bytes are read, and any later bytes are left to a derived
                // class.
                this.fileId = reader.ReadInt64();
            }
        }

        protected SingleFileOperationPackage(PackageTypes type, long fileId)
            : base(type)
        {
            this.fileId = fileId;
        }

        public long FileId
        {
            get { return this.fileId; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.fileId);
        }
    }
}
