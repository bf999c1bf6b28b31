/*
 * Numeric ids for package kinds, stored as ushort. Members form runs. An explicit value starts a
 * run, and each following member without one takes the previous value plus one. Source order does
 * not follow value order, and the runs leave gaps, such as 5018 to 5310. Inserting a member inside
 * a run renumbers every later member of that run.
 */
using System.Diagnostics.CodeAnalysis;

namespace RSyncLib
{
    [System.Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ChecksumsListPackage",Justification="Obsolete package.")]
    public enum PackageTypes : ushort
    {
        /// <summary>
        /// This run has 19 ids from 5000, so ErrorPackage is 5005 and ChangeFileNamePackage is
        /// 5018.
        /// </summary>
        AuthorizationPackage = 5000,
        OperationSuccessfulPackage,
        FileHashPackage,
        DataSizePackage,
        FileDataPackage,
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ErrorPackage", Justification = "Status Response code.")] ErrorPackage,
        CopyFileChunkPackage,
        WriteFileChunkPackage,
        ChecksumsListPackage,
        AddFilePackageV2,
        OverwriteFilePackageV2,
        AddDirectoryPackageV2,
        OverwriteDirectoryPackageV2,
        DeleteFilesPackage,
        DownloadFilePackage,
        DownloadFileByPartsPackage,
        FilePartRequestPackage,
        UploadThumbPackage,
        ChangeFileNamePackage,

       



        CancelUploadPackage = 5310,

        AddFilePackageV3 = 5330,
        OverwriteFilePackageV3,
        AddDirectoryPackageV3,
        OverwriteDirectoryPackageV3,

        ShareFileWithUserPackage = 5370,
        UnshareFileWithUserPackage,
        UnshareFileWithAllUsersPackage,

        /// <summary>
        /// Placed after 5372 but set to 4999, below the first run. PingPackage at 4998 is also
        /// placed out of value order.
        /// </summary>
        SidAuthorizationPackage = 4999,


         AddFilePackageV4 = 5430,
         OverwriteFilePackageV4,
         AddDirectoryPackageV4,
         OverwriteDirectoryPackageV4,

         /// <summary>
         /// With no explicit value these continue the V4 run, so AddSynchronizedFilePackage is 5434
         /// and AddEmptyDamagedFilePackage is 5436.
         /// </summary>
         AddSynchronizedFilePackage,
         AddSynchronizedDirectoryPackage,
         AddEmptyDamagedFilePackage,

         MoveFilePackage = 5450,

         AddSynchronizationRootPackageV1 = 5480,
         RemoveSynchronizationRootPackage,


         DownloadPreviousFileVersionPackage = 5521,

         DeletePreviousFileVersionPackage = 5541,
         DeleteAllPreviousVersionsPackage,

         TurnOnFileVersioningPackage = 5561,
         TurnOffFileVersioningPackage,

         PingPackage = 4998,

         AddDatabaseBackupFilePackage = 5631,
         SetUpNewDatabaseBackupPackage = 5691,

         /// <summary>
         /// These four are set by hand out of order and fill 5666 to 5669: Remove is 5666,
         /// AddFileV6 is 5667, OverwriteFileV6 is 5668 and Update is 5669.
         /// </summary>
         UpdateDatabaseBackupPackage = 5669,
         RemoveDatabaseBackupPackage = 5666,

         OverwriteFilePackageV6 = 5668,
         AddFilePackageV6 = 5667,

         DeflatedWriteFileChunkPackage = 5680,

         AddErrorReportLogsPackage = 5640,
         AddSuggestionPackage = 5641,

         ProductAuthorizationPackage = 6999,

         ChangeComputerNamePackage = 6000,

         /// <summary>
         /// ChangeRemoteLogoutFeaturePackage and ChangeFileOwnerPackage follow as 5671 and 5672.
         /// </summary>
         AlterFilePrivileges = 5670,
         ChangeRemoteLogoutFeaturePackage,
         ChangeFileOwnerPackage,

         AlterFilePrivilegesV2 = 5701,

        AddSynchronizationRootPackageV2 = 5780,

        UpdateSynchronizationRootSchedulePackage = 5782,


         RemoveSchedulePackage = 5720,
         UpdateOrCreateSchedulePackage,

         /// <summary>
         /// Nine ids run from 5790 to 5798, ending with SetUpNewDatabaseBackupPackageV2 at 5798.
         /// </summary>
         FilesSsnFulfillmentPackage = 5790,
        DbSSNFulfillmentPackage,
        FilesSSActPackage,
        DbSSActPackage,
        QuerySSNPackage,
        ResponseQuerySSNPackage,

        UpdateDatabaseBackupSchedulePackage,

        MigrateSynchronizationRootHandler,
        SetUpNewDatabaseBackupPackageV2,

        /// <summary>
        /// Sits just after ChangeComputerNamePackage at 6000, and the next three members take 6002
        /// to 6004.
        /// </summary>
        DownloadTbFile=6001,

        DownloadPhFile,
        DownloadArchivedFolderPackage,

        DownloadIfFile,

        AddErrorReportLogsPackageV2 = 5740,

        /// <summary>
        /// Eleven ids run from 5800, so ChecksumPackage is 5810, below SessionAuthenticationPackage
        /// at 5900.
        /// </summary>
        SsoAuthenticationPackage = 5800,
        CommitPackage,
        UpdatePackage,

        AddTwoWaySynchronizationPackage,
        AttachToTwoWaySynchronizationPackage,
        DetachFromTwoWaySynchronizationPackage,
        RemoveTwoWaySynchronizationPackage,

        CommitFinalPackage,

        ConflictedPackage,

        DeleteWithRevisionCheckPackage,

        ChecksumPackage,


        SessionAuthenticationPackage = 5900,

        AddFilePackageV7 = 5901,

        OverwriteDirectoryPackageV5 = 9000,

        /// <summary>
        /// MultiUploadPackage and MultiUploadResults follow as 9004 and 9005.
        /// </summary>
        Reserved9003 = 9003,

        MultiUploadPackage,

        MultiUploadResults,

        /// <summary>
        /// Nine ids run from 10001 to 10009, ending with NaiveAuthenticationPackage.
        /// </summary>
        ConfigurationPackage = 10001,
        CommitPackageV2,

        ChangeRemoteCommandStatusPackage,

        LockFilePackage,
        UnlockFilePackage,
        OverwriteFilePackageV8,
        SetVersionCommentPackage,

        AddErrorReportLogsPackageV3,

        NaiveAuthenticationPackage
    }
}
