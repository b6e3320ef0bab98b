/*
 * Collects file scan totals into a plain model with no base class, filled from a dictionary
 * through EnvironmentStatisticsHelper. It carries the counters of FileScanStatisticsEntity without
 * ExportType, plus ErrorCount and ScannedItemCount. Each property only reads or writes its backing
 * field, with no check on range or on how the values relate to one another.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Models;

public class FileStatisticsModel
{
    /// <summary>
    /// A new instance has every counter at zero and IsOverLimit null until something assigns them.
    /// </summary>
    public FileStatisticsModel() { }

    private long totalFileCount;
    private long totalFileSize;
    private long totalFolderCount;
    private long totalPermissionCount;
    /// <summary>
    /// Nullable, so an unknown result stays distinct from false; consumers must handle all three
    /// states.
    /// </summary>
    private bool? isOverLimit;
    private long totalSkippedFileCount;
    /// <summary>
    /// ErrorCount has no counterpart field in FileScanStatisticsEntity.
    /// </summary>
    private long errorCount;
    private long limitationCount;
    private long totalExternalPermissionCount;
    /// <summary>
    /// ScannedItemCount likewise exists only on this model, not on the entity.
    /// </summary>
    private long scannedItemCount;
    private long teamFoldersCount;
    private long teamFilesSize;
    private long teamFilesCount;
    private long orphanedFoldersCount;
    /// <summary>
    /// Files and folders each keep separate counts for shared externally and owned externally: four
    /// independent values that this code never sums or cross-checks.
    /// </summary>
    private long fileCountSharedExternally;
    private long folderCountSharedExternally;
    private long fileCountOwnedExternally;
    private long folderCountOwnedExternally;
    /// <summary>
    /// The library counters are stored separately; TotalLibraryCount is not computed from the other
    /// three, and nothing bounds them by it.
    /// </summary>
    private long totalLibraryCount;
    private long totalLibraryCountEmpty;
    private long totalLibraryCountLastModifiedOver12Months;
    private long totalLibraryCountVersioningEnabled;
    private long totalCheckOutFiles;
    private long totalSiteCollectionAdministrators;
    /// <summary>
    /// The negative-ACL counts for folders and files are independent of TotalFolderCount and
    /// TotalFileCount here.
    /// </summary>
    private long negativeAclFolderCount;
    private long negativeAclFileCount;
    /// <summary>
    /// The user removed and downgraded counters are plain values with no rule tying them to
    /// TotalPermissionCount.
    /// </summary>
    private long userRemovedCount;
    private long userDowngradedCount;

    /// <summary>
    /// Like every property below, this is a plain pass-through to its field: no validation, no side
    /// effects and no change notification.
    /// </summary>
    public long TotalFileCount
    {
        get => this.totalFileCount;
        set => this.totalFileCount = value;
    }

    public long TotalFileSize
    {
        get => this.totalFileSize;
        set => this.totalFileSize = value;
    }

    public long TotalFolderCount
    {
        get => this.totalFolderCount;
        set => this.totalFolderCount = value;
    }

    public long TotalPermissionCount
    {
        get => this.totalPermissionCount;
        set => this.totalPermissionCount = value;
    }

    public bool? IsOverLimit
    {
        get => this.isOverLimit;
        set => this.isOverLimit = value;
    }

    public long TotalSkippedFileCount
    {
        get => this.totalSkippedFileCount;
        set => this.totalSkippedFileCount = value;
    }

    public long ErrorCount
    {
        get => this.errorCount;
        set => this.errorCount = value;
    }

    public long LimitationCount
    {
        get => this.limitationCount;
        set => this.limitationCount = value;
    }

    public long TotalExternalPermissionCount
    {
        get => this.totalExternalPermissionCount;
        set => this.totalExternalPermissionCount = value;
    }

    public long ScannedItemCount
    {
        get => scannedItemCount;
        set => scannedItemCount = value;
    }

    public long TeamFoldersCount
    {
        get => this.teamFoldersCount;
        set => this.teamFoldersCount = value;
    }

    public long TeamFilesSize
    {
        get => this.teamFilesSize;
        set => this.teamFilesSize = value;
    }

    public long TeamFilesCount
    {
        get => this.teamFilesCount;
        set => this.teamFilesCount = value;
    }

    public long OrphanedFoldersCount
    {
        get => this.orphanedFoldersCount;
        set => this.orphanedFoldersCount = value;
    }

    public long FileCountSharedExternally
    {
        get => this.fileCountSharedExternally;
        set => this.fileCountSharedExternally = value;
    }

    public long FolderCountSharedExternally
    {
        get => this.folderCountSharedExternally;
        set => this.folderCountSharedExternally = value;
    }

    public long FileCountOwnedExternally
    {
        get => this.fileCountOwnedExternally;
        set => this.fileCountOwnedExternally = value;
    }

    public long FolderCountOwnedExternally
    {
        get => this.folderCountOwnedExternally;
        set => this.folderCountOwnedExternally = value;
    }

    public long TotalLibraryCount
    {
        get => this.totalLibraryCount;
        set => this.totalLibraryCount = value;
    }

    public long TotalLibraryCountEmpty
    {
        get => totalLibraryCountEmpty;
        set => totalLibraryCountEmpty = value;
    }

    public long TotalLibraryCountLastModifiedOver12Months
    {
        get => totalLibraryCountLastModifiedOver12Months;
        set => totalLibraryCountLastModifiedOver12Months = value;
    }

    public long TotalLibraryCountVersioningEnabled
    {
        get => totalLibraryCountVersioningEnabled;
        set => totalLibraryCountVersioningEnabled = value;
    }

    public long TotalCheckOutFiles
    {
        get => this.totalCheckOutFiles;
        set => this.totalCheckOutFiles = value;
    }

    public long TotalSiteCollectionAdministrators
    {
        get => this.totalSiteCollectionAdministrators;
        set => this.totalSiteCollectionAdministrators = value;
    }

    public long NegativeAclFolderCount
    {
        get => this.negativeAclFolderCount;
        set => this.negativeAclFolderCount = value;
    }

    public long NegativeAclFileCount
    {
        get => this.negativeAclFileCount;
        set => this.negativeAclFileCount = value;
    }

    public long UserRemovedCount
    {
        get => this.userRemovedCount;
        set => this.userRemovedCount = value;
    }

    public long UserDowngradedCount
    {
        get => this.userDowngradedCount;
        set => this.userDowngradedCount = value;
    }

    /// <summary>
    /// Returns whatever the helper builds for this type. Key mapping, type conversion and the
    /// handling of missing entries all live in EnvironmentStatisticsHelper, not here.
    /// </summary>
    public static FileStatisticsModel BuildFromDictionary(Dictionary<string, object> values)
    {
        return EnvironmentStatisticsHelper.BuildFromDictionary<FileStatisticsModel>(values);
    }
}
