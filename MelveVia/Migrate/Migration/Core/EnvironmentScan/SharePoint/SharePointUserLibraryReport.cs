/*
 * Per-user, per-library record of SharePoint scan results: names, created and modified dates, file
 * and folder counts and sizes, permission totals and a versioning flag. The library's id is held
 * in the inherited Id, and the counts are kept both with and without duplicates.
 */
using MelveVia.Migrate.Common;
using System;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointUserLibraryReport : InternalBase
    {
        /// <summary>
        /// All counts start at zero and the dates at DateTime.MinValue until they are set.
        /// </summary>
        public SharePointUserLibraryReport() { }

        /// <summary>
        /// The user id, configuration and optional database handle (null if omitted) go to the
        /// base, and the library id becomes Id.
        /// </summary>
        public SharePointUserLibraryReport(Configuration configuration, string userId, string libraryId, IDbAccess dbAccess = null) :
            base(configuration, userId, dbAccess)
        {
            Id = libraryId;
        }
        public string UserName { get; set; }

        public string LibraryName { get; set; }


        public DateTime Created { get; set; }


        public DateTime Modified { get; set; }

        /// <summary>
        /// Total size of library.
        /// </summary>
        public long TotalFileSize { get; set; }

        /// <summary>
        /// Total size of library, not including duplicate files.
        /// </summary>
        public long TotalUniqueFileSize { get; set; }
        /// <summary>
        /// Counts every file, while TotalUniqueFileCount counts files without duplicates, matching
        /// the split between TotalFileSize and TotalUniqueFileSize.
        /// </summary>
        public long TotalFileCount { get; set; }
        public long TotalFolderCount { get; set; }
        public long TotalCheckedOutFiles { get; set; }

        public long TotalExternalPermissionCount { get; set; }

        public long TotalPermissionCount { get; set; }

        public bool VersioningEnabled { get; set; }

        public long TotalUniqueFileCount { get; set; }

        public long TotalUniqueFolderCount { get; set; }

        public long TotalSiteCollectionAdministrators { get; set; }
    }
}
