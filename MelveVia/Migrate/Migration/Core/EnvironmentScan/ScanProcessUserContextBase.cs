namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// Holds uploaded User information.
    /// Used to hold user information after UploadScanUsers, so we can use it later
    /// and not requery, while process the related report web service.
    /// Also holds user count information, such as how many files or folders were scan
    /// during the scan process, which is used to determine if we are no going over migrating limit.
    /// </summary>
    /// <remarks>
    /// Note that this class holds an internal type that is being used across other system legacy classes.
    /// </remarks>
    public class ScanProcessUserContextBase
    {
        /// <summary>
        /// Counts start at zero, so IsZeroItems is true until a scan fills them.
        /// </summary>
        public ScanProcessUserContextBase()
        {
            UserFilesCount = 0;
            UserFoldersCount = 0;
        }

        /// <summary>
        /// Runs the parameterless constructor first so the counts are reset.
        /// </summary>
        public ScanProcessUserContextBase(string exportName, string importName, string rootFolder, string importType) : this()
        {
            ExportName = exportName;
            ImportName = importName;
            RootFolder = rootFolder;
            ImportType = importType;
        }

        /// <summary>
        /// Tells how many files this user folder has,
        /// including the files in all its sub-folders.
        /// </summary>
        public long UserFilesCount { get; set; }

        /// <summary>
        /// Tells how many folders this user folder has,
        /// including all its sub-folders.
        /// </summary>
        public long UserFoldersCount { get; set; }

        /// <summary>
        /// Tells how many files and folders we were not able to scan due to errors.
        /// </summary>
        public long TotalSkippedFilesCount { get; set; }

        /// <summary>
        /// The total stated sizes in bytes that tell the magnitude of all items that the user has.
        /// </summary>
        public long TotalFileSize { get; set; }

        /// <summary>
        /// This field looks reserved to deal with scan permission errors, but seems to be perhaps missing.
        /// </summary>
        public long TotalPermissionCount { get; set; }

        public string ExportName { get; set; }
        public string RootFolder { get; set; }
        public string ImportName { get; set; }
        public string ImportType { get; set; }
        public int FolderToScanPathDeep { get; set; }

        /// <summary>Scan process execution status.</summary>
        public enum ScanProcessStatus
        {
            NotRun, Completed, NoData, Failed,

            // Values that callers name and that had no member of their own.
            Warning, Stopped,

            // Other spellings that callers use for the values above.
            None = NotRun, Success = Completed, ZeroItems = NoData, Empty = NoData, Error = Failed,
        }

        /// <summary>
        /// Defaults to NotRun, the first enum value.
        /// </summary>
        public ScanProcessStatus ScanStatus { get; set; }

        public string ScanStatusDescription
        {
            get
            {
                // Unknown values fall back to "Not Run", the same text as NotRun.
                switch (ScanStatus)
                {
                    case ScanProcessStatus.NotRun: return "Not Run";
                    case ScanProcessStatus.Completed: return "Success";
                    case ScanProcessStatus.NoData: return "No Data";
                    case ScanProcessStatus.Failed: return "Scan Failed";
                    
                    default: return "Not Run";
                }
            }
        }

        /// <summary>
        /// Tells if there are no items to scan. We use the Counters provided by the system
        /// while performing the version 4.9- legacy Scan or Fetch processes.
        /// </summary>
        /// <returns>
        /// True if there's zero items to scan; false, otherwise.
        /// </returns>
        public bool IsZeroItems
        {
            get
            {
                // Skipped items count, so a user whose every item failed is not reported as empty.
                // TotalFileSize and TotalPermissionCount are not considered.
                return UserFilesCount + UserFoldersCount + TotalSkippedFilesCount == 0;
            }
        }
    }
}
