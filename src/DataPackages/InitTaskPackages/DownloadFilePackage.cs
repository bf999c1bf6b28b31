namespace RSyncLib.DataPackages.InitTaskPackages
{
    public class DownloadFilePackage : DownloadRequestPackage
    {

        /// <summary>
        /// Public constructors always tag the package as DOWNLOAD_FILE.
        /// </summary>
        public DownloadFilePackage(RawPackage package)
            : this(PackageTypes.DOWNLOAD_FILE, package)
        {
        }

        public DownloadFilePackage(long fileId)
            : this(PackageTypes.DOWNLOAD_FILE, fileId)
        {
        }

        /// <summary>
        /// Derived requests pass their own package type here.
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
