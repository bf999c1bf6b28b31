/*
 * Abstract layer for download requests that forwards the type tag, with either a RawPackage or a
 * file id, to SingleFileOperationPackage.
 */
namespace RSyncLib.DataPackages.InitTaskPackages
{
    public abstract class DownloadRequestPackage : SingleFileOperationPackage
    {

        public DownloadRequestPackage(PackageTypes type, RawPackage package)
            : base(type, package)
        {
        }

        public DownloadRequestPackage(PackageTypes type, long fileId)
            : base(type, fileId)
        {
        }
    }
}
