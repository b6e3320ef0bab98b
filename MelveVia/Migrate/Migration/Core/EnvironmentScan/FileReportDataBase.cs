using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// Shared report totals for every file-style scan; subclasses add per-source counts and copy
    /// these through the copy constructor.
    /// </summary>
    public class FileReportDataBase
    {
        public FileReportDataBase()
        {
        }

        /// <summary>
        /// Copies every total from baseData so a derived report can be built from a generic one; a
        /// field added to this class must also be copied here or it resets to its default. baseData
        /// must not be null.
        /// </summary>
        public FileReportDataBase(FileReportDataBase baseData)
        {
            this.From = baseData.From;
            this.To = baseData.To;
            this.UniqueFileCount = baseData.UniqueFileCount;
            this.UniqueFolderCount = baseData.UniqueFolderCount;
            this.TotalFileCount = baseData.TotalFileCount;
            this.TotalFolderCount = baseData.TotalFolderCount;
            this.TotalPermissionCount = baseData.TotalPermissionCount;
            this.UniqueFileSize = baseData.UniqueFileSize;
            this.TotalFileSize = baseData.TotalFileSize;
            this.MigrationLimit = baseData.MigrationLimit;
            this.ErrorCount = baseData.ErrorCount;
            this.LimitationCount = baseData.LimitationCount;
            this.TotalSkippedFilesCount = baseData.TotalSkippedFilesCount;
            this.TotalExternalPermissionCount = baseData.TotalExternalPermissionCount;
            this.TotalUserLevelErrors = baseData.TotalUserLevelErrors;
            this.TotalUniqueUserLevelErrors = baseData.TotalUniqueUserLevelErrors;
            this.ScannedItemCount = baseData.ScannedItemCount;
            // A null breakdown on the source becomes an empty list, so readers never meet null
            // here.
            this.ScannedTypeBreakdown = baseData.ScannedTypeBreakdown ?? new List<KeyValuePair<string, long>>();
            this.NegativeAclFolderCount = baseData.NegativeAclFolderCount;
            this.NegativeAclFileCount = baseData.NegativeAclFileCount;
            this.UserRemovedCount = baseData.UserRemovedCount;
            this.UserDowngradedCount = baseData.UserDowngradedCount;
        }

        /// <summary>
        /// From
        /// </summary>
        public DateTime? From { get; set; } = null;

        /// <summary>
        /// To
        /// </summary>
        public DateTime? To { get; set; } = null;

        /// <summary>
        /// Folder Count
        /// </summary>
        public long UniqueFolderCount { get; set; } = 0;

        /// <summary>
        /// File Count
        /// </summary>
        public long UniqueFileCount { get; set; } = 0;

        /// <summary>
        /// Folder Count
        /// </summary>
        public long TotalFolderCount { get; set; } = 0;

        /// <summary>
        /// File Count
        /// </summary>
        public long TotalFileCount { get; set; } = 0;

        /// <summary>
        /// Total number of Permissions in the whole Report data set
        /// </summary>
        public long TotalPermissionCount { get; set; } = 0;

        /// <summary>
        /// File Size, for unique files
        /// </summary>
        public long UniqueFileSize { get; set; } = 0;

        /// <summary>
        /// File Size, for all files
        /// </summary>
        public long TotalFileSize { get; set; } = 0;


        /// <summary>
        /// Not initialised, so a new instance holds the enum's zero value.
        /// </summary>
        public MigrationLimitType MigrationLimit { get; set; }

        public long TotalSkippedFilesCount { get; set; } = 0;

        /// <summary>
        /// Analysis Error count for Limitation Types in a Validation Error Results (not UserLevelError)
        /// </summary>
        public long ErrorCount { get; set; } = 0;

        /// <summary>
        /// Analysis Error count for Limitation Types in a Validation Limitation Results (not UserLevelLimited)
        /// </summary>
        public long LimitationCount { get; set; } = 0;

        // Analysis Errors are supersets of the following. Do not add from these values
        public long TotalExternalPermissionCount { get; set; } = 0;
        /// <summary>
        /// Part of ErrorCount, so never add it to ErrorCount again.
        /// </summary>
        public long TotalUserLevelErrors { get; set; } = 0;
        public long TotalUniqueUserLevelErrors { get; set; } = 0;

        /// <summary>
        /// Counted apart from the unique and total file and folder counts.
        /// </summary>
        public long ScannedItemCount { get; set; } = 0;

        /// <summary>
        /// Pairs of a type name and its count; a list, so the same name may appear more than once.
        /// </summary>
        public List<KeyValuePair<string, long>> ScannedTypeBreakdown { get; set; } = new List<KeyValuePair<string, long>>();

        // negative ACL policy metrics
        public long NegativeAclFolderCount { get; set; }
        /// <summary>
        /// Counts stay at zero unless a negative ACL policy is applied.
        /// </summary>
        public long NegativeAclFileCount { get; set; }
        public long UserRemovedCount { get; set; }
        public long UserDowngradedCount { get; set; }
    }
}
