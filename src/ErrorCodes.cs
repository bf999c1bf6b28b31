/*
 * Error codes for the library. Ok is 0, the other members count up by one from 1000, and
 * InternalError is set apart at 1100.
 */
namespace RSyncLib
{
    [System.Serializable]
    public enum ErrorCodes
    {
        Ok,
        /// <summary>
        /// Each member after this one takes the previous value plus one, so FileNotFound is 1002
        /// and DatabaseBackupsNumberExceeded is 1036. Inserting a member here renumbers every later
        /// code.
        /// </summary>
        AuthenticationFailed = 1000,
        AuthorizationFailed,
        FileNotFound,
        FileLocked,
        FileAlreadyExists,
        FileReadError,
        FileAccessDenied,
        UserOrAccountNotExist,
        QuotaExceeded,
        UserDirectoryNotFound,
        AccountExpired,
        ProtocolViolation,
        AccountNotActivated,
        FolderLocked,
        CannotShareSynchronizedFile,
        OperationNotPermitted,
        SynchronizationRootNotFound,
        SynchronizationRootAlreadyExists,
        CannotShareToSelf,
        CannotShareTwoFilesWithEqualNameToOneUser,
        FileVersionNotFound,
        FileUnderVersionControl,
        DatabaseBackupNotFound,
        SystemNotFound,
        NoAccesToSystem,
        OnlyDeletePermission,
        GroupNotFound,
        ScheduleNotFound,
        TransferGroupNotFound,
        ThumbNotAvaliable,
        RecursiveDeleteNotSupported,
        FileRevisionMismatch,
        FileIsSpecialViolation,
        TransferLimitExceeded,
        FileHashInconsistent,
        FileSizeExceeded,
        DatabaseBackupsNumberExceeded,
        /// <summary>
        /// Given an explicit value, so it stays 1100 however many members come before it.
        /// </summary>
        InternalError = 1100,
    }
}
