/*
 * Exports the Google Drive items of one user or one Shared Drive through the Drive v2 API into the
 * migration pipeline. The constructor picks the acting account email and builds the Drive, wrapper
 * and download services. PrepareExport must run next: it loads domains, the appdata folder id and
 * the scan root, and for Shared Drives it switches the acting account and rebuilds those services.
 * ExportDocuments scans the folder tree, exports folders level by level in parallel and flushes
 * them through ImportMonitor, then lists files page by page and passes each to ProcessFile, which
 * filters the file, ensures its parents and calls ExportDriveItem. RetryFailedFiles is a second
 * entry point that re-enumerates failed items, rebuilds each ancestor chain against destinations
 * that already exist and exports the item again. Work on parallel threads shares _seenItems and
 * the statistics counters, each behind its own lock object, and EnsureParentFolders runs under
 * _parentFolderLock.
 */
using Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ConfigSection;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Google.DriveApi;
using MelveVia.Migrate.Migration.Google.Export;
using MelveVia.Migrate.Migration.Google.Export.ExportItemSource;
using MelveVia.Migrate.Migration.Google.OrphanedDocuments;
using File = Google.Apis.Drive.v2.Data.File;
using User = Google.Apis.Drive.v2.Data.User;

namespace MelveVia.Migrate.Migration.Google;

internal partial class GoogleDriveReader : UserImporterBase
{
    private readonly SqliteBackedDictionary<object> _seenItems;
    protected readonly IImportMonitor ImportMonitor;
    /// <summary>
    /// Rebuilt on every InitializeDriveService call so that its CreateSourceStream, which is handed
    /// to ImportMonitor, always uses the current acting account.
    /// </summary>
    private GoogleDriveDownloadService _downloadService;
    /// <summary>
    /// Set by PrepareExport, which must run before ProcessFile or IsExcludedParent, because both
    /// call Equals on this value.
    /// </summary>
    private string _appDataFolderId;
    /// <summary>
    /// Starts true when the user has a DocumentsPath. ExportDocuments also sets it for Shared
    /// Drives, so those exports scope file queries by parent, skip the owner filter and skip the
    /// orphaned-folder scan.
    /// </summary>
    protected bool HasDocumentsPath;
    /// <summary>
    /// Set only after ExportDocuments has flushed the stored folder ids to ImportMonitor.
    /// </summary>
    private bool _storedIdsProcessed;
    /// <summary>
    /// True only for a group import whose import platform is Google. ProcessFolderTreeFiles then
    /// lists the contents of folders the account does not own.
    /// </summary>
    private readonly bool _isGroupGoogleImport;
    private IOrphanedDocumentProcessor _orphanedDocumentProcessor;
    /// <summary>
    /// True only in MaaS migration mode when the export object is a group, that is, a Shared Drive.
    /// </summary>
    private readonly bool _isMaasSharedDrive;
    private readonly IFailedItemManager _failedItemManager;
    private readonly IMigrationHistoryWorkerManager _migrationHistoryManager;
    /// <summary>
    /// Created only when ShouldMigrateVersionsBatch is true and null otherwise. ExportDocuments
    /// reads it only under that same check.
    /// </summary>
    private readonly IExportBatchManager _exportBatchManager;
    private IDestinationFolderProcessor _destinationFolderProcessor;
    private readonly ISharedFolderOwnerRecognizer _sharedFolderOwnerRecognizer;
    private bool _disposed;
    /// <summary>
    /// Held around EnsureParentFolders, so parallel files that share a missing parent do not export
    /// it twice.
    /// </summary>
    private readonly object _parentFolderLock = new object();
    /// <summary>
    /// Guards updates to _userStatistics and saves of "Already Migrated" results made from parallel
    /// workers.
    /// </summary>
    private readonly object _statisticsLock = new object();
    private readonly object _seenItemsLock = new object();
    /// <summary>
    /// Guards reads of _excludedFolderIds in ProcessFile during deprovisioning runs.
    /// </summary>
    private readonly object _excludedFoldersLock = new object();
    /// <summary>
    /// Source folder ids whose files are skipped in deprovisioning mode. They are compared
    /// case-insensitively by IsExcludedFolder.
    /// </summary>
    private readonly List<string> _excludedFolderIds = [];
    /// <summary>
    /// Maps a source folder id to the destination id matched by TryGetExistingDestination. A child
    /// in the retry chain reads its parent's entry here to find a destination under the right
    /// parent.
    /// </summary>
    private readonly Dictionary<string, string> _destinationIdsBySourceId = [];
    private static readonly Logger Log = LogManager.GetLogger("GoogleDriveReader");
    /// <summary>
    /// Works in a set order. _isSharedDrive is set before the account email is chosen, and
    /// InitializeDriveService comes last because it needs both _accountEmail and
    /// _googleServiceFactory. The services are built with admin access exactly when _isExport is
    /// true.
    /// </summary>
    internal GoogleDriveReader(Configuration configuration, UserConfiguration user, GoogleAdminService adminService, GoogleDriveAclReader aclReader,
        string exportEmail, IUserStatistics statistics, IImportMonitor importMonitor, bool option, IFailedItemManager failedItemManager) : base(configuration, user, option)
    {
        _adminService = adminService;
        _userDriveChecker = new GoogleUserDriveChecker(configuration, _isExport);
        _userStatistics = statistics;
        _driveAclReader = aclReader;
        _userId = user.ImportName;
        _seenItems = new SqliteBackedDictionary<object>(configuration, true);
        ImportMonitor = importMonitor;
        _isGroupGoogleImport = _isGroupGoogleImport = user.ObjectType == UserType.Group && PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport);
        _isSharedDrive = user.ExportObjectType == UserType.Group;
        _failedItemManager = failedItemManager;
        _migrationHistoryManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        _sharedFolderOwnerRecognizer = DIProvider.Resolve<ISharedFolderOwnerRecognizerFactory>().Create(_configuration);
        // Version batching gets a batch manager for this user. Without it, ExportDocuments skips
        // the partial-batch flush.
        if (PlatformHelper.ShouldMigrateVersionsBatch(_configuration, false))
        {
            _exportBatchManager = new ExportBatchManager(_configuration, _userId, 262144000L, 250);
        }
        if (!string.IsNullOrEmpty(_user.DocumentsPath))
        {
            HasDocumentsPath = true;
        }
        // Account choice, first match wins. A Shared Drive starts with the configured export
        // admin, which LocateSharedDrive replaces later. Otherwise an explicit exportEmail is used
        // as given when it is a valid address, or converted through GoogleAddressUtil when it is
        // not. With no exportEmail, the address is derived from the user configuration.
        if (_isSharedDrive)
        {
            _accountEmail = _configuration.GoogleExportAdminName;
        }
        else if (exportEmail != null)
        {
            _accountEmail = StringUtil.IsValidEmail(exportEmail) ? exportEmail : GoogleAddressUtil.GetEmail(exportEmail, _configuration, Direction.Export);
        }
        else
        {
            _accountEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Export);
        }
        Log.Debug("Resolved case-sensitive email for export user to: {UserEmail}", _accountEmail);
        _googleServiceFactory = new GoogleServiceFactory(_configuration);
        _isMaasSharedDrive = MigrationModeResolver.IsMaasMigrationMode && _isSharedDrive;
        InitializeDriveService(_isExport);
    }

    /// <summary>
    /// Rebuilds the Drive service, its wrapper and the download service for the current
    /// _accountEmail, and re-points the ImportMonitor callbacks at them. LocateSharedDrive and
    /// ResolveSharedDrive call it again after changing the account, so every later request runs as
    /// the new account. When ImportMonitor is null, the orphaned and destination-folder processors
    /// are not created and stay null.
    /// </summary>
    private void InitializeDriveService(bool useAdmin)
    {
        _accountDriveService = _googleServiceFactory.Drive(_accountEmail, useAdmin);
        _driveServiceWrapper = new GoogleDriveServiceWrapper(_accountDriveService, _configuration);
        _downloadService = new GoogleDriveDownloadService(_configuration, _accountDriveService, _user, _userId, _accountEmail, useAdmin);
        if (ImportMonitor != null)
        {
            ImportMonitor.SourceStreamGetter = _downloadService.CreateSourceStream;
            ImportMonitor.GetRefreshedFileHash = RefreshFileHash;
            // The orphaned-document processor gets its own InternalDocument and ItemResultExport
            // database accesses for this user. It is built only when orphaned folders are
            // migrated.
            if (MigrateOrphanedFolders)
            {
                var orphanedDocumentProcessorFactory = DIProvider.Resolve<IOrphanedDocumentProcessorFactory>();
                var documentJsonAccess = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true);
                var itemResultAccess = DbAccessFactory.Create(_configuration, typeof(ItemResultExport), _userId, true);

                _orphanedDocumentProcessor = orphanedDocumentProcessorFactory.GetProcessor(_configuration, _user, ImportMonitor, _userStatistics, _userId, documentJsonAccess, itemResultAccess);
            }

            // A destination-folder processor exists only when the user has a
            // DocumentsDestinationPath. RetryFailedFiles relies on it being present in that case.
            if (!string.IsNullOrEmpty(_user.DocumentsDestinationPath))
            {
                var destinationFolderProcessorFactory = DIProvider.Resolve<IDestinationFolderProcessorFactory>();
                _destinationFolderProcessor = destinationFolderProcessorFactory.GetProcessor(_configuration, _user, ImportMonitor, _userStatistics);
            }
        }
    }

    /// <summary>
    /// Only _seenItems is owned and disposed here, and only once, guarded by _disposed. The base
    /// class is always disposed as well.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _seenItems?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Listing a single file is enough to prove that the acting account's credentials and Drive
    /// access work. Any failure surfaces from ExecuteWithRetry.
    /// </summary>
    internal void VerifyConnection(bool checkSharingPolicy)
    {
        var request = _accountDriveService.Files.List();
        request.MaxResults = 1;
        request.ExecuteWithRetry(_configuration);
        if (checkSharingPolicy)
        {
            CheckDriveSharingPolicy();
        }
    }

    /// <summary>
    /// Must run before any scan. It loads the failed-item list, checks sharing policy, gathers
    /// source domains into DomainReplacer.SourceDomains, reads the appdata folder id and, for
    /// Shared Drives, locates the drive and switches account. It returns the Shared Drive id, or
    /// null for My Drive.
    /// </summary>
    internal string PrepareExport()
    {
        string driveId = null;
        FailedItemsHelper.Load(_user.ImportName, GetMessageType(false), _configuration);
        // Cloud storage imports turn off GoogleMigrateAllDriveItems on the shared configuration
        // object, so later steps such as ProcessShortcutTarget and ExportDocuments also see it as
        // false.
        if (_configuration.IsCloudStorageImport())
        {
            _configuration.GoogleMigrateAllDriveItems = false;
        }
        CheckDriveSharingPolicy();
        LoadSourceDomainsAndUsers();
        DomainReplacer.SourceDomains.UnionWith(_sourceDomains);
        Log.Debug("Getting appdata folder Id");
        // Deprovisioning archive backups use a fixed marker instead of an API call, so no real
        // parent id matches it and appdata items are not filtered by id.
        if (_configuration.IsDeprovisioningArchiveBackup)
        {
            _appDataFolderId = "EXCLUDED_BY_MELVEVIA_MAAS";
        }
        else
        {
            _appDataFolderId = _accountDriveService.Files.Get("appdata").ExecuteWithRetry(_configuration).Id;
        }
        if (_isSharedDrive)
        {
            _userStatistics?.UpdateStatus("Locating Shared Drive");
            driveId = LocateSharedDrive();
        }
        // Scan root precedence: DocumentsPath, then the Shared Drive id, then "root". For example,
        // a Shared Drive with a DocumentsPath scans from that folder id.
        _scanRootFolder = HasDocumentsPath ? _user.DocumentsPath : _isSharedDrive ? driveId : "root";
        return driveId;
    }

    /// <summary>
    /// Returns false here. An override that returns true changes the message types to
    /// InternalDocumentVersion, skips the migration-history lookup and skips parent rebuilding
    /// during retries.
    /// </summary>
    protected virtual bool IsLinkParserExport()
    {
        return false;
    }

    /// <summary>
    /// A link-parser export always returns InternalDocumentVersion, whatever isFolder is. Otherwise
    /// folders map to InternalFolder and files to InternalDocument.
    /// </summary>
    protected MessageType GetMessageType(bool isFolder)
    {
        if (IsLinkParserExport())
        {
            return MessageType.InternalDocumentVersion;
        }
        return !isFolder ? MessageType.InternalDocument : MessageType.InternalFolder;
    }

    /// <summary>
    /// Folders are always exported and flushed through ImportMonitor before any file is processed,
    /// so every file can resolve its destination parent. Versions in partial batches and the stored
    /// document ids are flushed last.
    /// </summary>
    internal virtual void ExportDocuments()
    {
        string driveId = PrepareExport();
        _userStatistics.UpdateStatus("Scanning Drive Folders");
        Log.Debug("Getting Drive folder structure");
        FolderUtils.ProcessTopLevelFolder(_configuration, ImportMonitor, _userStatistics, _user, DocumentLocationType.Document);
        string documentsFolderName = string.Empty;

        if (HasDocumentsPath)
        {
            var request = _accountDriveService.Files.Get(_user.DocumentsPath);
            request.SupportsAllDrives = _isSharedDrive;
            // A 404 comes back as null rather than an exception, so a missing DocumentsPath folder
            // is reported with its id.
            var file = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null);
            if (file == null)
            {
                throw new GoogleExporterException("Unable to locate folder with ID: " + _user.DocumentsPath);
            }
            // For a Shared Drive, the DocumentsPath folder must carry the same DriveId that
            // LocateSharedDrive returned.
            if (_isSharedDrive && driveId != file.DriveId)
            {
                throw new GoogleExporterException("The specified folder is not contained within this Shared Drive");
            }

            // When the DocumentsPath folder itself is exported, it is recorded under "root" and
            // exported first. Its name comes from SharedDriveLookup when the id resolves to a
            // drive, and from its title otherwise. That name becomes the root path for the tree
            // scan below.
            if (_configuration.ExportDocumentsPathFolder && _isExport)
            {
                var driveName = SharedDriveLookup.Resolve(file.Id, _isExport);

                if (driveName != null)
                {
                    documentsFolderName = driveName.Name;
                    file.Title = driveName.Name;
                }
                else
                {
                    documentsFolderName = file.Title;
                }

                _scanRootFolder = file.Id;
                RecordFolder("root", string.Empty, file);
                ExportDriveItem(file, true, null);
            }
        }
        // Placed after the DocumentsPath block so a Shared Drive still has its own folder
        // validated first. From here on it follows the scoped path.
        if (_isSharedDrive)
        {
            HasDocumentsPath = true;
        }
        var rootPath = string.Empty;
        if (_configuration.ExportDocumentsPathFolder && _isExport)
        {
            rootPath = documentsFolderName;
        }

        ScanFolderTree(_scanRootFolder, rootPath, true, _isSharedDrive, driveId);
        if (MigrateOrphanedFolders && PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
        {
            PopulateSharedWithMeFolderIds(SharedWithMeFolderIds);
        }
        // The orphaned scan runs only for unscoped My Drive exports, because Shared Drives and
        // DocumentsPath runs have HasDocumentsPath set.
        if (_configuration.GoogleMigrateOrphanedFolders && !HasDocumentsPath)
        {
            Log.Debug("Getting orphaned Drive folders");
            ScanOrphanedFolders(_accountEmail, true);
        }
        _userStatistics?.UpdateStatus("Scanning Drive Folder ACLs");
        Log.Debug("Located {FoldersCount} Drive tree folders for current user under: {RootFolderId}", _knownFolders.Count, _scanRootFolder);
        // Only the All and PersonalOnlyDrive collection types export folders here. Other types
        // skip folder export and go straight to flushing and file processing.
        switch (_configuration.DocumentsCollectionType)
        {
            case DocumentCollectionType.All:
            case DocumentCollectionType.PersonalOnlyDrive:
                ProcessChildFolders(_scanRootFolder);

                if (_configuration.GoogleMigrateOrphanedFolders && !HasDocumentsPath)
                {
                    SaveOrphanedChildren();
                }

                break;
        }
        _userStatistics?.UpdateStatus("Processing Folders");
        if (ImportMonitor != null)
        {
            // The orphaned root is created ahead of time only when ShouldEagerlyCreateOrphanedRoot
            // allows it for the number of orphaned folders found.
            if (DocumentOrphanedUtils.ShouldEagerlyCreateOrphanedRoot(_orphanedFolders.Count))
            {
                Log.Debug("Eagerly creating orphaned root folder before orphaned-item processing ({OrphanedFolderCount} orphaned folders located)", _orphanedFolders.Count);
                _orphanedDocumentProcessor?.EnsureOrphanedRootFolderCreated(false);
            }
            ImportMonitor.ProcessStoredIds(_userStatistics, MessageType.InternalFolder);
            _storedIdsProcessed = true;
        }
        _userStatistics?.UpdateStatus("Processing Drive Items");
        // Unscoped runs list files across all folders owned by the account (a null parentId with
        // an owner filter). Scoped runs list files under the scan root without any owner filter.
        if (!HasDocumentsPath)
        {
            ProcessFolderFiles(null, "All Folders", _accountEmail, false, false, null);
        }
        else
        {
            ProcessFolderFiles(_scanRootFolder, _scanRootFolder, null, false, HasDocumentsPath, driveId);
        }
        // My Drive exports to Google Drive with GoogleMigrateAllDriveItems also pick up starred
        // items the account does not own, and then non-owned items directly in the scan root. A
        // null ownerEmail turns the owner filter into "not owned by the account".
        if (!HasDocumentsPath && _configuration.GoogleMigrateAllDriveItems && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive)
        {
            ProcessFolderFiles(null, "All Folders", null, true, false, null);
            ProcessFolderFiles(_scanRootFolder, _scanRootFolder, null, false, false, null);
        }
        // Walks the folder tree and lists each folder's files. Items already exported by the
        // queries above are skipped by the _seenItems check.
        ProcessFolderTreeFiles(_scanRootFolder, "", HasDocumentsPath, driveId);
        if (ImportMonitor != null)
        {
            if (PlatformHelper.ShouldMigrateVersionsBatch(_configuration, false))
            {
                // Versions still sitting in unfilled batches are pushed to ImportMonitor one by
                // one, each with size 0.
                List<string> list = _exportBatchManager.PartialBatches();
                if (list.Any())
                {
                    foreach (var item in list)
                    {
                        ImportMonitor.CheckImport(item, 0L, _userStatistics, MessageType.InternalDocument);
                    }
                }
            }
            ImportMonitor.ProcessStoredIds(_userStatistics, MessageType.InternalDocument, new Dictionary<string, object> { { "RemoveTeamDriveDefaultOrganizers", _configuration.RemoveTeamDriveDefaultOrganizers } });
        }
    }

    /// <summary>
    /// Adds to folderIds every non-trashed folder the account can see but does not own, when the
    /// first owner is recognized by _sharedFolderOwnerRecognizer. Any error is logged and ends the
    /// paging, and ids added from earlier pages stay in the dictionary.
    /// </summary>
    private void PopulateSharedWithMeFolderIds(SqliteBackedDictionary<string> folderIds)
    {
        Log.Debug("Getting 'Shared With Me' folder ids.");
        var request = _accountDriveService.Files.List();
        request.MaxResults = _configuration.ExportGoogleDriveMaxItems;
        request.Fields = "items(id, title, owners),nextPageToken";
        request.SupportsAllDrives = false;
        request.IncludeItemsFromAllDrives = false;
        request.Corpora = "default";
        // The v2 query language: excludes owned items, keeps folders only and leaves trashed items
        // out.
        request.Q = "not 'me' in owners and mimeType = 'application/vnd.google-apps.folder' and trashed = false";
        do
        {
            try
            {
                if (request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.InternalServerError }, ReturnBehaviour.Throw) is FileList fileList)
                {
                    // The next token is stored before the items are checked. The continue below
                    // jumps to the while test, so an empty page that still has a token does not
                    // end the loop.
                    request.PageToken = fileList.NextPageToken;
                    if (fileList.Items == null || !fileList.Items.Any())
                    {
                        continue;
                    }

                    foreach (var item in fileList.Items)
                    {
                        // Folders with an empty owners list are skipped, and only the first owner
                        // is tested.
                        if (item.Owners.Any())
                        {
                            var ownerEmail = item.Owners.First().EmailAddress;
                            if (_sharedFolderOwnerRecognizer.IsOwnerRecognized(ownerEmail))
                            {
                                folderIds.Add(item.Id);
                            }
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }
            }
            catch (Exception ex)
            {
                // A 500 error gets its own log message. Either way the loop stops instead of
                // retrying the page.
                if (ex is GoogleApiException {HttpStatusCode: HttpStatusCode.InternalServerError})
                {
                    Log.Error(ex, "Google API returned status 500 InternalServerError when trying to fetch 'Shared With Me' folders.'");
                }
                else
                {
                    Log.Error(ex, "Error while getting 'Shared With Me' folders.");
                }
                break;
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken));
    }

    /// <summary>
    /// Both paths end by rebuilding the Drive services with admin access, so every request after
    /// this runs as the account chosen for the drive.
    /// </summary>
    private string LocateSharedDrive()
    {
        string result;
        if (MigrationModeResolver.IsMaasMigrationMode)
        {
            result = ResolveMaasSharedDrive();
        }
        else
        {
            result = ResolveSharedDrive();
        }
        InitializeDriveService(true);
        return result;
    }

    /// <summary>
    /// Exports the folders grouped under the empty-string parent key, through the same
    /// level-by-level walk as ProcessChildFolders.
    /// </summary>
    private void SaveOrphanedChildren()
    {
        Log.Debug("Saving orphaned children");
        ProcessChildFolders(string.Empty);
    }

    /// <summary>
    /// Applies only to Google Drive imports that have GoogleCheckDomainSharing on. A Shared Drive
    /// reads About through the export admin, because the drive itself has no user account. Policies
    /// "incomingOnly" and "disallowed" stop the export with an exception.
    /// </summary>
    private void CheckDriveSharingPolicy()
    {
        if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive && _configuration.GoogleCheckDomainSharing)
        {
            var about = _isSharedDrive
                    ? _googleServiceFactory.Drive(_configuration.GoogleExportAdminName, true).About.Get().ExecuteWithRetry(_configuration)
                    : _accountDriveService.About.Get().ExecuteWithRetry(_configuration);
            if (about.DomainSharingPolicy.Equals("incomingOnly") || about.DomainSharingPolicy.Equals("disallowed"))
            {
                throw new DocumentExporterException("Domain Drive sharing policy must be set to allow sharing outside of the domain to migrate Google Drive items.");
            }
        }
    }

    /// <summary>
    /// An owner whose IsAuthenticatedUser is null counts as not being the account.
    /// </summary>
    private static bool IsOwnedByAuthenticatedUser(File file)
    {
        return file.Owners.Any(owner => owner.IsAuthenticatedUser.GetValueOrDefault());
    }

    /// <summary>
    /// A parent id with no entry is a leaf, so the recursion ends there. The depth of recursion
    /// equals the depth of the folder tree.
    /// </summary>
    private void ProcessChildFolders(string parentId)
    {
        if (_childFoldersByParentId.ContainsKey(parentId))
        {
            var folders = _childFoldersByParentId[parentId];
            // Folders are processed in parallel, but children are only scanned after every folder
            // at this level is done, and only for folders that ExportDriveItem accepted.
            var processedIds = new ConcurrentHashSet<string>();
            Parallel.ForEach(folders, new ParallelOptions {MaxDegreeOfParallelism = _configuration.DocumentsThreadCount}, folder =>
            {
                Log.Debug("Starting to process folder: {FolderTitle}, {FolderId}", folder.Title, folder.Id);
                if (ExportDriveItem(folder, true, null))
                {
                    processedIds.Add(folder.Id);
                }
            });
            foreach (var text in processedIds)
            {
                Log.Debug("Processing child folders of: {FolderId}", text);
                ProcessChildFolders(text);
            }
        }
    }

    /// <summary>
    /// Depth-first over _childFoldersByParentId. Every child folder is recursed into, whether or
    /// not its own files were listed. parentPath passes through unchanged and serves only as a log
    /// label in ProcessFolderFiles.
    /// </summary>
    private void ProcessFolderTreeFiles(string parentId, string parentPath, bool variableScopeIncluded, string driveId)
    {
        if (!_childFoldersByParentId.ContainsKey(parentId))
        {
            return;
        }
        foreach (var item in _childFoldersByParentId[parentId])
        {
            // Because && binds tighter than ||, files are listed when the import is Google Drive
            // and non-owned contents or a group import are allowed, or when the export is a Shared
            // Drive, or when the account owns the folder.
            if ((_configuration.GoogleMigrateNonOwnedFolderContents || _isGroupGoogleImport) && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive || _isSharedDrive || IsOwnedByAuthenticatedUser(item))
            {
                ProcessFolderFiles(item.Id, parentPath, null, false, variableScopeIncluded, driveId);
            }
            ProcessFolderTreeFiles(item.Id, parentPath, variableScopeIncluded, driveId);
        }
    }

    /// <summary>
    /// Returns a clause to append to a v2 query, or null when there are no options or both lists
    /// are empty. Example: Include with mime types ["text/plain"] and extensions ["pdf"] gives "and
    /// (mimeType = 'text/plain' or fileExtension = 'pdf')". Exclude gives "and not (...)" instead.
    /// Null lists on options are replaced with empty lists.
    /// </summary>
    private string BuildFileFilterQuery(FileFilterOptions options)
    {
        if (options != null)
        {
            if (!options.FileFilterMimeTypes.IsNullOrEmpty() || !options.FileFilterExtensions.IsNullOrEmpty())
            {
                options.FileFilterMimeTypes ??= [];
                options.FileFilterExtensions ??= [];
                var insert = options.FileFilterOption == FileFilterOption.Include ? "and" : "and not";

                var mimeTypes = options.FileFilterMimeTypes.Select(id => "mimeType = '" + id + "'");
                var extensions = options.FileFilterExtensions.Select(id => "fileExtension = '" + id + "'");
                var listMimes = mimeTypes.Concat(extensions).ToList();

                var mimes = string.Join(" or ", listMimes);

                return insert + " (" + mimes + ")";
            }
        }

        return null;
    }

    internal void ProcessFolderFiles(string parentId, string parentPath, string ownerEmail, bool includeSharedWithMe, bool variableScopeIncluded, string driveId)
    {
        var request = _accountDriveService.Files.List();
        request.MaxResults = _configuration.ExportGoogleDriveMaxItems;
        request.Fields = "items(shortcutDetails,md5Checksum,copyable,description,id,kind,labels,mimeType,createdDate,modifiedDate,fileSize,originalFilename,owners/isAuthenticatedUser,owners/emailAddress,parents(id,isRoot),title,writersCanShare,driveId,downloadUrl,exportLinks,version,capabilities(canDownload, canReadRevisions)),nextPageToken";
        request.Q = "mimeType != 'application/vnd.google-apps.folder'";
        request.SupportsAllDrives = _isSharedDrive;
        request.IncludeItemsFromAllDrives = _isSharedDrive;
        // Shared Drive queries are limited to that drive's corpus. My Drive leaves Corpora and
        // DriveId unset.
        request.Corpora = _isSharedDrive ? "drive" : null;
        request.DriveId = _isSharedDrive ? driveId : null;
        if (parentId != null)
        {
            request.Q += string.Format(" and '{0}' in parents", parentId);
        }
        // Scoped runs (variableScopeIncluded) apply no owner filter. Otherwise the items are owned
        // by ownerEmail, or, when it is null, not owned by the acting account.
        if (!variableScopeIncluded)
        {
            if (ownerEmail != null)
            {
                request.Q += string.Format(" and '{0}' in owners", HttpUtility.HtmlEncode(ownerEmail));
            }
            else
            {
                request.Q += string.Format(" and not '{0}' in owners", HttpUtility.HtmlEncode(_accountEmail));
            }
        }
        if (includeSharedWithMe)
        {
            // The "shared with me" pass only covers starred items.
            request.Q += " and starred = true";
        }
        if (_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleDriveApiQuery))
        {
            Log.Trace("Deprovisioning migration. Apply google drive API search query: {ConfigurationDeprovisioningGoogleDriveApiQuery}", _configuration.Deprovisioning.GoogleDriveApiQuery);

            // The configured deprovisioning query is wrapped in parentheses, so any "or" inside it
            // cannot widen the filters before it.
            request.Q += @" and (" + _configuration.Deprovisioning.GoogleDriveApiQuery + ")";
        }
        // File type filters apply only to the initial backup.
        if (_configuration.IsInitialBackup)
        {
            var fileFilterQuery = BuildFileFilterQuery(_configuration.FileFilterOptions);
            if (fileFilterQuery != null)
            {
                request.Q += " " + fileFilterQuery;
            }
        }
        Log.Debug("Making query for Drive folder contents: {ParentPath}, {RequestQ}", parentPath, request.Q);
        FileList fileList;
        do
        {
            fileList = request.ExecuteWithRetry(_configuration);
            if (fileList != null)
            {
                // The whole page finishes in parallel before the next page is requested, because
                // Parallel.ForEach blocks until every item is done.
                request.PageToken = fileList.NextPageToken;
                if (fileList.Items != null && fileList.Items.Any())
                {
                    Log.Debug("Processing {FilesItemsCount} files in parent: {ParentPath} ({ParentFolderId})", fileList.Items.Count, parentPath, parentId);
                    var options = new ParallelOptions {MaxDegreeOfParallelism = _configuration.GoogleExportThreadCount};
                    Parallel.ForEach(fileList.Items, options, ProcessFile);
                }
            }
            else
            {
                request.PageToken = null;
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken));
    }

    /// <summary>
    /// Runs under _parentFolderLock. It exports each unknown, non-excluded parent and then,
    /// recursively, that parent's own parents. A parent whose export fails is not added to
    /// _knownFolders, so a later file can try it again.
    /// </summary>
    private void EnsureParentFolders(File file)
    {
        foreach (var parentRef in file.Parents)
        {
            if (string.IsNullOrEmpty(parentRef.Id))
            {
                continue;
            }

            if (_knownFolders.ContainsKey(parentRef.Id))
            {
                continue;
            }

            if (IsExcludedParent(parentRef))
            {
                continue;
            }

            var parentFile = GetFile(parentRef.Id, true);
            if (parentFile == null)
            {
                Log.Warn("Unable to locate parent folder {ParentId} for file {FTitle}", parentRef.Id, file.Title);
                continue;
            }

            if (!IsOwnedByAuthenticatedUser(parentFile))
            {
                var fileOwner = GetFirstOwnerEmail(parentFile);
                var userConfiguration = _configuration.LocateUserFromExportName(fileOwner);
                // A parent with no owner email, or whose owner is being migrated with documents
                // on, is left for that owner's own run. An owner found in the configuration with
                // documents off falls through and is exported here.
                if (string.IsNullOrEmpty(fileOwner) || (userConfiguration != null && userConfiguration.ProcessUser && userConfiguration.ProcessDocuments))
                {
                    Log.Debug("Migrating user is not the owner of the parent folder and owner is actively being migrated, do not migrate parent folder now.");
                    continue;
                }

                if (userConfiguration == null)
                {
                    // An owner not in the user list is exported only when the lower-cased email is
                    // a key of the DomainReplacer replacement table. A null table or a missing key
                    // leaves the folder to orphaned-document handling.
                    var existingSourceDomain = DomainReplacer.GetDomainReplacementsTable(_configuration)?.ContainsKey((fileOwner ?? string.Empty).ToLowerInvariant());
                    if (!(existingSourceDomain ?? false))
                    {
                        Log.Debug("Parent folder {ParentId} owner {OwnerEmail} is not in the user list, skipping to let orphaned documents handle it.", parentRef.Id, fileOwner);
                        continue;
                    }
                }
            }

            if (ExportDriveItem(parentFile, true, null))
            {
                // The parent is added to _knownFolders before recursing, so a parent reached again through
                // another path or a cycle is skipped.
                _knownFolders.Add(parentRef.Id, string.Empty);

                EnsureParentFolders(parentFile);
            }
            else
            {
                Log.Debug("Unable to migrate parent folder {ParentId} for file {FTitle}", parentRef.Id, file.Title);
            }
        }
    }

    /// <summary>
    /// The appdata folder and any parent that IsRootParent reports are never exported as folders.
    /// </summary>
    private bool IsExcludedParent(ParentReference parent)
    {
        return _appDataFolderId.Equals(parent.Id) || IsRootParent(parent);
    }

    /// <summary>
    /// Returns the file's comments and replies as DocumentComment items. One comment that fails to
    /// convert is logged and skipped. A failure while listing is logged, and the comments collected
    /// so far are returned. Missing dates become EpochTime. The Drive file id is taken from
    /// document.OriginalLocation.
    /// </summary>
    private List<DocumentComment> GetFileComments(InternalDocument document, DriveService service)
    {
        if (document == null)
        {
            throw new ArgumentNullException("document");
        }
        if (service == null)
        {
            throw new ArgumentNullException("service");
        }
        // Comments are only exported for Google Drive imports with comment export on, and never
        // for mime types in MimeTypesWithoutComments.
        if (!_configuration.GoogleExportDriveFileComments || _configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleDrive)
        {
            return new List<DocumentComment>();
        }
        if (MimeTypesWithoutComments.Contains(document.MimeType))
        {
            return new List<DocumentComment>();
        }
        Log.Debug("Exporting comments for : {DocumentId} - {DocumentTitle}", document.Id, document.Title);
        var list = new List<DocumentComment>();
        try
        {
            var fileComments = service.Comments.List(document.OriginalLocation);
            fileComments.MaxResults = _configuration.GoogleExportDriveCommentsMaxItems;
            CommentList commentList;
            do
            {
                commentList = fileComments.ExecuteWithRetry(_configuration);
                if (commentList != null)
                {
                    fileComments.PageToken = commentList.NextPageToken;
                    if (commentList.Items != null && commentList.Items.Any())
                    {
                        foreach (var comment in commentList.Items)
                        {
                            try
                            {
                                if (comment != null)
                                {
                                    var item = new DocumentComment
                                    {
                                        Anchor = comment.Anchor,
                                        Author = new DocumentCommentUser
                                        {
                                            DisplayName = comment.Author.DisplayName, 
                                            EmailAddress = ResolveCommentAuthorEmail(comment.Author, true, document)
                                        },
                                        CommentId = comment.CommentId, 
                                        Content = comment.Content,
                                        CreatedDate = comment.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                                        ModifiedDate = comment.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                                        Status = comment.Status,
                                        Context = comment.Context != null ? new ContextData
                                        {
                                            Type = comment.Context.Type,
                                            Value = comment.Context.Value
                                        } : null, 
                                        Replies = []
                                    };
                                    if (comment.Replies != null && comment.Replies.Count > 0)
                                    {
                                        foreach (var reply in comment.Replies)
                                        {
                                            item.Replies.Add(new DocumentCommentReply
                                            {
                                                Author = new DocumentCommentUser
                                                {
                                                    DisplayName = reply.Author.DisplayName, 
                                                    EmailAddress = ResolveCommentAuthorEmail(reply.Author, false, document)
                                                },
                                                ReplyId = reply.ReplyId, 
                                                Content = reply.Content,
                                                CreatedDate = reply.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                                                ModifiedDate = reply.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime, 
                                                Verb = reply.Verb
                                            });
                                        }
                                    }
                                    list.Add(item);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warn(ex, "Unable to retrieve file comment. The message is : {ExMessage}", ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    fileComments.PageToken = null;
                }
            }
            while (!string.IsNullOrEmpty(fileComments.PageToken));
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Unable to retrieve file comments. The message is : {ExMessage}", ex.Message);
        }
        return list;
    }

    /// <summary>
    /// Resolution order: no author or display name gives null, then a valid EmailAddress, then a
    /// single ACL entry with the same display name, then the active-user map, then the
    /// suspended-user map. Example: two ACL entries named "Sam" are logged and skipped, and the
    /// lookup moves on to the maps.
    /// </summary>
    private string ResolveCommentAuthorEmail(User user, bool isComment, InternalDocument document)
    {
        if (user == null || string.IsNullOrEmpty(user.DisplayName))
        {
            Log.Debug("Author not found, {CommentType} can not be exported.", isComment ? "comment" : "reply comment");
            return null;
        }
        if (StringUtil.IsValidEmail(user.EmailAddress))
        {
            return user.EmailAddress;
        }
        var aclList = document.AclList;
        if (aclList != null && aclList.Count > 0)
        {
            var sourceUserMatchList = document.AclList?.Where(acl => acl.UserDisplayName == user.DisplayName);
            var userMatchCount = sourceUserMatchList != null ? sourceUserMatchList.Count() : 0;
            if (userMatchCount > 1)
            {
                Log.Debug("Multiple users ({UserMatchCount} user count) found with {AuthorDisplayName} in Acl list.", userMatchCount, user.DisplayName);
            }
            if (userMatchCount == 1)
            {
                return sourceUserMatchList.FirstOrDefault()?.User;
            }
        }

        if (_activeUserEmailsByDisplayName != null && !string.IsNullOrEmpty(user.DisplayName) && _activeUserEmailsByDisplayName.ContainsKey(user.DisplayName))
        {
            var email = _activeUserEmailsByDisplayName[user.DisplayName];
            Log.Debug("Found the following email : {Email} for {AuthorDisplayName} in reverse all users.", email, user.DisplayName);
            return email;
        }
        if (_suspendedUserEmailsByDisplayName != null && !string.IsNullOrEmpty(user.DisplayName) && _suspendedUserEmailsByDisplayName.ContainsKey(user.DisplayName))
        {
            var email = _suspendedUserEmailsByDisplayName[user.DisplayName];
            Log.Debug("Found the following email : {Email} for {AuthorDisplayName} in reverse suspended users.", email, user.DisplayName);
            return email;
        }
        return null;
    }

    /// <summary>
    /// Exposes ExportDriveItem to other classes. The bool result is whatever ExportDriveItem
    /// returns.
    /// </summary>
    internal bool ShouldExportFile(File file, bool isFolder, string contentHash)
    {
        return ExportDriveItem(file, isFolder, contentHash);
    }

    /// <summary>
    /// Returns an empty list for folders or when versions are off. A file with Version above 1 gets
    /// its revisions. Otherwise, including a null Version, the document itself becomes the single
    /// version, which requires doc.Version to be set.
    /// </summary>
    private List<FileVersionExport> GetFileVersions(File file, bool isFolder, InternalDocument doc, bool ignoreErrors)
    {
        List<FileVersionExport> list = new List<FileVersionExport>();
        if (!isFolder && PlatformHelper.ShouldMigrateVersions(_configuration))
        {
            if (file.Version is > 1)
            {
                // The JSON round trip gives later versions their own InternalDocument, so setting
                // doc.Version for the first entry does not change the queued copies.
                var clonedDoc = JsonSerializer.Deserialize<InternalDocument>(JsonSerializer.Serialize(doc));
                clonedDoc.SetConfiguration(_configuration);
                clonedDoc.UserId = _userId;
                list = GetRevisionVersions(file);
                if (list.Any())
                {
                    var first = true;
                    // Only the first designated version updates doc itself. Each later one is
                    // queued through QueueFileVersion under "<version id>_<user id>".
                    foreach (var fileVersionExport in list)
                    {
                        if (first)
                        {
                            doc.Version = new FileVersion
                                {Version = fileVersionExport.Version, VersionLabel = fileVersionExport.VersionLabel};
                            first = false;
                            continue;
                        }
                        
                        var newId = fileVersionExport.Id + "_" + _userId;
                        QueueFileVersion(clonedDoc, fileVersionExport, newId, ignoreErrors);
                    }
                }
            }
            else
            {
                var fileVersion1 = new FileVersionExport
                {
                    Id = doc.OriginalLocation,
                    Size = doc.FileSize,
                    Created = doc.Created,
                    CreatedBy = doc.CreatedBy,
                    VersionLabel  = doc.Version.VersionLabel,
                    Version  = doc.Version.Version,
                    LastModifiedBy = doc.LastModifiedBy,
                    StreamLocation = doc.StreamLocation,
                    ContentHash = doc.SourceContentHash
                };
                list.Add(fileVersion1);
            }
        }
        return list;
    }

    /// <summary>
    /// Revision ids are ordered newest first, and revisions with no modified date sort last as
    /// EpochTime. FileVersionUtil.ConvertGoogleVersions then picks at most PreviousDocumentVersions
    /// of them and maps each to its version value. A picked revision without a download link
    /// throws, which stops version export for the whole file.
    /// </summary>
    private List<FileVersionExport> GetRevisionVersions(File file)
    {
        var list = new List<FileVersionExport>();
        var revisions = GetRevisions(file.Id);
        var revisionIds = revisions.OrderByDescending(revision => revision.ModifiedDateDateTimeOffset ?? DateTimeUtility.EpochTime)
            .Select(revision => revision.Id).ToList();

        Log.Debug("Getting the latest {configuration.PreviousDocumentVersions} versions.",
            _configuration.PreviousDocumentVersions);

        var designatedVersions =
            FileVersionUtil.ConvertGoogleVersions(revisionIds, _configuration.PreviousDocumentVersions);

        foreach (var fileVersionMap in designatedVersions)
        {
            var revision  = revisions.FirstOrDefault(candidate => candidate.Id == fileVersionMap.Key);
            Log.Debug("Working on Google Version {versionId} of file with Id: {FileId}. Equivalent Office version: {versionValue}", fileVersionMap.Key, file.Id, fileVersionMap.Value);
            var downloadUrl = GoogleDriveDownloadService.GetRevisionDownloadLocation(revision);
            if (string.IsNullOrEmpty(downloadUrl))
            {
                var newStr = $"Failed to export File with name '{file.Title}' and Id '{file.Id}'. Version with Id {revision.Id} does not have a download link.";
                Log.Debug(newStr);
                throw new GoogleExporterException(newStr);
            }
            
            Log.Debug("Version Download Link: {downloadLink } ", downloadUrl);

            var fileVersion = new FileVersionExport()
            {
                CheckInComment = string.Empty,
                Created = revision.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                Size = revision.FileSize.GetValueOrDefault(),
                CreatedBy = revision.LastModifyingUser.EmailAddress,
                VersionLabel = fileVersionMap.Value,
                Version = fileVersionMap.Value,
                ContentHash = revision.Md5Checksum ?? string.Empty,
                StreamLocation = downloadUrl,
                Id = file.Id + "-" + fileVersionMap.Value
            };

            list.Add(fileVersion);
        }

        return list;
    }

    /// <summary>
    /// Builds a log label. Examples: a shortcut to a folder gives "Folder Shortcut(id)", and a file
    /// titled "a.txt" gives "File a.txt(id)". There is no space before the parenthesis.
    /// </summary>
    private string DescribeItem(File file, bool isFolder)
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (isFolder || file.ShortcutDetails?.TargetMimeType == "application/vnd.google-apps.folder")
        {
            stringBuilder.Append("Folder");
        }
        else
        {
            stringBuilder.Append("File");
        }
        if (file.MimeType == "application/vnd.google-apps.shortcut")
        {
            stringBuilder.Append(" Shortcut");
        }
        else
        {
            stringBuilder.Append(" " + (file.Title ?? "Unknown"));
        }
        stringBuilder.Append("(" + file.Id + ")");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Decides whether a shortcut may be exported, exporting its target first when needed. It
    /// throws GoogleExporterException when the target id is empty, the target is missing, on
    /// another drive or trashed, and returns false when the target must not be migrated.
    /// isFDifSource is tri-state: null means it places no limit, and false keeps an unchanged
    /// shortcut from being exported again.
    /// </summary>
    private bool ProcessShortcutTarget(InternalDocument doc, bool? isFDifSource, string targetFileDriveId)
    {
        Log.Debug("Processing target file {DocumentTargetFileId} for shortcut file: {DocumentId}:{DocumentTitle}", 
            doc.TargetFileId, doc.Id, doc.Title);
        
        if (string.IsNullOrEmpty(doc.TargetFileId))
        {
            var message = $"Unable to export shortcut file {doc.Id}:{doc.Title}: empty target file id.";
            Log.Debug(message);
            throw new GoogleExporterException(message);
        }
        
        var targetFile = GetFile(doc.TargetFileId, true);
        if (targetFile == null)
        {
            var message = "Shortcut target file with id: " + doc.TargetFileId + " could not be found, skip export of the shortcut file. ";
            Log.Debug(message);
            throw new GoogleExporterException(message);
        }
        
        Log.Debug("Exporting shortcut target file {TargetFileTitle}, {TargetFileId}.", targetFile.Title, targetFile.Id);
        
        // Null drive ids compare as empty, so a My Drive shortcut and a My Drive target match.
        if ((targetFileDriveId ?? string.Empty) != (targetFile.DriveId ?? string.Empty))
        {
            var message = "Migration of shortcut files pointing to files in different drives is not supported.";
            Log.Debug(message);
            throw new GoogleExporterException(message);
        }
        
        if (targetFile.Labels is {Trashed: not null} && targetFile.Labels.Trashed.Value)
        {
            var message = $"Shortcut target file {targetFile.Title}, {targetFile.Id} has been trashed, skip export of the shortcut file. ";
            Log.Debug(message);
            throw new GoogleExporterException(message);
        }
        
        var targetFileOwner = GetFirstOwnerEmail(targetFile);
        // A target whose owner domain is not in _sourceDomains is marked external instead of being exported.
        // When isFDifSource is false, the shortcut is not re-exported at all.
        if (!string.IsNullOrEmpty(targetFileOwner) && !_sourceDomains.Contains(StringUtil.GetEmailDomainPart(targetFileOwner)))
        {
            if (isFDifSource.HasValue && !isFDifSource.Value)
            {
                return false;
            }
            doc.IsTargetFileExternal = true;
            return true;
        }
        
        // A target owned by someone else is allowed only when the import is not cloud storage,
        // GoogleMigrateAllDriveItems is on, and, if GoogleMigrateItemsFromListedUsers is on, the
        // owner is a configured user.
        if (!StringUtil.EqualsWithNullHandling(targetFileOwner, _accountEmail))
        {
            if (_configuration.IsCloudStorageImport())
            {
                Log.Debug("Shortcut target file {TargetFileTitle}, {TargetFileId} is from another user, skip export of the shortcut file. ", targetFile.Title, targetFile.Id);
                return false;
            }
            
            if (!_configuration.GoogleMigrateAllDriveItems)
            {
                Log.Debug("Shortcut target file {Title}, {Id} is from another user and GoogleMigrateAllDriveItems is set to false, skip export of the shortcut file.", targetFile.Title, targetFile.Id);
                return false;
            }
            
            if (_configuration.GoogleMigrateItemsFromListedUsers && _configuration.LocateUserFromExportName(targetFileOwner) == null)
            {
                Log.Debug("Shortcut target file {Title}, {Id} is not from listed users and GoogleMigrateItemsFromListedUsers is set to true, skip export of the shortcut file.", targetFile.Title, targetFile.Id);
                return false;
            }
        }
        
        var targetFileHash = DriveFileHasher.ComputeContentHash(targetFile, _configuration);

        // A target with an owner but no parents has its hash computed again, this time from a
        // fetch made as that owner.
        if (!string.IsNullOrEmpty(targetFileOwner) && targetFile.Parents.Count == 0)
        {
            targetFileHash = GetFileHash(targetFileOwner, doc.TargetFileId, _configuration);
        }

        doc.TargetFileHash = targetFileHash;
        // Same key format as CheckMigrationHistory, so a target exported earlier in this run,
        // directly or through another shortcut, is recognized.
        var targetFileMigrationKey = targetFile.Id + "_" + _userId;
        bool targetFileInMemoryAlreadyMigrated;
        lock (_seenItemsLock)
        {
            targetFileInMemoryAlreadyMigrated = _seenItems.ContainsKey(targetFileMigrationKey);
        }
        // When the target is unchanged in history, the result depends only on isFDifSource: false
        // means the shortcut is unchanged too. This return bypasses the seen-item and ExportDriveItem steps
        // below.
        if (_migrationHistoryManager.HadHistoryResult(_configuration, _userId, targetFileMigrationKey, out var destinationId))
        {
            Log.Debug("Shortcut target file {Title}, {Id} has records in migration history, check if file has been changed.", targetFile.Title, targetFile.Id);
            if (!FileUtils.ForceRemigration(_configuration, targetFileMigrationKey, destinationId, targetFileHash, targetFile.FileSize.GetValueOrDefault()))
            {
                Log.Debug("Shortcut target file {TargetFileTitle}, {TargetFileId} has not been changed.", targetFile.Title, targetFile.Id);
                if (isFDifSource.HasValue && !isFDifSource.Value)
                {
                    Log.Debug("Shortcut file {DocumentTitle}, {DocumentId} has not been changed, no need to re-migrate", doc.Title, doc.Id);
                    return false;
                }
                
                Log.Debug("Shortcut file {DocumentTitle}, {DocumentId} has changed, need to re-migrate", doc.Title, doc.Id);
                return true;
            }
        }
        if (isFDifSource.HasValue && !isFDifSource.Value)
        {
            // With isFDifSource false, the shortcut is marked for forced re-migration, because its
            // target changed or has no history.
            doc.ForceRemigration = true;
        }
        // A target already seen in this run is not passed to ExportDriveItem again.
        if (targetFileInMemoryAlreadyMigrated)
        {
            return true;
        }
        // The target is exported as a folder when its mime type is the Drive folder type, and
        // carries the hash computed above.
        if (!ExportDriveItem(targetFile, targetFile.MimeType == "application/vnd.google-apps.folder", targetFileHash))
        {
            Log.Warn("Target file: {TargetFileId} for shortcut file {Id}:{Title} is not exported, skip export of the shortcut file.", doc.TargetFileId, doc.Id, doc.Title);
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Fetches the file as emailAddress with admin access and hashes it with DriveFileHasher using
    /// the given configuration.
    /// </summary>
    private string GetFileHash(string emailAddress, string fileId, Configuration configuration)
    {
        var request = _googleServiceFactory.Drive(emailAddress, true).Files.Get(fileId);
        request.Fields = "inheritedPermissionsDisabled,shortcutDetails, driveId, md5Checksum, copyable, description, downloadUrl, exportLinks, id, kind, labels, mimeType, createdDate, modifiedDate, fileSize, originalFilename, owners/isAuthenticatedUser,owners/emailAddress,parents(id, isRoot),title,writersCanShare,capabilities(canDownload)";
        return DriveFileHasher.ComputeContentHash(request.ExecuteWithRetry(_configuration), configuration);
    }

    /// <summary>
    /// Considers only parents found in _folderPathsById and skips "root". Both outputs stay null
    /// when no parent qualifies.
    /// </summary>
    private void GetTopAncestor(File file, out string parentFileDriveId, out string topAncestorFileId)
    {
        parentFileDriveId = null;
        topAncestorFileId = null;
        var ancestorParentReferences = new Dictionary<string, string>();
        if (file.Parents != null)
        {
            foreach (var reference in file.Parents)
            {
                if (_folderPathsById.ContainsKey(reference.Id) && reference.Id != "root")
                {
                    ancestorParentReferences[_folderPathsById[reference.Id]] = reference.Id;
                }
            }
        }
        if (ancestorParentReferences.Count <= 0)
        {
            return;
        }
        // Keys are values from _folderPathsById for each parent, split on '/'. The key with the fewest segments
        // wins: "a/b" (2) beats "a/b/c" (3). On a tie, OrderBy keeps insertion order, and two
        // parents with the same key keep only the later one.
        var topAncestor = ancestorParentReferences
            .OrderBy(pair => pair.Key.Split('/').Length).ToList()[0];
        // topAncestorFileId receives the _folderPathsById value, and parentFileDriveId receives the parent
        // reference id.
        topAncestorFileId = topAncestor.Key;
        parentFileDriveId = topAncestor.Value;
    }

    /// <summary>
    /// ACLs are always read through an admin Drive service for the acting account, whatever
    /// _accountDriveService was built with. aclStatus is updated by the reader.
    /// </summary>
    private List<AclItem> GetAclList(File file, ref string aclStatus, bool aclOption)
    {
        Log.Debug("Getting ACLs as migrating user '{UserEmail}' for: {DriveFileTitle} ({DriveFileId})", 
            _accountEmail, file.Title, file.Id);
        
        return _driveAclReader.GetAcls(_googleServiceFactory.Drive(_accountEmail, true), file.Id, ref aclStatus, "application/vnd.google-apps.folder".Equals(file.MimeType), aclOption);
    }

    /// <summary>
    /// Picks the export name. When OriginalFilename is set and differs from Title, the cleaned
    /// title is used, with a mime-based extension added unless it already has a well-known one.
    /// With no original name, the title gets an ExportedFileSuffixes suffix. Otherwise, or after an
    /// exception, OriginalFilename is returned.
    /// </summary>
    private string GetFileName(File file)
    {
        if (!string.IsNullOrWhiteSpace(file.OriginalFilename) && !file.OriginalFilename.Equals(file.Title))
        {
            try
            {
                if (string.IsNullOrEmpty(file.Title))
                {
                    // An empty title is replaced with "unknown" on the File object itself, so
                    // later uses of file.Title see that value too.
                    file.Title = "unknown";
                }
                var cleanFileName = StringUtil.CleanFileName(file.Title).TrimEnd('.');
                var extension = StringUtil.GetExtensionDirect(cleanFileName);
                if (string.IsNullOrEmpty(extension))
                {
                    return AppendExtensionFromMimeType(file, cleanFileName);
                }
                
                // Example: title "notes.txt" keeps its name if "txt" is well known. Otherwise the
                // extension for the mime type is appended after the existing name.
                return StringUtil.IsWellKnownExtension(extension) ? cleanFileName : AppendExtensionFromMimeType(file, cleanFileName);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Unable to get extension from title : {DriveFileTitle}", file.Title);
            }
        }

        if (string.IsNullOrWhiteSpace(file.OriginalFilename))
        {
            // With no original file name, the title gets a suffix from ExportedFileSuffixes when its mime type is
            // listed there.
            return !ExportedFileSuffixes.TryGetValue(file.MimeType, out var name) ? file.Title : file.Title + name;
        }

        return file.OriginalFilename ?? string.Empty;
    }

    /// <summary>
    /// Google-native mime types are first mapped through ExportMimeTypes to their export type, so
    /// the extension matches the converted file.
    /// </summary>
    private static string AppendExtensionFromMimeType(File file, string cleanFileName)
    {
        string mimeType = ExportMimeTypes.ContainsKey(file.MimeType) ? ExportMimeTypes[file.MimeType] : file.MimeType;
        return cleanFileName + StringUtil.GetExtensionFromMimeType(mimeType);
    }

    /// <summary>
    /// Keeps ACL entries with no user, and those whose user domain is in _sourceDomains (see
    /// IsInternalAcl).
    /// </summary>
    private void RemoveExternalAcls(InternalDocument doc)
    {
        doc.AclList = doc.AclList.Where(IsInternalAcl).ToList();
    }
    
    /// <summary>
    /// Drops entries whose user's domain is in GoogleExcludeExplicitDomainPermissions. Entries with
    /// no user are kept.
    /// </summary>
    private void RemoveExcludedDomainAcls(InternalDocument doc)
    {
        doc.AclList = doc.AclList.Where(x => x.User == null || !_configuration.GoogleExcludeExplicitDomainPermissions.Contains(StringUtil.GetEmailDomainPart(x.User))).ToList();
    }

    /// <summary>
    /// Returns false to skip (already seen in this run, or unchanged in history), null to force
    /// re-migration because of file size, and true to export because the item is new or changed.
    /// The id enters _seenItems before the history checks, so a second occurrence in the same run
    /// is skipped whatever the first decided.
    /// </summary>
    private bool? CheckMigrationHistory(File file, string currentItemId, bool isV2Import, string contentHash)
    {
        lock (_seenItemsLock)
        {
            if (_seenItems.ContainsKey(currentItemId))
            {
                Log.Debug("Seen item: {DriveFileTitle} ({Id}), during this run, already processed", file.Title, currentItemId);
                return false;
            }
            _seenItems.Add(currentItemId);
        }
        if (!isV2Import && FileUtils.ForceRemigrationOverSize(_configuration, currentItemId, file.FileSize.GetValueOrDefault()))
        {
            Log.Debug("File '{Id}' will be forced to re-migrate because of fileSize: {DriveFileFileSize}", currentItemId, file.FileSize.GetValueOrDefault());
            return null;
        }
        // Link-parser and v2 imports skip the history lookup and count as new.
        if (!IsLinkParserExport() && !isV2Import && _migrationHistoryManager.HadHistoryResult(_configuration, _userId, currentItemId, out var previousHash))
        {
            if (FileUtils.ForceRemigration(_configuration, currentItemId, previousHash, contentHash, file.FileSize.GetValueOrDefault()))
            {
                Log.Debug("File '{Id}' has been modified based on hash: {FileHash}/{Hash}", currentItemId, contentHash, previousHash);
                return true;
            }
            
            Log.Debug("Item with id '{Id}' has already been migrated, skipping", currentItemId);

            // When GoogleFormResponsesHelper.TryGetCompanionId gives a companion id that also has
            // history, the companion gets the same "Already Migrated" result.
            bool hasCompanionInHistory = GoogleFormResponsesHelper.TryGetCompanionId(file.MimeType, currentItemId, out var companionId) && _migrationHistoryManager.HadHistoryResult(_configuration, _userId, companionId);
            lock (_statisticsLock)
            {
                ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, currentItemId, _userId, MessageType.InternalDocument, true, true, "Already Migrated");
                if (hasCompanionInHistory)
                {
                    ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, companionId, _userId, MessageType.InternalDocument, true, true, "Already Migrated");
                }
            }
            
            return false;
        }
        return true;
    }

    /// <summary>
    /// Wired to ImportMonitor.GetRefreshedFileHash. It fetches only md5Checksum and fileSize with
    /// the current acting service. A missing size becomes 0.
    /// </summary>
    public FileHashRefresh RefreshFileHash(string fileId)
    {
        var getFileRequest = _accountDriveService.Files.Get(fileId);
        getFileRequest.Fields = "md5Checksum,fileSize";
        var file = getFileRequest.ExecuteWithRetry(_configuration);

        return new FileHashRefresh
        {
            FileSize = file.FileSize.GetValueOrDefault(),
            Hash = file.Md5Checksum
        };
    }

    /// <summary>
    /// Callers treat a null result as "not found".
    /// </summary>
    private File GetFile(string currentFileId, bool supportsAllDrives)
    {
        return _driveServiceWrapper.GetFile(currentFileId, supportsAllDrives);
    }

    /// <summary>
    /// Retries previously failed files instead of doing a full scan. PrepareExport runs first for
    /// the same setup, the folders are flushed before the documents, and a link-parser export
    /// neither rebuilds nor flushes folders.
    /// </summary>
    internal void RetryFailedFiles()
    {
        string driveId = PrepareExport();
        if (!string.IsNullOrEmpty(_user.DocumentsDestinationPath))
        {
            // If the DocumentsDestinationPath folder already exists at the destination, the
            // destination-folder processor is told not to export it again.
            var destinationsInfo = ImportMonitor.TryGetDestinationDocumentBySourceId(FolderUtils.GenerateDestinationFolderPathId(_user.DocumentsDestinationPath));
            if (destinationsInfo.Any())
            {
                _destinationFolderProcessor.SetSkipDocumentsPathFolderExport(true);
            }
        }
        var failedFilesSource = new GoogleDriveFailedFilesSource(_configuration, _failedItemManager, _user, _driveServiceWrapper, _userStatistics, _isSharedDrive, GetMessageType(false));

        foreach (var currentFile in failedFilesSource.EnumerateFiles())
        {
            var pathFromRoot = GetParentChain(currentFile);
            // Files that cannot be retried are re-queued with a reason rather than exported.
            if (!CanRetryFailedFile(currentFile, pathFromRoot, out var failureReason))
            {
                RequeueFailedItem(currentFile, failureReason);
                continue;
            }

            if (!IsLinkParserExport())
            {
                RebuildParentHierarchy(currentFile, pathFromRoot, driveId);
            }

            ExportDriveItem(currentFile, false, null);
        }

        if (!IsLinkParserExport())
        {
            ImportMonitor?.ProcessStoredIds(_userStatistics, MessageType.InternalFolder);
        }
        ImportMonitor?.ProcessStoredIds(_userStatistics, MessageType.InternalDocument);
    }

    /// <summary>
    /// Fails with a reason when the file is trashed, or when the file or any ancestor is an orphan
    /// root and orphaned-folder migration is off. failureReason is null when it succeeds.
    /// </summary>
    private bool CanRetryFailedFile(File file, List<File> parentChain, out string failureReason)
    {
        if (IsTrashed(file))
        {
            failureReason = "Source document is in Google Drive Trash. Restore it at the source before retrying.";
            return false;
        }

        // The hierarchy is the file followed by its ancestors nearest first, so HasOrphanInChain
        // tests each element against the ones above it.
        var hierarchy = new List<File>(parentChain.Count + 1) {file};
        hierarchy.AddRange(parentChain);
        if (HasOrphanInChain(hierarchy) && !_configuration.GoogleMigrateOrphanedFolders)
        {
            failureReason = "The failed file or its ancestors are orphaned, and orphaned document processing is turned off for this migration. Please allow orphaned documents migration, or move the failed file under the users drive to continue";
            return false;
        }

        failureReason = null;
        return true;
    }

    /// <summary>
    /// Shared Drives keep every ancestor. My Drive chains stop at ownership breaks and orphan
    /// roots. The hierarchy counts as an orphan root when the file itself, or any chain entry, is
    /// one.
    /// </summary>
    private void RebuildParentHierarchy(File file, List<File> parentChain, string driveId)
    {
        var failedItemHierarchy = _isSharedDrive
            ? BuildSharedDriveChain(parentChain)
            : BuildParentChain(parentChain);

        var isHierarchyRoot = IsOrphanRoot(file, parentChain) || failedItemHierarchy.Any(entry => entry.IsOrphanRoot());

        ProcessParentChain(failedItemHierarchy, driveId, isHierarchyRoot);
    }

    /// <summary>
    /// Keeps every ancestor, none marked as an orphan root. Each entry's parent is the next
    /// element, and the topmost gets "". Example: [B, A] becomes B with parent A, then A with
    /// parent "".
    /// </summary>
    private List<FolderChainEntry> BuildSharedDriveChain(List<File> parentChain)
    {
        var list = new List<FolderChainEntry>(parentChain.Count);
        for (var i = 0; i < parentChain.Count; i++)
        {
            var entry = new FolderChainEntry();
            entry.SetFile(parentChain[i]);
            entry.SetOrphanRoot(false);
            entry.SetParentId(i + 1 >= parentChain.Count ? string.Empty : parentChain[i + 1].Id);
            list.Add(entry);
        }
        return list;
    }

    /// <summary>
    /// Re-creates or matches each ancestor folder from the topmost down.
    /// </summary>
    private void ProcessParentChain(List<FolderChainEntry> allItems, string driveId, bool isHierarchyRoot)
    {
        // If the hierarchy is orphan-rooted and the destination already holds
        // "orphaned_folder_id", the orphaned root is marked as created so it is not made twice.
        if (isHierarchyRoot && ImportMonitor.TryGetDestinationDocumentBySourceId("orphaned_folder_id").Count != 0)
        {
            _orphanedDocumentProcessor.SetIsOrphanedRootFolderCreated(true);
        }
        var ancestorUnmatched = false;
        // The parent chain is ordered nearest parent first, so walking it backwards handles the
        // topmost ancestor first and each folder after its own parent. Once one folder has no
        // matching destination, ancestorUnmatched stays set, and every folder below it is exported through
        // ExportDriveItem instead of being matched to an older destination.
        for (var i = allItems.Count - 1; i >= 0; i--)
        {
            var item = allItems[i];
            var currentId = item.GetParentId();
            // Looks up the parent id in _folderPathsById, and uses empty when the parent is not
            // recorded.
            var destinationParentId = _folderPathsById.TryGetValue(currentId, out var value) ? value : string.Empty;
            // RecordFolder is called for every entry, whether it is later matched or exported, so each
            // folder gets its parent mapping before the match check.
            RecordFolder(currentId, destinationParentId, item.GetFile());
            if (!ancestorUnmatched && TryGetExistingDestination(item, out var result))
            {
                // For Google imports, a matched folder's source-to-destination mapping is
                // persisted so that items under it resolve their destination parent.
                if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
                {
                    SaveFolderMapping(item.GetFile().Id, result);
                }
            }
            else
            {
                ancestorUnmatched = true;
                ExportDriveItem(item.GetFile(), true, null);
            }
        }
    }

    /// <summary>
    /// Walks ancestors nearest first and stops at the first one not owned in its remaining chain.
    /// An orphan root is included and then ends the list. Example: for [C, B, A] where B's parent A
    /// breaks ownership, C and B are kept, B is marked as the orphan root, and A is dropped.
    /// </summary>
    private List<FolderChainEntry> BuildParentChain(List<File> parentChain)
    {
        var list = new List<FolderChainEntry>();
        for (var i = 0; i < parentChain.Count; i++)
        {
            var file = parentChain[i];
            var remainingChain = parentChain.GetRange(i + 1, parentChain.Count - (i + 1));
            if (!IsOwnedInChain(file, remainingChain))
            {
                break;
            }
            var item = new FolderChainEntry();
            item.SetFile(file);
            item.SetOrphanRoot(false);
            item.SetParentId(remainingChain.FirstOrDefault()?.Id ?? string.Empty);

            // An orphan root ends the chain. It is recorded in _orphanedFolders with an empty parent so that it
            // is placed under the orphaned root.
            if (IsOrphanRoot(file, remainingChain))
            {
                _orphanedFolders[file.Id] = new OrphanedFolderData
                {
                    IsAuthenticatedUser = DocumentOrphanedUtils.IsAuthenticatedUserAnOwner(file.Owners), 
                    FolderName = file.Title, 
                    ParentId = string.Empty
                };
                item.SetOrphanRoot(true);
                item.SetParentId(string.Empty);
                list.Add(item);
                break;
            }
            list.Add(item);
        }
        return list;
    }

    /// <summary>
    /// An owned folder with no parents is an orphan root. So is a folder whose nearest parent is
    /// not owned in its own remaining chain. An empty parent list otherwise gives false.
    /// </summary>
    private bool IsOrphanRoot(File file, IReadOnlyCollection<File> currentFileParents)
    {
        if (file.OwnedByMe.GetValueOrDefault() && file.Parents.Count == 0)
        {
            return true;
        }
        var file2 = currentFileParents.FirstOrDefault();
        if (file2 == null)
        {
            return false;
        }
        if (!IsOwnedInChain(file2, currentFileParents.Skip(1).ToList()))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the first owner only. An ownerless folder is normal on a Shared Drive and counts as
    /// owned, but in My Drive it throws FailMigrationException. An unrecognized owner still counts
    /// when any later ancestor is owned by the account, and never when parents is empty.
    /// </summary>
    private bool IsOwnedInChain(File file, IReadOnlyList<File> parents)
    {
        string ownerEmail = file.Owners?.FirstOrDefault()?.EmailAddress;
        if (ownerEmail == null)
        {
            if (!_isSharedDrive)
            {
                throw new FailMigrationException($"Folder {file.Title} ({file.Id}) has no owner. This is an unexpected case.");
            }
            return true;
        }
        if (_sharedFolderOwnerRecognizer.IsOwnerRecognized(ownerEmail))
        {
            return true;
        }
        return parents.Any(parent => parent.OwnedByMe.GetValueOrDefault());
    }

    /// <summary>
    /// Returns the ancestors nearest first, following the first parent reference of each.
    /// </summary>
    private List<File> GetParentChain(File file)
    {
        var fileParents = new List<File>();
        var current = file;
        while (true)
        {
            // Only the first parent is followed. The walk stops at an item with no parent, at a
            // parent for which IsRootParent is true, or at a parent that cannot be fetched.
            var parentRef = current.Parents?.FirstOrDefault();
            if (string.IsNullOrEmpty(parentRef?.Id) || IsRootParent(parentRef))
            {
                break;
            }

            var parent = GetFile(parentRef.Id, true);
            if (parent == null)
            {
                Log.Warn("Unable to locate parent folder {ParentId} for item {ItemTitle} during failed file parent folder hierarchy traversal.", parentRef.Id, current.Title);
                break;
            }

            fileParents.Add(parent);
            current = parent;
        }
        return fileParents;
    }

    /// <summary>
    /// Checks the destination records for this source folder in order and returns the first match.
    /// An orphan root matches a record under the orphaned root, and a root-level folder matches one
    /// directly under the destination root. Any folder also matches a record whose destination
    /// parent equals its parent's mapped destination, or "" when that parent is unmapped. A match
    /// is stored in _destinationIdsBySourceId for the children below it.
    /// </summary>
    private bool TryGetExistingDestination(FolderChainEntry entry, out string pathToRoot)
    {
        var currentSrcFileId = entry.GetFile().Id;
        foreach (var destinationDocumentBySourceId in ImportMonitor.TryGetDestinationDocumentBySourceId(currentSrcFileId))
        {
            if (entry.IsOrphanRoot() && destinationDocumentBySourceId.IsUnderOrphanedDocumentsRoot)
            {
                _destinationIdsBySourceId[entry.GetFile().Id] = destinationDocumentBySourceId.DestinationId;
                pathToRoot = destinationDocumentBySourceId.DestinationId;
                return true;
            }
            var parents = entry.GetFile().Parents;
            // A folder with no parents, or whose first parent is one for which IsRootParent is true, only
            // matches a destination directly under the destination root.
            var isRootParent = parents.Count == 0 || IsRootParent(parents.First());
            if (isRootParent)
            {
                if (destinationDocumentBySourceId.IsUnderDestinationRoot)
                {
                    _destinationIdsBySourceId[entry.GetFile().Id] = destinationDocumentBySourceId.DestinationId;
                    pathToRoot = destinationDocumentBySourceId.DestinationId;
                    return true;
                }
            }
            if ((!_destinationIdsBySourceId.TryGetValue(entry.GetParentId(), out var parentDestinationId) ? string.Empty : parentDestinationId) ==
                destinationDocumentBySourceId.DestinationParentId)
            {
                _destinationIdsBySourceId[entry.GetFile().Id] = destinationDocumentBySourceId.DestinationId;
                pathToRoot = destinationDocumentBySourceId.DestinationId;
                return true;
            }
        }
        pathToRoot = null;
        return false;
    }

    /// <summary>
    /// A failed save is only logged. The retry goes on without the persisted mapping.
    /// </summary>
    private void SaveFolderMapping(string sourceId, string destinationId)
    {
        try
        {
            var internalDriveFileMapping = new InternalDriveFileMapping(_configuration)
            {
                Id = sourceId,
                DestinationId = destinationId
            };
            internalDriveFileMapping.Save();
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to persist folder mapping {SourceId} -> {DestinationId}: {Message}", sourceId, destinationId, ex.Message);
        }
    }

    private void RequeueFailedItem(File file, string failureReason)
    {
        Log.Warn("Re-queuing failed item {FileId} ({FileTitle}): {Reason}", file.Id, file.Title, failureReason);

        var itemId = file.Id + "_" + _userId;
        var messageType = GetMessageType(false);
        var itemResultExport = ItemExporterBase.GetItemResultExport(_configuration, itemId, _userId, messageType);
        itemResultExport.Code = (int)HttpStatusCode.InternalServerError;
        itemResultExport.Reason = failureReason;
        itemResultExport.Details = "Document " + file.Title;
        itemResultExport.FailedItem = _failedItemManager.CreateFailedItemRetry(_configuration, _userId, itemId, messageType, GoogleFailedItemHelper.CreateDocumentDictionary(file.Id), _user.ExportName);
        itemResultExport.Save(true);

        lock (_statisticsLock)
        {
            if (IsLinkParserExport())
            {
                _userStatistics.LinkParserExportFailure++;
            }
            else
            {
                _userStatistics.DocumentExportFailure++;
            }
        }
    }
    
    /// <summary>
    /// Looks up the drive by export name and switches the acting account to the one
    /// GetSharedDriveAuthorizationInfoLocal resolves through the current service. Members are saved
    /// when MigrateTeamDriveMembers is on, and the services are then rebuilt for the new account. A
    /// missing drive throws.
    /// </summary>
    private string ResolveSharedDrive()
    {
        var drive = SharedDriveLookup.Resolve(_user.ExportName, _isExport);
        if (drive != null)
        {
            var driveId = drive.Id;
            _accountEmail = UserImporterBase.GetSharedDriveAuthorizationInfoLocal(_configuration, this._accountDriveService, drive, this._userIdsByEmail, this._emailsByUserId, _isExport, out var levelPermissions);
            if (_configuration.MigrateTeamDriveMembers)
            {
                this.SaveSharedDriveMembers(levelPermissions);
            }

            this.InitializeDriveService(true);
            return driveId;
        }
        else
        {
            Log.Warn("Unable to locate Shared Drive: {UserExportName}", _user.ExportName);
            throw new GoogleExporterException("Unable to locate Shared Drive: " + _user.ExportName);
        }
    }
    
    /// <summary>
    /// In MaaS mode the export name is used directly as the drive id, and the configured organizer
    /// becomes the acting account. No lookup call is made.
    /// </summary>
    private string ResolveMaasSharedDrive()
    {
        _accountEmail = _configuration.MaasSettings.TeamDriveOrganizerEmail;
        return _user.ExportName;
    }
    
    /// <summary>
    /// Runs on Parallel.ForEach workers. Items in appdata, trashed items and, in deprovisioning
    /// mode, items with an excluded parent return without exporting and without recording any
    /// result. All other items are exported as non-folders once their parents are ensured.
    /// </summary>
    private void ProcessFile(File file)
    {
        if (file.Parents.FirstOrDefault(parent => _appDataFolderId.Equals(parent.Id)) != null)
        {
            return;
        }

        if (file.Labels is {Trashed: not null} && file.Labels.Trashed.Value)
        {
            return;
        }

        if (_configuration.IsDeprovisioningMode)
        {
            string trimmedLowerExcludedFolder = null;
            lock (_excludedFoldersLock)
            {
                if (_excludedFolderIds.Count > 0 && file != null)
                {
                    var count = file.Parents?.Count;
                    if (count > 0)
                    {
                        // Any parent that matches an excluded id is enough to skip the file.
                        trimmedLowerExcludedFolder = file.Parents.FirstOrDefault(IsExcludedFolder)?.Id;
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(trimmedLowerExcludedFolder))
            {
                Log.Trace("File with title '{FTitle}' skipped. Parent folder of file exists in list of excluded folder ids", file != null ? file.Title : null);
                return;
            }
        }

        // Parent folders are only ensured for My Drive Google imports, and only when AreParentsKnown is false
        // for the file.
        if (!_isSharedDrive && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive && !AreParentsKnown(file))
        {
            // EnsureParentFolders runs under a single lock. Parallel files that share a missing
            // parent then check and update _knownFolders one at a time, so the parent is exported only once.
            lock (_parentFolderLock)
            {
                EnsureParentFolders(file);
            }
        }

        ExportDriveItem(file, false, null);
    }

    /// <summary>
    /// Case-insensitive, so "ABC" and "abc" match. The caller holds _excludedFoldersLock.
    /// </summary>
    private bool IsExcludedFolder(ParentReference parent)
    {
        return _excludedFolderIds.Any(folderId => string.Compare(folderId, parent?.Id, StringComparison.InvariantCultureIgnoreCase) == 0);
    }

    private bool IsInternalAcl(AclItem acl)
    {
        return acl.User == null || _sourceDomains.Contains(StringUtil.GetEmailDomainPart(acl.User));
    }

    /// <summary>
    /// Returns true as soon as any element is an orphan root, judged against the elements after it.
    /// An empty chain returns false.
    /// </summary>
    private bool HasOrphanInChain(List<File> chain)
    {
        for (var i = 0; i < chain.Count; i++)
        {
            var remaining = chain.GetRange(i + 1, chain.Count - (i + 1));
            if (IsOrphanRoot(chain[i], remaining))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// One ancestor in a retry chain: the folder, whether it is the orphan root, and its source
    /// parent id, which is "" for the topmost entry or an orphan root.
    /// </summary>
    private sealed class FolderChainEntry
    {
        private File _file;
        private bool _isOrphanRoot;
        private string _parentId;

        public File GetFile()
        {
            return _file;
        }

        public void SetFile(File file)
        {
            _file = file;
        }

        public bool IsOrphanRoot()
        {
            return _isOrphanRoot;
        }

        public void SetOrphanRoot(bool isOrphanRoot)
        {
            _isOrphanRoot = isOrphanRoot;
        }

        public string GetParentId()
        {
            return _parentId;
        }

        public void SetParentId(string parentId)
        {
            _parentId = parentId;
        }
    }
}
