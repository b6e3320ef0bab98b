/*
 * Holds one file scan's aggregate counters as an entity built on InternalBase, which receives the
 * configuration, the configuration id and an optional data-access object through the second
 * constructor. Every value sits in a private field behind a get/set property that stores whatever
 * it is given, with no check. The field set matches FileStatisticsModel, except that this entity
 * has ExportType and lacks ErrorCount and ScannedItemCount.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;

public class FileScanStatisticsEntity : InternalBase
{
    /// <summary>
    /// The parameterless constructor leaves Id and the base-class values unset and all counters at
    /// zero. Callers that need the configuration wired in use the other constructor.
    /// </summary>
    public FileScanStatisticsEntity() { }

    /// <summary>
    /// Passes configurationId, not id, to the base as its second argument, then stores id in the
    /// inherited Id. When dbAccess is omitted it is null, and the base decides what that means.
    /// </summary>
    public FileScanStatisticsEntity(Configuration configuration, string configurationId, string id, IDbAccess? dbAccess = null)
        : base(configuration, configurationId, dbAccess)
    {
        this.Id = id;
    }

    /// <summary>
    /// Counters start at zero, so a statistic the scan never sets reads as 0 rather than as
    /// missing.
    /// </summary>
    private long totalFileCount;
    private long totalFileSize;
    private long totalFolderCount;
    private long totalPermissionCount;
    /// <summary>
    /// Nullable, so "not set" stays distinct from false. Its default is null, unlike the long
    /// counters.
    /// </summary>
    private bool? isOverLimit;
    private long totalSkippedFileCount;
    private long limitationCount;
    private long totalExternalPermissionCount;
    /// <summary>
    /// This is the only reference-typed field. It stays null until assigned, so readers should not
    /// assume an empty string.
    /// </summary>
    private string exportType;
    private long teamFoldersCount;
    private long teamFilesSize;
    private long teamFilesCount;
    private long orphanedFoldersCount;
    private long fileCountSharedExternally;
    private long folderCountSharedExternally;
    private long fileCountOwnedExternally;
    private long folderCountOwnedExternally;
    private long totalLibraryCount;
    private long totalLibraryCountEmpty;
    private long totalLibraryCountLastModifiedOver12Months;
    private long totalLibraryCountVersioningEnabled;
    private long totalCheckOutFiles;
    private long totalSiteCollectionAdministrators;
    private long negativeAclFolderCount;
    private long negativeAclFileCount;
    private long userRemovedCount;
    private long userDowngradedCount;

    /// <summary>
    /// None of the setters keep invariants between values. Nothing stops a subtotal such as
    /// TeamFilesCount from exceeding TotalFileCount, or any count from going negative.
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
        get =>this.totalFolderCount;
        set => this.totalFolderCount = value;
    }

    public long TotalPermissionCount
    {
        get => this.totalPermissionCount;
        set => this.totalPermissionCount = value;
    }

    /// <summary>
    /// Returns null when nothing was assigned, so callers must treat null, true and false as three
    /// separate cases.
    /// </summary>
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

    public string ExportType
    {
        get => this.exportType;
        set => this.exportType = value;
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

    /// <summary>
    /// The library counters are stored independently. Nothing here derives them from
    /// TotalLibraryCount or checks that they stay at or below it.
    /// </summary>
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

    /// <summary>
    /// The negative-ACL and user counters are plain stored values like the rest and are not
    /// computed from folder or file totals.
    /// </summary>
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
}
