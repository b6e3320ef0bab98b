/*
 * Obsolete Google Drive analysis result: the Google Drive totals plus raw permission, item and
 * difference collections and path-depth counts.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    [Obsolete]
    public class DriveReportAnalysisData : GoogleDriveReportAnalysisData
    {
        public DriveReportAnalysisData()
        {
        }
        /// <summary>
        /// Unlike the zero-initialized counts below, these four collections start null until a
        /// caller fills them.
        /// </summary>
        public List<UniqueDrivePermission> UniquePermissions { get; set; }
        public IEnumerable<DriveFileReportItem> Data { get; set; }
        public IEnumerable<DriveItemDifferences> Differences { get; set; }
        public IEnumerable<SimpleDrivePermission> Permissions { get; set; }
        public long FileCountTooDeep { get; set; } = 0;
        public long FolderCountTooDeep { get; set; } = 0;
        public long MaxPathDepth { get; set; } = 0;

    }
}
