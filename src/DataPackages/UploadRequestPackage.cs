/*
 * Carries an upload request's file name, local modification time, attribute byte, local path,
 * status text, encryption byte and compression type. They are either decoded from a received raw
 * package or set by a caller for sending. The reading constructor and WriteData must keep these
 * seven fields in the same order and widths, because the bytes carry no field tags, so adding or
 * reordering a field means changing both together. Subclasses choose the package type passed to
 * the base.
 */
using System;
using System.IO;
using RSyncLib.DataPackages.InitTaskPackages;

namespace RSyncLib.DataPackages
{
    /// <summary>
    /// A request to upload a file or directory, with what the uploader knows of its local copy.
    /// </summary>
    public abstract class UploadRequestPackage : DataPackage
    {
        private readonly string fileName;
        private readonly DateTime lastLocalModificationDate;
        private readonly byte attributes;
        private readonly string localPath;
        private readonly string status;
        private readonly byte encryptionType;
        private readonly CompressionType compressionType;

        protected UploadRequestPackage(PackageTypes type, RawPackage package)
            : base(type, package)
        {
            using (var reader = DataPackage.GetReader(package))
            {
                this.fileName = reader.ReadString();
                // The date travels as the Int64 from DateTime.ToBinary, so FromBinary restores the
                // same ticks together with the Kind.
                this.lastLocalModificationDate = DateTime.FromBinary(reader.ReadInt64());
                this.attributes = reader.ReadByte();
                this.localPath = reader.ReadString();
                this.status = reader.ReadString();
                this.encryptionType = reader.ReadByte();
                // The byte is cast without a check, so a value that no CompressionType member
                // names still yields an enum value here.
                this.compressionType = (CompressionType)reader.ReadByte();
            }
        }

        /// <summary>
        /// Used for a package that is about to be sent; the fields are only stored here and become
        /// bytes when WriteData runs.
        /// </summary>
        protected UploadRequestPackage(PackageTypes type, string fileName, DateTime lastLocalModificationDate,
            byte attributes, string localPath, string status, byte encryptionType, CompressionType compressionType)
            : base(type)
        {
            this.fileName = fileName;
            this.lastLocalModificationDate = lastLocalModificationDate;
            this.attributes = attributes;
            this.localPath = localPath;
            this.status = status;
            this.encryptionType = encryptionType;
            this.compressionType = compressionType;
        }

        public string FileName
        {
            get { return this.fileName; }
        }

        public DateTime LastLocalModificationDate
        {
            get { return this.lastLocalModificationDate; }
        }

        public byte Attributes
        {
            get { return this.attributes; }
        }

        public string LocalPath
        {
            get { return this.localPath; }
        }

        public string Status
        {
            get { return this.status; }
        }

        public byte EncryptionType
        {
            get { return this.encryptionType; }
        }

        public CompressionType CompressionType
        {
            get { return this.compressionType; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.fileName);
            writer.Write(this.lastLocalModificationDate.ToBinary());
            writer.Write(this.attributes);
            writer.Write(this.localPath);
            writer.Write(this.status);
            writer.Write(this.encryptionType);
            // Narrowed to one byte to match the single ReadByte in the reading constructor.
            writer.Write((byte)this.compressionType);
        }
    }
}
