using System.IO;
using RSyncLib.Exceptions;

namespace RSyncLib.DataPackages
{
    /// <summary>
    /// A typed package: built from values to be sent, or from a received RawPackage of its type.
    /// </summary>
    public abstract class DataPackage
    {
        private readonly PackageTypes packageType;

        /// <summary>
        /// Builds a package to send.
        /// </summary>
        protected DataPackage(PackageTypes packageType)
        {
            this.packageType = packageType;
        }

        /// <summary>
        /// Checks that the received package has the expected type; the derived class reads its
        /// values from the package data.
        /// </summary>
        /// <exception cref="WrongPackageTypeException">the package has another type</exception>
        protected DataPackage(PackageTypes packageType, RawPackage package)
            : this(packageType)
        {
            if (package.PackageType != (ushort)packageType)
            {
                throw new WrongPackageTypeException(package, packageType);
            }
        }

        /// <summary>
        /// Gets the package type.
        /// </summary>
        public PackageTypes PackageType
        {
            get { return this.packageType; }
        }

        /// <summary>
        /// Builds the RawPackage that carries this package on the wire.
        /// </summary>
        public RawPackage GetRawPackage()
        {
            using (var data = new MemoryStream())
            {
                using (var writer = new BinaryWriter(data))
                {
                    this.WriteData(writer);
                }

                return new RawPackage(this.packageType, data.ToArray());
            }
        }

        /// <summary>
        /// Writes the package values; a package without values writes nothing.
        /// </summary>
        protected virtual void WriteData(BinaryWriter writer)
        {
        }

        /// <summary>
        /// Gives a reader over the data of a received package.
        /// </summary>
        protected static BinaryReader GetReader(RawPackage package)
        {
            return new BinaryReader(new MemoryStream(package.Data));
        }
    }
}
