/*
 * Scans one Google Drive account or Shared Drive and saves a report unit for each item, with
 * optional permission statistics. Process stores the options, sets up the validators and runs
 * ProcessUsers on a worker thread. ProcessUsers opens the statistics store, loads the cached
 * directory users and calls ProcessItem for the requested item. ProcessItem picks the start folder
 * (the user's root, a given folder or a resolved Shared Drive), walks it with GetFolderRecursive
 * and, when no folder is given, also reports items the user owns that have no parent. Counters are
 * kept on the per-user context and on the statistics entity, which is saved in a finally block
 * even when the scan fails.
 */
using BitFaster.Caching;
using BitFaster.Caching.Lru;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using Google;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using Group = Google.Apis.Admin.Directory.directory_v1.Data.Group;
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google;

public partial class GoogleDriveEnvironmentScanner :
    EnvironmentScanner<GoogleDriveEnvironmentScanUnit, GoogleDriveEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
{
    private readonly GoogleServiceFactory _googleService;
    private readonly GoogleAdminService _adminService;
    private readonly Logger _logger = LogManager.GetLogger("GoogleDriveEnvironmentScanner");
    /// <summary>
    /// Keyed by export user name; the value is the title of the requested start folder, or an empty
    /// string when scanning from the root. PerformScanReportItemValidationChecks reads it with the
    /// indexer, so an entry must exist before any item of that user is validated.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _rootFolders=new();
    /// <summary>
    /// Per export user name, the ids recorded by SetProcessedFileId; ProcessOrphanedFolders skips
    /// these ids so items already reached through the folder walk are not reported twice.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentHashSet<string>> _foldersAlreadyProcessed = new();
    /// <summary>
    /// Permission lists keyed by file id, capped at 100,000 entries; when full, the oldest inserted
    /// entry is evicted.
    /// </summary>
    private readonly PermissionCache<IList<Permission>> _cachedFilesPermissions = new(100_000);
    /// <summary>
    /// Filled, together with _userNamesPerId, by LoadCachedUsers in ProcessUsers, and passed on
    /// when the authorization user of a Shared Drive is worked out.
    /// </summary>
    private Dictionary<string, string>? _userIdsPerName;
    private Dictionary<string, string>? _userNamesPerId;
    private readonly GoogleDriveAclReader _aclReader;
    private readonly ISharedDriveResolver _sharedDriveResolver;

    public GoogleDriveEnvironmentScanner(Core.Configuration configuration, IHtmlFileReportWriter htmlReportWriter,
        IDbAccessCreator dbAccessCreator) : base(configuration, htmlReportWriter, dbAccessCreator)
    {
        _googleService = new(configuration);
        _aclReader = new GoogleDriveAclReader(configuration, true);
        _adminService = GoogleAdminServiceFactory.GetAdminService(configuration, configuration.GoogleExportDomain,
            configuration.GoogleExportAdminName, true);
        // Taken from the DI container rather than the constructor arguments, so a registration for
        // ISharedDriveResolver must exist before this scanner is built.
        _sharedDriveResolver = DIProvider.Resolve<ISharedDriveResolver>();
    }

    protected override void InitValidators()
    {
        base.InitValidators();
        // Runs after the base validators are set up, so the Google Drive check is added to
        // whatever list the base method prepares.
        _exchangeScanItemValidators.Add(new GoogleDriveExchangeScanItemValidator());
    }

    public async Task Process(EnvironmentScanProcessOptions options)
    {
        ThrowIf.Argument.IsNull(options, nameof(options));
        // Options must be set before any item is processed, because both ProcessItem overloads
        // read Options.ReportOnFilePermissions.
        Options = options;
        InitValidators();

        // The whole scan runs on a thread-pool thread; the returned task completes when
        // ProcessUsers returns, and ProcessUsers does not rethrow.
        await Task.Run(() => ProcessUsers(options.ItemToScan));
    }

    private void ProcessUsers(ItemToScan item)
    {
        try
        {
            _logger.Debug("Scanning user '{ItemExportUserName}', Directory to scan set as '{ItemFolder}'.",
                item.ExportUserName, item.Folder);
            InitStatisticsDb(item.ItemKey.ToString(), item.ExportType);
            // Fills _userIdsPerName and _userNamesPerId before ProcessItem runs, since the Shared
            // Drive branch passes both dictionaries on.
            _adminService.LoadCachedUsers("EnvironmentScan", out _userIdsPerName, out _userNamesPerId, null, true);
            try
            {
                ProcessItem(item);
            }
            catch (Exception inner)
            {
                HandleGlobalException(inner, item, true);
            }
        }
        catch (Exception generalException)
        {
            _logger.Error(generalException, "Google Drive scan report error");
            //Swallow the exception here so the program can continue with exporting/importing among other items.
        }
        finally
        {
            // Statistics are saved whether the item succeeded, failed inside ProcessItem or failed
            // while loading users.
            SaveStatistics();
        }
    }

    private void ProcessItem(ItemToScan item)
    {
        GoogleDriveScanProcessUserContext context;
        string startFolder;
        var reportRowWritten = false;
        try
        {
            // A folder scan needs a real folder id: an empty value or "root" means the user's
            // whole drive. For example, Folder "" gives startFolder "root" and isFolder false, so
            // orphaned items are scanned too, while Folder "abc" is fetched and checked first.
            bool isFolder = !string.IsNullOrEmpty(item.Folder) && !"root".Equals(item.Folder);
            startFolder = string.IsNullOrEmpty(item.Folder) ? "root" : item.Folder;
            context = new GoogleDriveScanProcessUserContext(item);
            try
            {
                var isSharedDrive = false;
                string? driveId = null;
                var rootUser = item.ExportUserName;
                // Seeds the root folder entry with an empty title before any item is validated; a
                // folder scan overwrites it with the folder title below.
                _rootFolders[item.ExportUserName] = string.Empty;
                if ("TeamDrive".Equals(item.ExportType))
                {
                    var adminDrive =
                        _googleService.Drive(_configuration.GoogleExportAdminName, true,
                            AdminPermissionType.UserService);
                    // For "TeamDrive" scans, ExportUserName holds the Shared Drive to resolve. The
                    // drive id becomes both the start folder and the drive filter, and the Drive
                    // service below acts as the user returned by
                    // GetSharedDriveAuthorizationInfoLocal instead of the item's user.
                    var foundDrive = _sharedDriveResolver.Resolve(item.ExportUserName, true);
                    if (foundDrive != null)
                    {
                        driveId = foundDrive.Id;
                        isSharedDrive = true;
                        startFolder = foundDrive.Id;
                        rootUser = UserImporterBase.GetSharedDriveAuthorizationInfoLocal(_configuration, adminDrive,
                            foundDrive, _userIdsPerName, _userNamesPerId, true, out var permResp);
                    }
                    else
                    {
                        throw new GoogleExporterException("Unable to locate Shared Drive with ID: " +
                                                          item.ExportUserName);
                    }
                }

                var driveService = _googleService.Drive(rootUser, true, AdminPermissionType.UserService);
                if (isFolder)
                {
                    var request = driveService.Files.Get(item.Folder);
                    request.SupportsAllDrives = isSharedDrive;
                    // NotFound is passed as a status to tolerate with ReturnBehaviour.Null, and
                    // the code treats a null result as a folder that does not exist.
                    var file = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> {HttpStatusCode.NotFound}, ReturnBehaviour.Null, null, -1, default, ScopeMessageType.Unknown, null, "ScanItem");
                    if (file == null)
                    {
                        throw new GoogleExporterException($"Unable to locate folder with ID: {item.Folder}");
                    }

                    // In a Shared Drive scan, a folder id from a different drive is rejected, so
                    // the scan never leaves the resolved drive.
                    if (isSharedDrive && !driveId.Equals(file.DriveId))
                    {
                        throw new GoogleExporterException(
                            $"Folder {item.Folder} is not contained within the specified SharedDrive.");
                    }

                    // The start folder is replaced by the id the API returned, and its title
                    // becomes the root folder name used in validation.
                    startFolder = file.Id;
                    _rootFolders[item.ExportUserName] = file.Title;
                }

                GetFolderRecursive(driveService, context, startFolder, null, true, isSharedDrive, driveId);
                // Parentless items owned by the user are looked up only for whole-drive scans; a
                // single-folder scan reports just that folder's tree.
                if (!isFolder)
                {
                    ProcessOrphanedFolders(driveService, context, true);
                }

                // The user's permission total is added to the global statistics only after the
                // walk succeeds; on failure this step is skipped.
                _statistics.Entity.TotalPermissionCount += context.TotalPermissionCount;
                CheckMigrationLimits(context);
            }
            catch (Exception iex)
            {
                // Marking the context as Error here keeps the finally block from overwriting the
                // status with ZeroItems or Success.
                context.ScanStatus = ScanProcessUserContextBase.ScanProcessStatus.Error;
                throw iex;
            }
            finally
            {
                if (context.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.Error)
                {
                    context.ScanStatus = context.IsZeroItems
                        ? ScanProcessUserContextBase.ScanProcessStatus.ZeroItems
                        : ScanProcessUserContextBase.ScanProcessStatus.Success;
                }

                // The report row is written in every outcome, including errors, and the flag
                // records that it was written before any exception reaches the outer handler.
                _htmlReportWriter.WriteSingleUserFileReportRow(context);
                reportRowWritten = true;
            }
        }
        catch (Exception exception)
        {
            // Passes true only when the finally block did not get to write the row, such as when
            // the context could not be created.
            HandleGlobalException(exception, item, !reportRowWritten);
        }
    }

    /// <summary>
    /// Returns the file's permission list, from the cache when present or from one Permissions.List
    /// call otherwise. A null response or a null Items list returns null and is not cached, so the
    /// next request for the same file calls the API again.
    /// </summary>
    private IList<Permission>? GetAndCachePermissions(DriveService service, File item, bool isSharedDrive)
    {
        IList<Permission>? permissionItems = null;
        if (_cachedFilesPermissions.ContainsKey(item.Id))
        {
            permissionItems = _cachedFilesPermissions.Get(item.Id);
        }
        else
        {
            var request = service.Permissions.List(item.Id);
            request.SupportsAllDrives = isSharedDrive;
            var permissionList = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, default, ScopeMessageType.Unknown, null, "GetAndCachePermissions");
            if (permissionList != null && permissionList.Items != null)
            {
                permissionItems = permissionList.Items;
                _cachedFilesPermissions.Add2(item.Id, permissionItems);
            }
        }

        return permissionItems;
    }
    
    /// <summary>
    /// Counts each permission under its role on the report, and adds to the user's
    /// TotalPermissionCount only the roles it recognises. For example, [owner, reader with
    /// additional role "commenter", some other role] gives Owners 1, Commenters 1 and a total of 2.
    /// </summary>
    private void CalculatePermissionsAndStatistics(GoogleDriveScanProcessUserContext context, IList<Permission>? permissions, GoogleDriveEnvironmentScanUnit report)
    {
        if (permissions != null)
        {
            foreach (var permission in permissions)
            {
                if (permission.AdditionalRoles != null && permission.AdditionalRoles.Contains("commenter"))
                {
                    // The role is rewritten on the permission object itself; the cache stores that
                    // same list, so a later cache hit for this file sees "commenter".
                    permission.Role = "commenter";
                }

                var isReportable = true;
                switch (permission.Role)
                {
                    case "commenter":
                        report.Commenters++;
                        break;
                    case "owner":
                        report.Owners++;
                        break;
                    case "reader":
                        report.Readers++;
                        break;
                    case "writer":
                        report.Writers++;
                        break;
                    case "organizer":
                        report.Organizers++;
                        break;
                    default:
                        isReportable = false;
                        break;
                }

                if (isReportable)
                {
                    context.TotalPermissionCount++;
                }
            }
        }
    }
    
    /// <summary>
    /// Records a file id as reached for the context's export user. TryAdd leaves an existing set in
    /// place, so the indexer afterwards always reads the one set stored for that user.
    /// </summary>
    private void SetProcessedFileId(GoogleDriveScanProcessUserContext context, string fileId)
    {
        if (!_foldersAlreadyProcessed.ContainsKey(context.ExportName))
        {
            _foldersAlreadyProcessed.TryAdd(context.ExportName, new ConcurrentHashSet<string>());
        }

        _foldersAlreadyProcessed[context.ExportName].Add(fileId);
    }
    
    /// <summary>
    /// Lists every file the export user owns, page by page, and keeps only items without parents.
    /// Parentless folders are counted as orphaned and then walked with GetFolderRecursive, using
    /// the folder title as the parent path. Parentless files that pass CheckIsMigratable are
    /// reported directly with empty parent id and parent path.
    /// </summary>
    internal void ProcessOrphanedFolders(DriveService service, GoogleDriveScanProcessUserContext context, bool isSharedDrive)
    {
        var listRequest = service.Files.List();
        // The page size comes from the export setting when isSharedDrive is true and from the
        // import setting otherwise.
        listRequest.MaxResults = isSharedDrive ? _configuration.ExportGoogleDriveMaxItems : _configuration.ImportGoogleDriveMaxItems;
        listRequest.Fields =
            "items(appDataContents,copyable,description,id,kind,labels,mimeType,createdDate,modifiedDate,originalFilename,fileSize,owners/isAuthenticatedUser,owners/emailAddress,parents(id,isRoot),title,writersCanShare),nextPageToken";
        // The query restricts the listing to items whose owners include the export user name.
        listRequest.Q = $"'{HttpUtility.HtmlEncode(context.ExportName)}' in owners";
        _logger.Debug("Making query for Drive folder contents: {RequestQ}", listRequest.Q);
        Dictionary<string, File> items = new();
        do
        {
            var results = listRequest.ExecuteWithRetry(_configuration, null, default, null, -1, default, ScopeMessageType.Unknown, null, "ProcessOrphanedFolders");
            if (results != null)
            {
                // The next page token is taken before the items are filtered; an empty token ends
                // the loop, and a null response clears the token so the loop also stops.
                listRequest.PageToken = results.NextPageToken;
                if (results.Items != null && results.Items.Any())
                {
                    foreach (var item in results.Items)
                    {
                        if (_foldersAlreadyProcessed.ContainsKey(context.ExportName) &&
                            _foldersAlreadyProcessed[context.ExportName].Contains(item.Id))
                        {
                            continue;
                        }

                        if (items.ContainsKey(item.Id))
                        {
                            continue;
                        }

                        // Application data items and trashed items are left out of the orphan
                        // report.
                        if (item.AppDataContents.Value)
                        {
                            continue;
                        }

                        if (item.Labels is {Trashed: true})
                        {
                            continue;
                        }

                        if (_configuration.IsExchangeWsImport())
                        {
                            //If 'Import' to exchange or SharePoint, remove the '/' from the folder names.
                            item.Title = (string.IsNullOrEmpty( item.Title) ? item.Title : item.Title.Replace('/', '-'));
                        }
                        // Keyed by file id, so an item returned on more than one page is kept
                        // once.
                        items.Add(item.Id, item);
                    }
                }
                
            }
            else
            {
                listRequest.PageToken = null;
            }
        } while (!string.IsNullOrEmpty(listRequest.PageToken));

        if (items.Any())
        {
            Dictionary<string, string> folders = new();
            foreach (var item in items.Values)
            {
                if (item.Parents.Count == 0)
                {
                    if ("application/vnd.google-apps.folder".Equals(item.MimeType))
                    {
                        // Only parentless items reach here; items that have any parent are skipped
                        // by this pass.
                        folders[item.Id] = item.Title;
                        _statistics.Entity.OrphanedFoldersCount++;
                    }
                    else if (CheckIsMigratable(context, item, false, false))
                    {
                        // A parentless file is its own path, so its title is passed as the path
                        // and the parent fields stay empty.
                        ProcessItem(service, context, string.Empty, string.Empty, false, item, false, item.Title);
                    }
                }
            }

            foreach (var folder in folders)
            {
                GetFolderRecursive(service, context, folder.Key, folder.Value, isSharedDrive, false, null);
            }
        }
    }

    /// <summary>
    /// Builds and saves one report unit for a file or folder. Permissions are fetched only when the
    /// options ask for them, and validation runs first so its result seeds the unit. PathDepth uses
    /// the item's own path for folders and the parent path for files.
    /// </summary>
    private void ProcessItem(DriveService service, GoogleDriveScanProcessUserContext context, string parentId,
        string? parentPath, bool isSharedDrive, File item, bool isFolder, string path)
    {
            IList<Permission>? permissions = null;
            
            if (Options.ReportOnFilePermissions)
            {
                permissions = GetAndCachePermissions(service, item,   isSharedDrive);
            }

            var check = PerformScanReportItemValidationChecks(item, context, path, permissions);

            string owner = string.Empty;
            if (permissions != null && permissions.Any())
            {
                // The owner is the email of the first "organizer" permission on a Shared Drive or
                // the first "owner" permission otherwise; when none matches, the owner becomes
                // null.
                owner = permissions.FirstOrDefault(perm
                    => isSharedDrive ? perm.Role.Equals("organizer") : perm.Role.Equals("owner"))?.EmailAddress;
            }

            GoogleDriveEnvironmentScanUnit report = new(check)
            {
                UserId = context.ExportName,
                Name = item.Title,
                ParentId = parentId,
                Id = item.Id,
                Size = isFolder ? 0 : item.FileSize ?? 0,
                ParentIds = item.Parents?.Select(t => t.Id).ToList(),
                Path = path,
                MimeType = item.MimeType,
                IsFolder = isFolder,
                SourcePlatform = "Google Drive",
                Organizers = 0,
                Owners = 0,
                Readers = 0,
                Writers = 0,
                Commenters = 0,
                Owner = owner,
                PathDepth = isFolder ? ExtractPathDeep(path) : ExtractPathDeep((parentPath)),
                IsSharedDrive = isSharedDrive,
                DateCreated = item.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                DateModified = item.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime
            };

            if (Options.ReportOnFilePermissions)
            {
                // Both permission passes run on the same list: one sets the external flags and
                // counters, the other counts roles on the unit and the context.
                ProcessSharedExternalAndFileOwnedExternalCheck(context, isFolder, permissions, report);
                CalculatePermissionsAndStatistics(context, permissions, report);
            }

            // The unit is saved even when validation found problems; the validation result travels
            // inside the unit.
            SaveUnitReport(report);
    }

    /// <summary>
    /// Builds a relative path by joining the parent path and the item title with "/". For example,
    /// parent "Docs/2020" and title "a/b" under an Exchange or SharePoint import give
    /// "Docs/2020/a-b", and a null or empty parent gives "a-b". The title is changed on the item
    /// itself.
    /// </summary>
    private string? GetMigratableName(string? parentPath, File item)
    {
        if (_configuration.IsExchangeWsImport())
        {
            //If 'Import' to exchange or SharePoint, remove the '/' from the folder names.
            item.Title = (string.IsNullOrEmpty(item.Title) ? item.Title : item.Title.Replace('/', '-'));
        }
        //Build relative paths for nested folders.

        string migratableName = parentPath ?? string.Empty;

        if (!string.IsNullOrEmpty(migratableName))
        {
            migratableName += @"/";
        }

        migratableName += item.Title;
        return migratableName;
    }

    /// <summary>
    /// The per-user folder count goes up only when AddUniqueFolder reports the id as new, while the
    /// global total goes up on every call, so a folder reached twice counts once for the user and
    /// twice in the total.
    /// </summary>
    private void AddUniqueFolderIfNotCounted(GoogleDriveScanProcessUserContext context, File item)
    {
        if (_statistics.AddUniqueFolder(item.Id))
        {
            context.UserFoldersCount++;
        }
        _statistics.Entity.TotalFolderCount++;
    }

    /// <summary>
    /// Sets the shared-externally and owned-externally flags on the unit and updates the matching
    /// context and folder or file counters. An item can be both; TotalExternalPermissionCount still
    /// goes up by one per item, not per permission.
    /// </summary>
    private void ProcessSharedExternalAndFileOwnedExternalCheck(GoogleDriveScanProcessUserContext context,
        bool isFolder,
        IList<Permission>? permissions, GoogleDriveEnvironmentScanUnit report)
    {
        if (IsPermissionExternal(permissions))
        {
            report.SharedExternally = true;
            context.SharedExternally++;
            if (isFolder)
            {
                _statistics.Entity.FolderCountSharedExternally++;
            }
            else
            {
                _statistics.Entity.FileCountSharedExternally++;
            }
        }

        if (HasOwnerRole(permissions))
        {
            report.OwnedExternally = true;
            context.OwnedExternally++;
            if (isFolder)
            {
                _statistics.Entity.FolderCountOwnedExternally++;
            }
            else
            {
                _statistics.Entity.FileCountOwnedExternally++;
            }
        }

        if (report.SharedExternally || report.OwnedExternally)
        {
            _statistics.Entity.TotalExternalPermissionCount++;
        }


    }

    /// <summary>
    /// True when any permission is of type "anyone" or has a domain other than the export domain. A
    /// permission with no domain also counts, because the domain string does not equal null.
    /// </summary>
    private bool IsPermissionExternal(IList<Permission>? permissions)
    {
        bool isExternal = false;
        if (permissions != null)
        {
            isExternal =
                permissions.Any(
                    perm => "anyone".Equals(perm.Type) || !_configuration.ExportDomain.Equals(perm.Domain));
        }

        return isExternal;
    }

    /// <summary>
    /// True only for an "owner" permission whose domain differs from the export domain; the same
    /// null-domain rule applies as in IsPermissionExternal.
    /// </summary>
    private bool HasOwnerRole(IList<Permission>? permissions)
    {
        bool isExternal = false;
        if (permissions != null)
        {
            isExternal = permissions.Any(perm =>
                "owner".Equals(perm.Role) && !_configuration.ExportDomain.Equals(perm.Domain));
        }

        return isExternal;
    }
    
    private ScanItemValidationResult PerformScanReportItemValidationChecks(File driveItem, GoogleDriveScanProcessUserContext context,
        string? migratableName, IList<Permission>? permissions)
    {
        GoogleDriveEnvironmentScanner @this = this;
        // IsFolder is taken from the folder MIME type, not from the caller's flag, and RootFolder
        // is read with the indexer, so a user without an entry in _rootFolders throws here.
        DriveReportItem reportItem = new()
        {
            ExportUserName = context.ExportName,
            ImportUserName = context.ImportName,
            ItemName = driveItem.Title,
            Path = migratableName,
            RootFolder = _rootFolders[context.ExportName],
            IsFolder = "application/vnd.google-apps.folder".Equals(driveItem.MimeType),
            ImportType = context.ImportType,
            ParentIds = driveItem.Parents?.Select(t => t.Id).ToList(),
            IsGoogleDocument = MimeTypesHelper.GoogleMimeTypes.Contains(driveItem.MimeType),
            IsMigratable = !MimeTypesHelper.IsUnmigratableGoogleMimeTypes(driveItem.MimeType, @this._configuration.MigrationPlatformImport),
            IsExternallyShared = IsPermissionExternal(permissions),
            Size = driveItem.FileSize ?? 0,
            Created = driveItem.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
            Updated = driveItem.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime
        };

        return @this.ValidateReportItem(reportItem);
    }

    /// <summary>
    /// Explicit interface member, so CleanUp is reachable only through an IEnvironmentScanner
    /// reference and forwards to the base class.
    /// </summary>
    void IEnvironmentScanner.CleanUp()
    {
        base.CleanUp();
    }

    /// <summary>
    /// Bounded, insertion-ordered cache guarded by one lock. When the count has reached the limit,
    /// Add2 removes the entry at index 0 before storing the new one. For example, with a limit of 3
    /// holding A, B and C, adding D evicts A. Replacing an existing key keeps its original
    /// position.
    /// </summary>
    internal sealed class PermissionCache<T> : IDisposable
    {
        private readonly int _maxItems;
        private readonly OrderedDictionary _items = new();
        private readonly object _lock = new();

        public PermissionCache(int maxItems = 100_000)
        {
            _maxItems = maxItems;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }

        public void Add2(string key, T value)
        {
            lock (_lock)
            {
                if (_items.Count >= _maxItems)
                {
                    _items.RemoveAt(0);
                }

                _items[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_lock)
            {
                return _items.Contains(key);
            }
        }

        public T Get(string key)
        {
            lock (_lock)
            {
                // Get assumes the key is present; callers check ContainsKey first, under a
                // separate lock.
                return (T)_items[key]!;
            }
        }
    }
}
