/*
 * Builds a file download request either from a received RawPackage or from a numeric file id, and
 * passes that input plus a package type tag down to DownloadRequestPackage.
 */
namespace RSyncLib.DataPackages.InitTaskPackages
{
    public class DownloadFilePackage : DownloadRequestPackage
    {

        /// <summary>
        /// Public constructors always tag the package as DownloadFilePackage.
        /// </summary>
        public DownloadFilePackage(RawPackage package)
            : this(PackageTypes.DownloadFilePackage, package)
        {
        }

        public DownloadFilePackage(long fileId)
            : this(PackageTypes.DownloadFilePackage, fileId)
        {
        }

        /// <summary>
        /// Protected overloads let derived packages send their own PackageTypes tag through this
        /// same constructor chain.
        /// </summary>
        protected DownloadFilePackage(PackageTypes packageType, RawPackage package)
            : base(packageType, package)
        {
        }

        protected DownloadFilePackage(PackageTypes packageType, long fileId)
            : base(packageType, fileId)
        {
        }
    }
}
