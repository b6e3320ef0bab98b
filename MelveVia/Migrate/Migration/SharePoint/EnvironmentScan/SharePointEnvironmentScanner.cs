/*
 * Scans one SharePoint or OneDrive site and writes per-item report rows plus running totals.
 * Process stores the options, sets up validators and runs ProcessItem on a thread-pool task.
 * ProcessItem filters the export type, resolves the site URL through Graph for team and SharePoint
 * types, picks a report reader and hands both to ProcessList. Per-item work flows through
 * CreateReportRow, InsertReportRow, CheckSharingForItem and ExtractAndSaveRoleAssignments. These
 * update the shared _statistics entity, per-user counters on the scan context, and per-library
 * counters in _sharePointDb keyed by the list Id. The link-count map _checkedOutList lets a child
 * item reuse its parent's anonymous-link count.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.Microsoft.Service;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi;
using HtmlAgilityPack;
using Newtonsoft.Json;
using NLog;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using IOneDriveConfig = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveConfig;
using GraphConfigurationResolver = global::MelveVia.Migrate.Migration.Microsoft.GraphConfigurationResolver;

namespace MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;

public partial class SharePointEnvironmentScanner : EnvironmentScanner<SharePointOneDriveEnvironmentScanUnit, SharePointOneDriveEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
{
    /// <summary>
    /// Supplies the report reader for the item; GetSharePointServiceReaderReport chooses which
    /// factory method to call.
    /// </summary>
    private readonly ISharePointServiceFactory _sharePointServiceFactory;
    /// <summary>
    /// Holds one SharePointUserLibraryReport row per library, keyed by the list Id as a string.
    /// InitDbUserRow saves the row, and InsertReportRow and ExtractAndSaveRoleAssignments increment
    /// counters on a row with that same key.
    /// </summary>
    private readonly IDbAccess _sharePointDb;
    /// <summary>
    /// Optional; when it is null, InsertReportRow skips the limited-access analysis and the
    /// negative ACL statistics.
    /// </summary>
    private ISharePointPermissionCache? _sharePointPermissionCache;

    private readonly Logger _logger = LogManager.GetLogger(nameof(SharePointEnvironmentScanner));

    /// <summary>
    /// Maps an item UniqueId to the anonymous-link count used for it. Items whose parent already
    /// has an entry take the parent's count instead of their own.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _checkedOutList = new ConcurrentDictionary<string, int>();

    // Define a set of "sensitive" role definition IDs
    private readonly HashSet<RoleDefId> _sensitiveRoleIds = new()
    {
        RoleDefId.Contribute,
        RoleDefId.Design,
        RoleDefId.FullControl,
        RoleDefId.Edit,
        RoleDefId.Read,
        RoleDefId.Viewer
    };


    /// <summary>
    /// Besides the base setup, opens a second store for library-level rows under the application
    /// name.
    /// </summary>
    public SharePointEnvironmentScanner(Configuration configuration, ISharePointServiceFactory sharePointServiceFactory, IHtmlFileReportWriter htmlReportWriter, IDbAccessCreator dbAccessCreator)
        : base(configuration, htmlReportWriter, dbAccessCreator)
    {
        _sharePointServiceFactory = sharePointServiceFactory;

        _sharePointDb = dbAccessCreator.Create(configuration,
            typeof(SharePointUserLibraryReport),
            _configuration.ApplicationName,
            true,
            false);
    }


    /// <summary>
    /// Runs the base validators first, then appends the external-sharing validator to the same
    /// list.
    /// </summary>
    protected override void InitValidators()
    {
        base.InitValidators();
        _exchangeScanItemValidators.Add(new SharePointExternalSharedItemValidator());
    }

    /// <summary>
    /// Options is set before InitValidators runs. The synchronous scan runs inside Task.Run, and
    /// ProcessItem catches its own exceptions, so awaiting this task does not surface scan
    /// failures.
    /// </summary>
    public async Task Process(EnvironmentScanProcessOptions options)
    {
        Options = options;
        InitValidators();
        await Task.Run(() => ProcessItem(options.ItemToScan));
    }

    /// <summary>
    /// Uses two catch levels. Failures after the item context exists go to HandleGlobalException
    /// with the item. Failures in building the context, initialising statistics or checking the
    /// admin URL reach the outer catch, which reports them by export user name.
    /// </summary>
    private void ProcessItem(ItemToScan item)
    {
        try
        {
            var itemContext = new SharePointItemContext(item);
            InitStatisticsDb(itemContext.Item.ItemKey.ToString(), itemContext.Item.ExportType);

            // Runs before the inner try, so an exception from this check is reported by the outer
            // catch rather than by HandleGlobalException.
            if (_configuration.MigrationPlatform == MigrationPlatformExport.OneDrive)
            {
                OneDriveHelper.GetCheckSharePointAdminUrl(
                    _configuration.ExchangeWsDomainNameExport,
                    _configuration.SharePointHybridExport,
                    _configuration.SharePointAdminUrlExport);
            }

            try
            {
                // Unsupported export types end the scan without an error; the finally block still
                // saves statistics.
                if (!IsDestinationPlatformSupported(itemContext.Item.ExportType))
                {
                    return;
                }

                // Must come first because the reader is built from itemContext.SiteUrl, which this
                // call may replace with the group's SharePoint URL.
                TryFixSiteUrlForGraph(itemContext);
                ProcessList(itemContext, GetSharePointServiceReaderReport(itemContext));
            }
            catch (Exception exceptionProcessItem)
            {
                HandleGlobalException(exceptionProcessItem, itemContext.Item, true);
            }
        }
        catch (Exception ex)
        {
            // The item may be null here, so the error is filed under an empty user name in that
            // case.
            var exportUserName = item == null ? string.Empty : item.ExportUserName;
            _logger.Error(ex, LogMessages.SHPT_PROCESS_ITEM_FAILED, exportUserName);
            AddError(exportUserName,
                $"{UiStrings.GlobalExceptionOccurred} {exportUserName}. {ex.GetFlattenedMessage()}",
                true);
        }
        finally
        {
            // Runs on every path, including the early return and both catch blocks.
            SaveStatistics();
        }
    }

    /// <summary>
    /// Exact, case-sensitive match against four enum names. A null or differently cased export type
    /// matches none and returns false.
    /// </summary>
    private bool IsDestinationPlatformSupported(string exportType)
    {
        return new List<string>
        {
                nameof(PermissionScanExportType.TeamDrive),
                nameof(PermissionScanExportType.OneDriveLight),
                nameof(PermissionScanExportType.TeamDriveLight),
                nameof(PermissionScanExportType.Sharepoint)
        }.Any(x => x == exportType);
    }

    /// <summary>
    /// Same kind of match as above but over three names; OneDriveLight is not among them.
    /// </summary>
    private bool IsOneDriveExportType(string exportType)
    {
        return new List<string>
        {
                nameof(PermissionScanExportType.TeamDrive),
                nameof(PermissionScanExportType.TeamDriveLight),
                nameof(PermissionScanExportType.Sharepoint)
        }.Contains(exportType);
    }

    /// <summary>
    /// Non-OneDrive platforms get the on-premises reader. OneDrive with the migration API flag gets
    /// the migration API reader, and all other cases get the standard online reader.
    /// </summary>
    private ISharePointReportServiceReader GetSharePointServiceReaderReport(SharePointItemContext itemContext)
    {
        if (_configuration.MigrationPlatform != MigrationPlatformExport.OneDrive)
        {
            return _sharePointServiceFactory.SharePointOnPremiseServiceReaderReport(
                itemContext.Item.ImportUserName,
                itemContext.SiteUrl);
        }

        if (_configuration.SharePointOnlineMigrationApiExport)
        {
            // True only when ImportType parses to UserMailbox; a null or unparsable value gives
            // false.
            var isMailboxMigration = Enum.TryParse<UserType>(itemContext.Item.ImportType, out var itemImportType)
                && itemImportType == UserType.UserMailbox;

            return _sharePointServiceFactory.SharePointMigrationApiServiceReportReader(
                itemContext.Item.ImportUserName,
                itemContext.SiteUrl,
                isMailboxMigration);
        }

        return _sharePointServiceFactory.SharePointServiceReaderReport(
            itemContext.Item.ImportUserName,
            itemContext.SiteUrl);
    }

    /// <summary>
    /// Fills SiteTitle only for team sites that have an export name and no title yet, using the
    /// last path segment. For example, "/sites/Finance/" is trimmed to "sites/Finance" and yields
    /// "Finance". An existing title is never replaced.
    /// </summary>
    private static void AddTeamSiteToUserid(SharePointScanProcessUserContext context)
    {
        if (context.IsTeamSite && !string.IsNullOrEmpty(context.ExportName) && string.IsNullOrEmpty(context.SiteTitle))
        {
            context.SiteTitle = context.ExportName.Trim('/').Split('/').Last();
        }
    }

    /// <summary>
    /// Picks the on-premises config, with its MySite and team-site URLs, for non-OneDrive
    /// platforms, and the online config otherwise. Both carry the current site URL and the mailbox
    /// flag.
    /// </summary>
    private IOneDriveConfig BuildOneDriveConfig(SharePointItemContext itemContext, bool isMailboxMigration)
    {
        if (_configuration.MigrationPlatform != MigrationPlatformExport.OneDrive)
        {
            return new SharePointOnPremiseConfig(
                _configuration.SharePointOnPremiseDomainNameExport,
                itemContext.SiteUrl,
                isMailboxMigration,
                _configuration.SharePointOnPremiseMySiteUrlExport,
                _configuration.SharePointOnPremiseTeamSiteUrlExport);
        }

        return new OneDriveConfig(
            _configuration.ExchangeWsDomainNameExport,
            itemContext.SiteUrl,
            isMailboxMigration);
    }

    /// <summary>
    /// Applies only to TeamDriveLight and Sharepoint export types. It looks up the group by the
    /// export user's email and replaces SiteUrl with that group's SharePoint URL. A missing group
    /// or an empty URL throws, and ProcessItem's inner catch reports it.
    /// </summary>
    private void TryFixSiteUrlForGraph(SharePointItemContext itemContext)
    {
        if (PermissionScanExportType.TeamDriveLight.ToString() != itemContext.Item.ExportType &&
            PermissionScanExportType.Sharepoint.ToString() != itemContext.Item.ExportType)
        {
            return;
        }

        var graphService = new GraphService(new GraphConfigurationResolver(_configuration, Direction.Export));

        // Rewrites ExportUserName on the item itself, so every later use of the name in this scan
        // sees the converted email form.
        if (!StringUtil.ContainsValidEmail(itemContext.Item.ExportUserName))
        {
            _logger.Debug(LogMessages.SHPT_SCAN_USERNAME_NOT_EMAIL, itemContext.Item.ExportUserName);
            itemContext.Item.ExportUserName = AsUserEmailHelper.ImportExportAsEmailAddress(itemContext.Item.ExportUserName, _configuration.ExchangeWsDomainNameExport, true);
            _logger.Debug(LogMessages.SHPT_SCAN_USERNAME_CONVERTED_TO_EMAIL, itemContext.Item.ExportUserName);
        }

        var internalO365Group = graphService.Groups.GetInternalGroupByEmail(itemContext.Item.ExportUserName, _configuration.ExchangeWsDomainNameExport);

        if (internalO365Group == null)
        {
            throw new Exception($"{LogMessages.TEAMS_GROUP_NOT_FOUND_GRAPH} {itemContext.Item.ExportUserName}{LogMessages.TEAMS_SET_VIA_WEBURI}");
        }

        var o365GroupSharePointUrl = graphService.Groups.GetO365GroupSharePointUrl(internalO365Group.GroupId);

        if (!string.IsNullOrEmpty(o365GroupSharePointUrl))
        {
            itemContext.SiteUrl = o365GroupSharePointUrl;
        }
        else
        {
            throw new EnvironmentScanException($"{LogMessages.TEAMS_GROUP_NOT_FOUND_GRAPH} {itemContext.Item.ExportUserName}{LogMessages.TEAMS_SET_VIA_WEBURI}");
        }
    }

    /// <summary>
    /// Sets sharePointItem.Folder and returns the item's depth. Callers read Folder afterwards, so
    /// this must run before validation and row building.
    /// </summary>
    private long GetFolderDataForList(InternalSharePointItem sharePointItem, InternalSharePointList siteList)
    {
        if (_configuration.SharePointOnlineMigrationApiExport)
        {
            sharePointItem.Folder = sharePointItem.ServerRelativeUrl;
        }
        else
        {
            // Builds the path under the library title and then appends the item name. For example,
            // a built path of "Documents/Reports/q1.xlsx" ends up as Folder.
            sharePointItem.Folder = (OneDriveHelper.GetFolderPathIncludingLibraryTitle(sharePointItem.ServerRelativeUrl,
                    siteList.ServerRelativeUrl,
                    siteList.Title, _configuration, string.Empty) + "/" + sharePointItem.Name).Trim('/');
        }

        // RemoveEmptyEntries ensures that leading, trailing or doubled slashes add no depth.
        var itemDepth = sharePointItem.Folder.Trim('/').Split(['/'], StringSplitOptions.RemoveEmptyEntries).LongCount();
        // The last segment of a file path is the file name, so files lose one level.
        // "Documents/Reports/q1.xlsx" gives 3 segments and depth 2, while a folder
        // "Documents/Reports" stays at 2. The guard keeps an empty path at 0.
        if (itemDepth > 0 && !sharePointItem.IsFolder)
        {
            itemDepth--;
        }
        return itemDepth;
    }

    /// <summary>
    /// Returns false and leaves _checkedOutList untouched when sharing information is absent.
    /// Otherwise it adds the item's anonymous-link count and a single increment for external users
    /// to the user and global external-permission totals. It returns true if either kind of sharing
    /// was found.
    /// </summary>
    private bool CheckSharingForItem(InternalSharePointItem sharePointItem, SharePointScanProcessUserContext context)
    {
        var isSharingDetected = false;

        // Check sharing information exists
        if (sharePointItem.ObjectSharingSettings == null ||
            sharePointItem.ObjectSharingSettings.ObjectSharingInformation == null)
        {
            return isSharingDetected;
        }

        // Count anonymous links, or take the count already stored for the parent
        var checkedOutLinksCount = GetCheckedOutLinksCount(sharePointItem);
        // TryAdd keeps the first value recorded for a UniqueId, so a repeated id does not
        // overwrite it here.
        _checkedOutList.TryAdd(sharePointItem.UniqueId, checkedOutLinksCount);
        // The parent's recorded count replaces the item's own count. A file with no links under a
        // parent recorded with 2 links still adds 2 to the totals.
        if (!string.IsNullOrEmpty(sharePointItem.ParentId) && _checkedOutList.ContainsKey(sharePointItem.ParentId))
        {
            checkedOutLinksCount = _checkedOutList[sharePointItem.ParentId];
        }

        // Check if the item has anonymous links or external sharing
        if (sharePointItem.ObjectSharingSettings.ObjectSharingInformation.IsSharedWithGuest ||
            checkedOutLinksCount > 0)
        {
            context.TotalUserExternalPermissionCount += checkedOutLinksCount;
            _statistics.Entity.TotalExternalPermissionCount += checkedOutLinksCount;
            isSharingDetected = true;
            // Stores the count actually used, so children of this item inherit it.
            _checkedOutList[sharePointItem.UniqueId] = checkedOutLinksCount;
        }

        // Check if the item is shared with external users
        if (sharePointItem.ObjectSharingSettings.ObjectSharingInformation.SharedWithUsersCollection != null)
        {
            // Any external user adds exactly one to each total, however many external users are
            // listed.
            if (sharePointItem.ObjectSharingSettings.ObjectSharingInformation.SharedWithUsersCollection.Any(x =>
                    x.IsExternalUser))
            {
                context.TotalUserExternalPermissionCount++;
                _statistics.Entity.TotalExternalPermissionCount++;
                isSharingDetected = true;
            }
        }

        return isSharingDetected;
    }

    /// <summary>
    /// Returns 0, 1 or 2, with one for each non-empty anonymous edit or view link. The caller must
    /// have checked that the sharing settings and information are non-null.
    /// </summary>
    private static int GetCheckedOutLinksCount(InternalSharePointItem sharePointItem)
    {
        var linksCount = 0;

        // Check if the item has anonymous links
        if (!string.IsNullOrEmpty(sharePointItem.ObjectSharingSettings.ObjectSharingInformation.AnonymousEditLink))
        {
            linksCount++;
        }

        // Check if the item has anonymous links
        if (!string.IsNullOrEmpty(sharePointItem.ObjectSharingSettings.ObjectSharingInformation.AnonymousViewLink))
        {
            linksCount++;
        }

        return linksCount;
    }

    /// <summary>
    /// Computes depth and Folder, runs the document rules, and builds a report row only for
    /// relevant items. Statistics are updated for every item: folders always count; files count in
    /// totals, relevant ones as files and irrelevant ones as skipped. Exceptions are logged and
    /// reported as non-fatal library errors and do not propagate. The method returns false on every
    /// path.
    /// </summary>
    private bool CreateReportRow(InternalSharePointList siteList, InternalSharePointItem sharePointItem, SharePointScanProcessUserContext context)
    {
        try
        {
            var depth = GetFolderDataForList(sharePointItem, siteList);

            // Folders carry an empty extension and MIME type into the rules and the report row.
            var extensionOnly = sharePointItem.IsFolder ? string.Empty : StringUtil.GetExtensionSafe(sharePointItem.Name);
            var mimeType = sharePointItem.IsFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(extensionOnly);
            var relevant = CheckDocumentRules(new DocumentFilterModel
            {
                Created = sharePointItem.Created,
                Extension = extensionOnly,
                IsFolder = sharePointItem.IsFolder,
                LastModified = sharePointItem.LastModified,
                MessageId = GetMessageId(sharePointItem.UniqueId, context.ExportName),
                MimeType = mimeType,
                Title = sharePointItem.Name,
                UserId = context.ExportName
            });

            if (relevant)
            {
                InsertReportRow(siteList, sharePointItem, context, depth, mimeType);
            }

            // Folder counts do not depend on the rule result; only files split into counted and
            // skipped.
            if (sharePointItem.IsFolder)
            {
                _statistics.AddUniqueFolder(sharePointItem.UniqueId);
                context.UserFoldersCount++;
                _statistics.Entity.TotalFolderCount++;
            }
            else
            {
                _statistics.Entity.TotalFileCount++;
                _statistics.Entity.TotalFileSize += sharePointItem.FileSize;
                if (relevant)
                {
                    // CheckOutType 2 is treated as not checked out, matching how InsertReportRow
                    // sets IsCheckedOut.
                    if (sharePointItem.CheckOutType != 2)
                    {
                        _statistics.Entity.TotalCheckOutFiles++;
                        context.TotalUserCheckedOutFiles++;
                    }

                    _statistics.AddUniqueFile(sharePointItem.UniqueId, sharePointItem.FileSize);
                    context.UserFilesCount++;
                    context.TotalFileSize += sharePointItem.FileSize;
                }
                else
                {
                    _statistics.Entity.TotalSkippedFileCount++;
                    context.TotalSkippedFilesCount++;
                }
            }
        }
        catch (Exception ex)
        {
            AddError(context.ExportName,
                $"{LogMessages.SHPT_LIBRARY_READ_FAILED} {context.ExportName}.",
                false);
            _logger.Error(ex, LogMessages.SHPT_LIBRARY_READ_FAILED_DETAIL, ex.GetFlattenedMessage());
        }

        return false;
    }

    /// <summary>
    /// Builds and saves one report row, then increments counters on the library's row in
    /// _sharePointDb. Sharing, role counts and limited-access analysis are gathered only when the
    /// context asks for file permissions. For example, a first-seen 500-byte file with CheckOutType
    /// 2 and no sharing adds TotalFileCount 1, TotalFileSize 500, TotalOnPremItemsCount 1 and
    /// TotalOnPremItemsSize 500.
    /// </summary>
    private void InsertReportRow(InternalSharePointList siteList, InternalSharePointItem sharePointItem, SharePointScanProcessUserContext context, long depth, string mimeType)
    {
        var isSharingDetected = false;
        // Without permission reporting, isSharingDetected stays false, so validation and the row
        // both see the item as unshared.
        if (context.ReportOnFilePermissions)
        {
            isSharingDetected = CheckSharingForItem(sharePointItem, context);
        }

        var scanItemValidationResult = ValidateSharePointReportItem(siteList, sharePointItem, context, depth, isSharingDetected);

        var parentPath = SharePointPathHelper.GetParentPath(sharePointItem.Folder);

        var itemReportRow = new SharePointOneDriveEnvironmentScanUnit(scanItemValidationResult)
        {
            Inheritance = sharePointItem.HasUniqueRoleAssignments ? "Unique" : "Inherited",
            Library = siteList.Title
        };
        itemReportRow.UserId = context.ExportName;
        // CheckOutType 2 means not checked out; any other value, including for folders, marks the
        // row as checked out.
        itemReportRow.IsCheckedOut = !(sharePointItem.CheckOutType == 2);

        itemReportRow.Id = sharePointItem.UniqueId;
        itemReportRow.Name = sharePointItem.Name;
        itemReportRow.Owner = string.IsNullOrEmpty(context.ExportName) ? string.Empty : context.ExportName;
        itemReportRow.Size = sharePointItem.FileSize;
        itemReportRow.ParentId = !string.IsNullOrEmpty(sharePointItem.ParentId) ? sharePointItem.ParentId : string.Empty;
        itemReportRow.Path = sharePointItem.Folder;
        itemReportRow.MimeType = mimeType;
        itemReportRow.SharedExternally = isSharingDetected;
        itemReportRow.IsFolder = sharePointItem.IsFolder;
        itemReportRow.SourcePlatform = "SharePoint";
        // Folders measure their own path and files measure their parent's path, so a file and its
        // containing folder get the same depth.
        itemReportRow.PathDepth = sharePointItem.IsFolder ? ExtractPathDeep(sharePointItem.Folder) : ExtractPathDeep(parentPath);
        itemReportRow.DateCreated = sharePointItem.Created;
        itemReportRow.DateModified = sharePointItem.LastModified;

        if (context.ReportOnFilePermissions)
        {
            ExtractAndSaveRoleAssignments(sharePointItem, siteList, context, itemReportRow);

            if (_sharePointPermissionCache != null)
            {
                var analysis = _sharePointPermissionCache.AnalyzeFolderOnDemand(sharePointItem);
                itemReportRow.RequiresLimitedAccess = analysis.RequiresTransformation;
                itemReportRow.LimitedAccessReason = analysis.Reason;
                itemReportRow.RemovedMembersCount = analysis.RemovedMembers?.Count ?? 0;
                itemReportRow.DowngradedRolesCount = analysis.DowngradedRoleMembers?.Count ?? 0;

                if (analysis.RequiresTransformation)
                {
                    // Removed members take precedence over downgraded roles. The type is empty
                    // when a transformation is required but neither list has entries, and rows
                    // that need no transformation keep the default.
                    itemReportRow.RestrictionType = analysis.RemovedMembers?.Any() == true
                        ? "MembersRemoved"
                        : analysis.DowngradedRoleMembers?.Any() == true ? "RolesDowngraded" : string.Empty;
                }

                UpdateNegativeAclStatistics(sharePointItem.IsFolder,
                    analysis.RequiresTransformation,
                    itemReportRow.RemovedMembersCount,
                    itemReportRow.DowngradedRolesCount);
            }
        }

        // The row and statistics are persisted for each item before the library counters are
        // incremented.
        SaveUnitReport(itemReportRow);
        _statistics.Save();

        // Each key is added at most once per call, because the file and folder branches exclude
        // each other. This prevents Add from throwing on a duplicate key.
        var updates = new Dictionary<string, long>();

        if (!sharePointItem.IsFolder)
        {
            // Only a file that AddUniqueFile reports as new adds to the library's file count and
            // size.
            if (_statistics.AddUniqueFile(sharePointItem.UniqueId, sharePointItem.FileSize))
            {
                updates.Add("TotalFileCount", 1);
                updates.Add("TotalFileSize", sharePointItem.FileSize);
            }
        }
        // Applies to folders as well as files whenever CheckOutType is not 2.
        if (sharePointItem.CheckOutType != 2)
        {
            updates.Add("TotalCheckOutFiles", 1);
        }
        if (sharePointItem.IsFolder)
        {
            if (_statistics.AddUniqueFolder(sharePointItem.UniqueId))
            {
                updates.Add("TotalFolderCount", 1);
            }
        }

        if (sharePointItem.IsFolder)
        {
            updates.Add("TotalOnPremItemsCount", 1);
        }
        else
        {
            updates.Add("TotalOnPremItemsCount", 1);
            updates.Add("TotalOnPremItemsSize", sharePointItem.FileSize);
        }

        if (isSharingDetected)
        {
            updates.Add("TotalExternalPermissionCount", 1);
        }

        _sharePointDb.Increment(new SharePointUserLibraryReport { Id = siteList.Id.ToString() }, updates);
    }

    /// <summary>
    /// Runs the configured validators only for Exchange destinations, mapping the item into a
    /// SharePointReportItem. Other destinations get an empty validation result.
    /// </summary>
    private ScanItemValidationResult ValidateSharePointReportItem(InternalSharePointList siteList, InternalSharePointItem sharePointItem, SharePointScanProcessUserContext context, long depth, bool isSharingDetected)
    {
        if (IsExchangeDestination())
        {
            var sharePointReportItem = new SharePointReportItem
            {
                ExportUserName = context.ExportName,
                ImportUserName = context.ImportName,
                ItemName = sharePointItem.Name,
                Owner = context.ExportName,
                Path = sharePointItem.Folder,
                RootFolder = string.Empty,
                IsFolder = sharePointItem.IsFolder,
                ImportType = context.ImportType,
                Size = sharePointItem.FileSize,
                Depth = depth,
                Created = sharePointItem.Created,
                Updated = sharePointItem.LastModified,
                Library = siteList.Title,
                SharedExternally = isSharingDetected
            };

            return ValidateReportItem(sharePointReportItem);
        }

        return new ScanItemValidationResult();
    }

    /// <summary>
    /// Skips a null list or one with an empty Guid. Counters rise only when Save returns true. For
    /// example, a versioned library with ItemCount 0, last modified two years ago, raises library,
    /// versioning, empty and stale counts both globally and for the user.
    /// </summary>
    private void InitDbUserRow(InternalSharePointList siteList, SharePointScanProcessUserContext context, int allUsersFoundCount)
    {
        if (siteList != null
            && siteList.Id != Guid.Empty)
        {
            var svsRow = new SharePointUserLibraryReport
            {
                Id = siteList.Id.ToString(),
                UserName = context.ExportName,
                UserId = context.ExportName,
                LibraryName = siteList.Title,
                Modified = siteList.Modified,
                Created = siteList.Created,
                VersioningEnabled = siteList.EnableVersioning,
                TotalSiteCollectionAdministrators = allUsersFoundCount
            };

            if (_sharePointDb.Save(svsRow))
            {
                _statistics.Entity.TotalLibraryCount++;
                context.TotalUserLibraries++;
                if (siteList.EnableVersioning)
                {
                    _statistics.Entity.TotalLibraryCountVersioningEnabled++;
                    context.TotalUserLibraryCountVersioningEnabled++;
                }
                if (siteList.ItemCount == 0)
                {
                    _statistics.Entity.TotalLibraryCountEmpty++;
                    context.TotalUserLibraryCountEmpty++;
                }
                // Compares against local time minus one year; a library modified exactly one year
                // ago is not counted.
                if (siteList.Modified < DateTime.Now.AddYears(-1))
                {
                    _statistics.Entity.TotalLibraryCountLastModifiedOver12Months++;
                    context.TotalUserLibraryCountLastModifiedOver12Months++;
                }
            }
        }
    }


    /// <summary>
    /// For each role binding that passes the filters, increments the row column and the global
    /// count for each of the six known roles it matches. It also raises the library's
    /// TotalPermissionCount for sensitive roles and context.TotalPermissionCount for every passing
    /// binding, known or not. Full Control plus Read on one member gives +2 to the global, library
    /// and context counts.
    /// </summary>
    private void ExtractAndSaveRoleAssignments(InternalSharePointItem sharePointItem, InternalSharePointList siteList, SharePointScanProcessUserContext context, SharePointOneDriveEnvironmentScanUnit itemReportRow)
    {
        if (sharePointItem.SharePointRoleAssignment != null)
        {
            foreach (var sharePointRoleAssignment in sharePointItem.SharePointRoleAssignment)
            {
                foreach (var roleDefinition in sharePointRoleAssignment.RoleDefinitionBindings)
                {
                    // Non-group principals always pass; a group passes only when its binding has a
                    // role type other than None.
                    if (sharePointRoleAssignment.Member.PrincipalType != SharePointPrincipalType.Group ||
                        roleDefinition.RoleTypeKind != SharePointRoleType.None)
                    {
                        if (roleDefinition.RoleTypeKind != SharePointRoleType.Guest)
                        {
                            var rId = roleDefinition.Id;
                            if (rId.Equals((int)RoleDefId.FullControl))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                itemReportRow.FullControl++;
                            }

                            rId = roleDefinition.Id;
                            if (rId.Equals((int)RoleDefId.Contribute))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                itemReportRow.Contribute++;
                            }

                            rId = roleDefinition.Id;
                            if (rId.Equals((int)RoleDefId.Design))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                itemReportRow.Design++;
                            }

                            rId = roleDefinition.Id;
                            if (rId.Equals((int)RoleDefId.Edit))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                itemReportRow.Edit++;
                            }

                            rId = roleDefinition.Id;
                            if (rId.Equals((int)RoleDefId.Read))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                itemReportRow.Read++;
                            }

                            rId = roleDefinition.Id;
                            if (rId.Equals((int)RoleDefId.Viewer))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                itemReportRow.Viewer++;
                            }

                            // The set holds the same six roles tested above, so any binding that
                            // raised the global count also raises the library count. Unknown ids
                            // cast to the enum are not in the set.
                            if (_sensitiveRoleIds.Contains((RoleDefId)roleDefinition.Id))
                            {
                                _sharePointDb.Increment(new SharePointUserLibraryReport { Id = siteList.Id.ToString() },
                                    "TotalPermissionCount");
                            }

                            context.TotalPermissionCount++;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The explicit interface implementation only forwards to the base CleanUp.
    /// </summary>
    void IEnvironmentScanner.CleanUp()
    {
        base.CleanUp();
    }
}
