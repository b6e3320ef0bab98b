/*
 * Holds one file system scan result: a count for each access right, a limited-access flag with its
 * reason, and negative ACL figures for removed members and downgraded roles. Both constructors set
 * the two strings to empty, so they start non-null whichever one is used.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public class FileSystemEnvironmentScanUnit: BaseEnvironmentScanUnit
    {
        public FileSystemEnvironmentScanUnit()
        {
            LimitedAccessReason = string.Empty;
            RestrictionType = string.Empty;
        }
        /// <summary>
        /// Hands the validation result to the base constructor, then resets both strings to empty,
        /// the same as the parameterless constructor.
        /// </summary>
        public FileSystemEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult)
        {
            LimitedAccessReason = string.Empty;
            RestrictionType = string.Empty;
        }

        public int FullControl { get; set; }
        public int TraverseFolderExecuteFile { get; set; }
        public int ListFolderReadData { get; set; }
        public int ReadAttributes { get; set; }
        public int ReadExtendedAttributes { get; set; }
        public int CreateFilesWriteData { get; set; }
        public int CreateFoldersAppendData { get; set; }
        public int WriteAttributes { get; set; }
        public int WriteExtendedAttributes { get; set; }
        public int DeleteSubdirectoriesAndFiles { get; set; }
        public int Remove { get; set; }
        public int ReadPermissions { get; set; }
        public int ChangePermissions { get; set; }
        public int TakeOwnership { get; set; }
        /// <summary>
        /// Starts false, and LimitedAccessReason stays empty unless a caller sets both.
        /// </summary>
        public bool RequiresLimitedAccess { get; set; } = false;
        public string LimitedAccessReason { get; set; } = string.Empty;
        // negative ACL metrics
        public int RemovedMembersCount { get; set; }
        public int DowngradedRolesCount { get; set; }
        public string RestrictionType { get; set; } = string.Empty;
    }
}
