using System;
using System.IO;
using RSyncLib.Exceptions;

namespace RSyncLib.DataPackages
{
    /// <summary>
    /// Tells the partner that the operation failed, with an error code and the id of the error.
    /// </summary>
    public class ErrorInfoPackage : DataPackage
    {
        private readonly ErrorCodes errorCode;
        private readonly Guid errorId;

        public ErrorInfoPackage(ErrorCodes errorCode, Guid errorId)
            : base(PackageTypes.ErrorPackage)
        {
            this.errorCode = errorCode;
            this.errorId = errorId;
        }

        /// <summary>
        /// Reads a received error package.
        /// </summary>
        /// <exception cref="UnknownErrorCodeException">the code is not one of ErrorCodes</exception>
        public ErrorInfoPackage(RawPackage package)
            : base(PackageTypes.ErrorPackage, package)
        {
            using (var reader = DataPackage.GetReader(package))
            {
                var code = reader.ReadInt32();
                if (!Enum.IsDefined(typeof(ErrorCodes), code))
                {
                    throw new UnknownErrorCodeException(code);
                }

                this.errorCode = (ErrorCodes)code;
                this.errorId = new Guid(reader.ReadBytes(16));
            }
        }

        public ErrorCodes ErrorCode
        {
            get { return this.errorCode; }
        }

        public Guid ErrorId
        {
            get { return this.errorId; }
        }

        protected override void WriteData(BinaryWriter writer)
        {
            writer.Write((int)this.errorCode);
            writer.Write(this.errorId.ToByteArray());
        }
    }
}
