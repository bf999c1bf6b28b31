namespace RSyncLib.DataPackages.InitTaskPackages
{
	public abstract class UploadDirectoryPackage : UploadRequestPackage
	{
		/// <summary>
		/// Received data is handed whole to the base constructor.
		/// </summary>
		public UploadDirectoryPackage(PackageTypes type, RawPackage package)
			: base(type, package)
		{

		}

		/// <summary>
		/// Directory uploads always pass CompressionType.Uncompressed; callers cannot choose a compression
		/// type here.
		/// </summary>
		public UploadDirectoryPackage(PackageTypes type, string fileName, System.DateTime lastLocalModificationDate,
			byte attributes, string localPath, string status, byte encryptionType)
			: base(type, fileName, lastLocalModificationDate, attributes, localPath, status, encryptionType, CompressionType.
																								Uncompressed)
		{

		}
	}
}
