/*
 * Plain property bags that carry environment scan summaries. A shared base holds the reporting
 * window, report type, export domain, scan start and end times and status. A file-scan subclass
 * adds folder, file, permission, library and sharing counts, and a mail-scan subclass adds email,
 * folder, size and error totals. EnvironmentScanPortalData bundles one summary of each kind with a
 * license key. No type here has logic; values are set and read by other code.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// Fields shared by both scan summaries; the nullable DateTime values stay null when unset
    /// rather than defaulting to DateTime.MinValue.
    /// </summary>
    public class EnvironmentScanCommonPortalData
    {

        public System.DateTime? From { get; set; }

        public System.DateTime? To { get; set; }

        public string ReportType { get; set; }

        public string ExportDomain { get; set; }

        public System.DateTime? ScanStartDate { get; set; }

        public System.DateTime? ScanEndDate { get; set; }

        public string Status { get; set; }

    }

    /// <summary>
    /// The non-nullable counts here default to 0 when never assigned, so a summary built without
    /// them reads as zero.
    /// </summary>
    public class EnvironmentScanFileScanPortalData : EnvironmentScanCommonPortalData
    {
        public long UniqueFolderCount { get; set; }

        public long UniqueFileCount { get; set; }

        public long TotalFolderCount { get; set; }

        public long TotalFileCount { get; set; }

        public long TotalPermissionCount { get; set; }

        public long UniquePermissionCount { get; set; }

        public long UniqueFileSize { get; set; }

        public long TotalFileSize { get; set; }

        public MigrationLimitType MigrationLimit { get; set; }

        public long TotalSkippedFilesCount { get; set; }

        public long ErrorCount { get; set; }

        public long LimitationCount { get; set; }

        public long TotalExternalPermissionCount { get; set; }

        /// <summary>
        /// Stays null unless a caller assigns a dictionary, so readers have to allow for that.
        /// </summary>
        public Dictionary<string, string> RootFolderOwner { get; set; }

        /// <summary>
        /// From here on the counts are nullable, letting a consumer tell a count that was never set
        /// (null) apart from a measured 0.
        /// </summary>
        public long? TotalSiteCollectionAdministrators { get; set; }

        public long? TotalLibraryCountLastModifiedOver12Months { get; set; }

        public long? TotalLibraryCountEmpty { get; set; }

        public long? TotalLibraryCountVersioningEnabled { get; set; }

        public long? TotalLibraryCount { get; set; }

        public long? TotalCheckedOutFiles { get; set; }

        public long? FolderCountSharedExternally { get; set; }

        public long? FileCountSharedExternally { get; set; }

        public long? FolderCountOwnedExternally { get; set; }

        public long? FileCountOwnedExternally { get; set; }

        public long? UniqueDomainUsers { get; set; }

        public long? UniqueExternalUsers { get; set; }

        public long? UsersDifferentfromOwnerCount { get; set; }

        public long? TeamFoldersCount { get; set; }

        public long? TeamFilesSize { get; set; }

        public long? TeamFilesCount { get; set; }
        public long? NegativeAclFolderCount { get; set; }

        public long? NegativeAclFileCount { get; set; }

        public long? UserRemovedCount { get; set; }

        public long? UserDowngradedCount { get; set; }
    }

    /// <summary>
    /// Unlike most of the file-scan counts, every total here is non-nullable and reads as 0 when
    /// unset.
    /// </summary>
    public class EnvironmentScanMailScanPortalData : EnvironmentScanCommonPortalData
    {
        public long TotalEmails { get; set; }

        public long TotalFolders { get; set; }

        public long TotalSizeBytes { get; set; }
        public long TotalErrors { get; set; }
    }

    /// <summary>
    /// Either summary reference is null until assigned, so a bundle may carry only a file scan or
    /// only a mail scan.
    /// </summary>
    public class EnvironmentScanPortalData
    {
        public EnvironmentScanFileScanPortalData FileScanReport { get; set; }

        public EnvironmentScanMailScanPortalData MailScanReport { get; set; }

        public string LicenseKey { get; set; }
    }
}
