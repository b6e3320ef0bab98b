/*
 * Scans a Drive account's folder tree and exports single Drive items as saved InternalDocuments
 * handed to the import monitor. ScanFolderTree walks folders breadth-first from a root, and
 * RecordFolder stores each folder's slash-joined path and its place in its parent's child list.
 * ScanOrphanedFolders then adds folders owned by a user whose parents lie outside that tree, as
 * roots under the empty parent id. ExportDriveItem depends on those maps being filled first:
 * BuildDocument turns parent ids into folder paths, and the orphaned-document step checks parents
 * against the known folders. LoadSourceDomainsAndUsers fills the domain and user lookups, and
 * builds display-name maps only when comment export is on.
 */
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.DriveApi;
using MelveVia.Migrate.Migration.Google.OrphanedDocuments;
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// The scanning half of the Drive reader: the state of one export (the folder tree found, the
/// domains and users of the source) and the export of a single item into an InternalDocument that
/// the import monitor hands on.
/// </summary>
internal partial class GoogleDriveReader
{
    /// <summary>
    /// Used both in the ListFolders query filter and as a member of MimeTypesWithoutComments.
    /// </summary>
    private const string FolderMimeType = "application/vnd.google-apps.folder";

    /// <summary>Suffix of a Google editor file's exported copy, for files without an original name.</summary>
    private static readonly Dictionary<string, string> ExportedFileSuffixes = new()
    {
        { "application/vnd.google-apps.document", ".docx" },
        { "application/vnd.google-apps.spreadsheet", ".xlsx" },
        { "application/vnd.google-apps.presentation", ".pptx" },
        { "application/vnd.google-apps.drawing", ".png" },
        { "application/vnd.google-apps.script", ".json" },
    };

    /// <summary>Types that carry no comments of their own.</summary>
    private static readonly HashSet<string> MimeTypesWithoutComments = new()
    {
        FolderMimeType,
        "application/vnd.google-apps.shortcut",
        "application/vnd.google-apps.form",
        "application/vnd.google-apps.site",
        "application/vnd.google-apps.map",
        "application/vnd.google-apps.script",
    };

    private IUserStatistics _userStatistics;
    private GoogleAdminService _adminService;
    private GoogleUserDriveChecker _userDriveChecker;
    private GoogleDriveAclReader _driveAclReader;
    private DriveService _accountDriveService;
    private GoogleServiceFactory _googleServiceFactory;
    private IGoogleDriveServiceWrapper _driveServiceWrapper;
    private ISharedDriveResolver _sharedDriveResolver;
    /// <summary>
    /// Stays null until the SharedWithMeFolderIds property first creates it, so the SQLite-backed
    /// store is opened only when it is needed.
    /// </summary>
    private SqliteBackedDictionary<string> _sharedWithMeFolderIds;

    /// <summary>The source user ids by address and the addresses by id, as the admin service caches them.</summary>
    private Dictionary<string, string> _userIdsByEmail = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Replaced as a whole by LoadCachedUsers, so the case-insensitive comparer set here holds only
    /// until that call runs.
    /// </summary>
    private Dictionary<string, string> _emailsByUserId = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The source's domains, and the addresses of its active and suspended users by display name.</summary>
    private HashSet<string> _sourceDomains = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null unless GoogleExportDriveFileComments is set; LoadSourceDomainsAndUsers fills these two
    /// maps only in that case.
    /// </summary>
    private Dictionary<string, string> _activeUserEmailsByDisplayName;
    private Dictionary<string, string> _suspendedUserEmailsByDisplayName;

    /// <summary>The migrating account (user, or shared drive organizer) and whether a shared drive is exported.</summary>
    private string _accountEmail;
    private bool _isSharedDrive;

    /// <summary>The folder the scan starts at: "root", a documents path or the shared drive.</summary>
    private string _scanRootFolder;

    /// <summary>Child folders by parent id ("" for orphaned roots), folder paths by id, and the folders found.</summary>
    private readonly Dictionary<string, List<File>> _childFoldersByParentId = new();
    /// <summary>
    /// Keeps the latest path written for an id; a folder recorded twice gets the path of its last
    /// RecordFolder call.
    /// </summary>
    private readonly Dictionary<string, string> _folderPathsById = new();
    /// <summary>
    /// Acts as the set of folders inside the scanned tree; ScanOrphanedFolders, AreParentsKnown and
    /// the orphan check in ExportDriveItem test membership here.
    /// </summary>
    private readonly Dictionary<string, string> _knownFolders = new();
    /// <summary>
    /// Held by RecordFolder so that the three folder maps are updated together for each folder.
    /// </summary>
    private readonly object _folderTreeLock = new();

    /// <summary>Orphaned folders (their parent is out of reach) by id.</summary>
    private readonly Dictionary<string, OrphanedFolderData> _orphanedFolders = new();

    /// <summary>
    /// Resolved from the DI container on first access and then reused.
    /// </summary>
    private ISharedDriveResolver SharedDriveLookup => _sharedDriveResolver ??= DIProvider.Resolve<ISharedDriveResolver>();

    /// <summary>Folders shared with the user by an owner this migration recognises.</summary>
    private SqliteBackedDictionary<string> SharedWithMeFolderIds => _sharedWithMeFolderIds ??= new SqliteBackedDictionary<string>(_configuration, true);

    /// <summary>Orphaned items are kept, under the orphaned documents root.</summary>
    private bool MigrateOrphanedFolders => _configuration.GoogleMigrateOrphanedFolders;

    /// <summary>
    /// These protected members expose the private fields and properties above under other names;
    /// they hold no state of their own.
    /// </summary>
    protected IUserStatistics _stats => _userStatistics;

    protected DriveService _driveService => _accountDriveService;

    protected bool _isGroupFolderUser => _isSharedDrive;

    protected string _rootResourceFolder
    {
        get => _scanRootFolder;
        set => _scanRootFolder = value;
    }

    /// <summary>
    /// Only logs the account, then runs the whole export through ExportDocuments.
    /// </summary>
    internal void ManageGoogleFiles()
    {
        Log.Debug("Exporting Drive items of {UserExportName} as {UserEmail}", _user.ExportName, _accountEmail);
        ExportDocuments();
    }

    /// <summary>
    /// Loads the source's domains and users: the domains make ACLs internal or external, the users
    /// resolve comment authors and shared drive organizers.
    /// </summary>
    private void LoadSourceDomainsAndUsers()
    {
        // Creates the admin service once; later calls reuse the same instance.
        _adminService ??= GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);
        // A null domain set from the cache becomes an empty set, so that no domain counts as a
        // source domain.
        _sourceDomains = new HashSet<string>(_adminService.GetCachedDomains(_userId) ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
        _adminService.LoadCachedUsers(_userId, out _userIdsByEmail, out _emailsByUserId, null, true);

        // The display-name maps are only built when file comments are exported.
        if (_configuration.GoogleExportDriveFileComments)
        {
            _activeUserEmailsByDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _suspendedUserEmailsByDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var user in _adminService.GetUserList())
            {
                // Active and suspended users go into separate maps, so a name can resolve to one
                // address in each.
                var names = user.IsSuspended ? _suspendedUserEmailsByDisplayName : _activeUserEmailsByDisplayName;
                // Given and family names are joined and trimmed: given "A" with an empty family
                // name gives "A", and a user with both empty is skipped.
                var displayName = $"{user.GivenName} {user.FamilyName}".Trim();
                // When two users share a display name, the first one listed keeps it.
                if (!string.IsNullOrEmpty(displayName) && !names.ContainsKey(displayName))
                {
                    names[displayName] = user.OriginalEmail;
                }
            }
        }
    }

    /// <summary>
    /// Records a folder under its parent: its path, and the parent's list of child folders.
    /// </summary>
    private void RecordFolder(string parentId, string parentPath, File folder)
    {
        // The lock lets several scans record folders at the same time.
        lock (_folderTreeLock)
        {
            // A parent path of "Projects" and a title of "Reports" give "Projects/Reports"; an
            // empty parent path gives just "Reports".
            var path = string.IsNullOrEmpty(parentPath) ? folder.Title : parentPath + "/" + folder.Title;
            _folderPathsById[folder.Id] = path;
            _knownFolders[folder.Id] = path;
            // A null parent id is stored under "", the same key orphaned roots use.
            if (!_childFoldersByParentId.TryGetValue(parentId ?? string.Empty, out var children))
            {
                children = new List<File>();
                _childFoldersByParentId[parentId ?? string.Empty] = children;
            }

            // A folder met twice under the same parent is added to the child list only once,
            // though its paths are still rewritten.
            if (children.All(child => child.Id != folder.Id))
            {
                children.Add(folder);
            }
        }
    }

    /// <summary>
    /// Walks the folders below a root, level by level, recording each one with RecordFolder.
    /// </summary>
    private void ScanFolderTree(string rootId, string rootPath, bool recursive, bool sharedDrive, string driveId)
    {
        // Breadth-first queue of folder ids with their paths. The root itself is never recorded,
        // only the folders below it.
        var pending = new Queue<(string Id, string Path)>();
        pending.Enqueue((rootId, rootPath));
        while (pending.Count > 0)
        {
            var (parentId, parentPath) = pending.Dequeue();
            // Each parent needs one paged query for its direct child folders.
            foreach (var folder in ListFolders($"'{parentId}' in parents", sharedDrive, driveId))
            {
                if (IsExcludedFolderForScan(folder))
                {
                    continue;
                }

                // Excluded folders are skipped before this call and never queued, so their whole
                // subtree is left out of the tree.
                RecordFolder(parentId, parentPath, folder);
                if (recursive)
                {
                    // Reads the path RecordFolder has just stored, so a child's path builds on its
                    // parent's full path.
                    pending.Enqueue((folder.Id, _folderPathsById[folder.Id]));
                }
            }
        }
    }

    /// <summary>
    /// Finds the user's folders whose parent the user cannot reach: each becomes an orphaned root
    /// (under the "" parent) and its subtree is scanned like the main tree.
    /// </summary>
    private void ScanOrphanedFolders(string ownerEmail, bool recursive)
    {
        // Lists every folder the owner owns, whatever its place; only those not reached by the
        // main scan are handled below.
        var query = $"'{ownerEmail}' in owners";
        foreach (var folder in ListFolders(query, false, null))
        {
            if (_knownFolders.ContainsKey(folder.Id) || IsExcludedFolderForScan(folder))
            {
                continue;
            }

            // A folder with any parent that is the root or a known folder counts as reachable. A
            // folder with no parents gives null here, so it is treated as orphaned.
            var reachableParent = folder.Parents?.Any(parent => IsRootParent(parent) || _knownFolders.ContainsKey(parent.Id)) == true;
            if (reachableParent)
            {
                continue;
            }

            // The orphaned root is marked with an empty ParentId, matching the "" key it is
            // recorded under.
            _orphanedFolders[folder.Id] = new OrphanedFolderData
            {
                IsAuthenticatedUser = DocumentOrphanedUtils.IsAuthenticatedUserAnOwner(folder.Owners),
                FolderName = folder.Title,
                ParentId = string.Empty
            };
            // The root must be recorded before its subtree is scanned, so that its path exists for
            // its children.
            RecordFolder(string.Empty, string.Empty, folder);
            // Subfolders of an orphaned root get paths that start with the root's title, for
            // example "Old/Reports".
            ScanFolderTree(folder.Id, folder.Title, recursive, false, null);
            // Only the direct child folders of the orphaned root are marked here, each with the
            // root's id as its ParentId.
            foreach (var child in _childFoldersByParentId.TryGetValue(folder.Id, out var children) ? children : new List<File>())
            {
                _orphanedFolders[child.Id] = new OrphanedFolderData
                {
                    IsAuthenticatedUser = DocumentOrphanedUtils.IsAuthenticatedUserAnOwner(child.Owners),
                    FolderName = child.Title,
                    ParentId = folder.Id
                };
            }
        }
    }

    /// <summary>
    /// Returns every non-trashed folder that matches the condition, collecting all pages into one
    /// list.
    /// </summary>
    private List<File> ListFolders(string condition, bool sharedDrive, string driveId)
    {
        var result = new List<File>();
        var request = _accountDriveService.Files.List();
        // Sets the page size only; the loop below still follows page tokens until none remain.
        request.MaxResults = _configuration.ExportGoogleDriveMaxItems;
        request.Q = $"mimeType = '{FolderMimeType}' and trashed = false and {condition}";
        request.Fields = "items(id,title,mimeType,owners/isAuthenticatedUser,owners/emailAddress,parents(id,isRoot),labels,driveId,createdDate,modifiedDate,shortcutDetails,capabilities(canDownload)),nextPageToken";
        // For a shared drive, the query is limited to that drive's corpus by its id; otherwise
        // these options stay off or null.
        request.SupportsAllDrives = sharedDrive;
        request.IncludeItemsFromAllDrives = sharedDrive;
        request.Corpora = sharedDrive ? "drive" : null;
        request.DriveId = sharedDrive ? driveId : null;
        do
        {
            var page = request.ExecuteWithRetry(_configuration);
            // A null page leaves a null token, which ends the loop instead of repeating the same
            // request.
            request.PageToken = page?.NextPageToken;
            if (page?.Items != null)
            {
                result.AddRange(page.Items);
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken));

        return result;
    }

    /// <summary>
    /// True for the application data folder and, in deprovisioning mode, for folders whose title is
    /// in ExcludedFolders.
    /// </summary>
    private bool IsExcludedFolderForScan(File folder)
    {
        if (_appDataFolderId != null && folder.Id == _appDataFolderId)
        {
            return true;
        }

        // Matching is on the folder title, so every folder with an excluded name is skipped,
        // wherever it sits in the tree.
        if (_configuration.IsDeprovisioningMode && _configuration.ExcludedFolders?.Contains(folder.Title) == true)
        {
            // Several scans may exclude folders at the same time, so the id set is updated under
            // its own lock.
            lock (_excludedFoldersLock)
            {
                _excludedFolderIds.Add(folder.Id);
            }

            return true;
        }

        return false;
    }

    /// <summary>A parent that is the drive's root: never exported as a folder of its own.</summary>
    private bool IsRootParent(ParentReference parent)
    {
        // A null parent counts as root. When a shared drive is exported, its scan root id is
        // treated as root as well, since the drive itself is not a folder.
        return parent == null
               || parent.IsRoot == true
               || string.Equals(parent.Id, "root", StringComparison.Ordinal)
               || (_isSharedDrive && !string.IsNullOrEmpty(_scanRootFolder) && string.Equals(parent.Id, _scanRootFolder, StringComparison.Ordinal));
    }

    /// <summary>A file whose parents are all in the scanned tree (or the root) needs no parent exported for it.</summary>
    private bool AreParentsKnown(File file)
    {
        // A file with no parent list, or an empty one, also counts as fully known.
        return file.Parents == null || file.Parents.Count == 0 || file.Parents.All(parent => IsRootParent(parent) || _knownFolders.ContainsKey(parent.Id));
    }

    private static bool IsTrashed(File file)
    {
        // Either flag is enough for the file to count as trashed.
        return file.Labels?.Trashed == true || file.ExplicitlyTrashed == true;
    }

    private static string GetFirstOwnerEmail(File file)
    {
        // Returns the first owner that has a non-empty address, or null if there is none.
        return file.Owners?.FirstOrDefault(owner => !string.IsNullOrEmpty(owner.EmailAddress))?.EmailAddress;
    }

    private IList<Revision> GetRevisions(string fileId)
    {
        var request = _accountDriveService.Revisions.List(fileId);
        // Not Found is passed in as an expected status with the Null return behaviour; a null
        // response becomes an empty list.
        var revisions = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null);
        return revisions?.Items ?? new List<Revision>();
    }

    /// <summary>
    /// Records the members of the shared drive being exported, so that the import gives the
    /// destination drive the same members.
    /// </summary>
    private void SaveSharedDriveMembers(IList<Permission> levelPermissions)
    {
        // The id joins the export and import names, for example "sales" and "sales-new" give
        // "sales_sales-new".
        var members = new InternalTeamDriveMembers(_configuration, _user.ImportName)
        {
            Id = _user.ExportName + "_" + _user.ImportName
        };
        foreach (var permission in levelPermissions ?? new List<Permission>())
        {
            // Permissions without an email address, such as domain permissions, are recorded by
            // their domain.
            members.AddMember(permission.EmailAddress ?? permission.Domain, permission.Role, permission.Type, permission.Id);
        }

        // A null permission list still saves a member record, with no members.
        members.Save();
    }

    /// <summary>
    /// Queues an older version of a file as a document of its own, under the version's id.
    /// </summary>
    private void QueueFileVersion(InternalDocument document, FileVersionExport version, string versionId, bool ignoreErrors)
    {
        try
        {
            // The JSON round trip gives an independent copy, so the changes below do not touch the
            // current version's document.
            var versionDocument = System.Text.Json.JsonSerializer.Deserialize<InternalDocument>(System.Text.Json.JsonSerializer.Serialize(document));
            // The configuration and user id are set again on the copy instead of relying on what
            // serialization carries over.
            versionDocument.SetConfiguration(_configuration);
            versionDocument.UserId = _userId;
            // The version gets its own id and points back to the current document through
            // ParentFileId.
            versionDocument.Id = versionId;
            versionDocument.ParentFileId = document.Id;
            versionDocument.Version = new FileVersion { Version = version.Version, VersionLabel = version.VersionLabel };
            versionDocument.StreamLocation = version.StreamLocation;
            versionDocument.FileSize = version.Size;
            versionDocument.SourceContentHash = version.ContentHash;
            versionDocument.LastModified = version.Created;
            versionDocument.LastModifiedBy = version.CreatedBy;
            versionDocument.Save();
            // Each saved version is handed to the import monitor as a version message.
            ImportMonitor?.CheckImport(versionId, version.Size, _userStatistics, MessageType.InternalDocumentVersion);
        }
        catch (Exception ex) when (ignoreErrors)
        {
            Log.Warn(ex, "Version {VersionId} of {DocumentId} could not be queued", versionId, document.Id);
        }
    }

    /// <summary>
    /// Exports one Drive item: unless it was handled before, its document (metadata, parents,
    /// folder path, ACLs, comments, versions) is saved and handed to the import monitor. False when
    /// the item is skipped or fails; a failure is recorded as a failed item.
    /// </summary>
    private bool ExportDriveItem(File file, bool isFolder, string contentHash)
    {
        if (file == null)
        {
            return false;
        }

        // The id is the Drive id and the user id joined by an underscore, for example "abc" and
        // "42" give "abc_42", so the same file exported for two users gives two items.
        var itemId = file.Id + "_" + _userId;
        // A hash given by the caller is used as it is; one is computed only when none is given.
        contentHash ??= DriveFileHasher.ComputeContentHash(file, _configuration);
        // False means the item is skipped. Null marks it for forced remigration; any other result
        // exports it normally.
        var history = CheckMigrationHistory(file, itemId, false, contentHash);
        if (history == false)
        {
            return false;
        }

        var messageType = GetMessageType(isFolder);
        try
        {
            var document = BuildDocument(file, isFolder, itemId, contentHash);
            document.ForceRemigration = history == null;

            // A shortcut whose target cannot be processed is skipped without being saved.
            if (document.IsShortcut && !ProcessShortcutTarget(document, history, file.DriveId))
            {
                return false;
            }

            string aclOwner = null;
            // A null ACL list becomes empty, so the two filters below always have a list to work
            // on.
            document.AclList = GetAclList(file, ref aclOwner, _isSharedDrive) ?? new List<AclItem>();
            if (_configuration.GoogleExcludeExternalPermissions)
            {
                RemoveExternalAcls(document);
            }

            if (_configuration.GoogleExcludeExplicitDomainPermissions?.Count > 0)
            {
                RemoveExcludedDomainAcls(document);
            }

            // Folders get no comments and no versions; only files go through both lookups.
            document.Comments = isFolder ? new List<DocumentComment>() : GetFileComments(document, _accountDriveService);
            if (!isFolder)
            {
                GetFileVersions(file, false, document, true);
            }

            // The adapter counts a parent as present when it is a scanned folder or a folder
            // shared with the user.
            if (MigrateOrphanedFolders && _orphanedDocumentProcessor != null)
            {
                _orphanedDocumentProcessor.CheckAndProcessPossibleOrphanedDocument(document, _orphanedFolders,
                    new ContainsKeyAdapter<string>(id => _knownFolders.ContainsKey(id) || SharedWithMeFolderIds.ContainsKey(id)), _storedIdsProcessed);
            }

            // Parent folders and the destination folder are settled before the filter, which
            // checks only the id, title, dates and MIME type.
            InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, document.ParentFolders, _user);
            _destinationFolderProcessor?.ProcessFolderPath(document.StreamType, !document.IsFolder);
            _destinationFolderProcessor?.SetParentFolder(document);

            // Items that fail the document rules return false without being saved and without
            // being counted as failures.
            var filter = DocumentFilter.GetDocumentToFilter(itemId, _userId, isFolder, document.Title, document.Created, document.LastModified, document.MimeType);
            if (!DocumentFilter.CheckDocumentRules(_configuration, filter))
            {
                return false;
            }

            // Saving is serialised with the statistics lock.
            lock (_statisticsLock)
            {
                document.Save();
            }

            // The item reaches the import monitor only after its document is saved.
            ImportMonitor?.CheckImport(itemId, document.FileSize, _userStatistics, messageType);
            return true;
        }
        catch (Exception ex)
        {
            // Any failure is written to the log and also stored as a failed item result, so it can
            // be retried later.
            Log.Warn(ex, "Unable to export {Item}: {Message}", DescribeItem(file, isFolder), ex.Message);
            var itemResult = ItemExporterBase.GetItemResultExport(_configuration, itemId, _userId, messageType);
            // Every export failure is recorded with code 500, whatever the exception was.
            itemResult.Code = (int)HttpStatusCode.InternalServerError;
            itemResult.Reason = ex.Message;
            itemResult.Details = "Document " + file.Title;
            // The retry record is keyed by the Drive file id and is only created when a failed
            // item manager is present.
            itemResult.FailedItem = _failedItemManager?.CreateFailedItemRetry(_configuration, _userId, itemId, messageType, GoogleFailedItemHelper.CreateDocumentDictionary(file.Id), _user.ExportName);
            itemResult.Save(true);
            // Failures count under link-parser statistics or document statistics, depending on the
            // export kind.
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

            return false;
        }
    }

    private InternalDocument BuildDocument(File file, bool isFolder, string itemId, string contentHash)
    {
        // All root-like parents map to the one ROOT_FOLDER id, and Distinct collapses repeats, so
        // a file with two root parents ends up with one entry.
        var parents = (file.Parents ?? new List<ParentReference>())
            .Select(parent => IsRootParent(parent) ? InternalDocument.ROOT_FOLDER : parent.Id)
            .Distinct()
            .ToList();
        // FolderNames runs parallel to ParentFolders; a root parent, or a parent missing from the
        // folder map, gets an empty path.
        var folderNames = parents
            .Select(parent => parent == InternalDocument.ROOT_FOLDER ? string.Empty : _folderPathsById.TryGetValue(parent, out var path) ? path : string.Empty)
            .ToList();
        // A file with no parents still gets one empty folder name, though its parent list stays
        // empty.
        if (folderNames.Count == 0)
        {
            folderNames.Add(string.Empty);
        }

        // Folders keep their title as their file name and have no extension.
        var fileName = isFolder ? file.Title : GetFileName(file);
        // Missing dates fall back to the epoch, a folder's size is 0, and the source hash falls
        // back from the MD5 checksum to the computed hash and then to an empty string.
        var document = new InternalDocument(_configuration, _userId)
        {
            Id = itemId,
            Title = file.Title,
            Description = file.Description,
            FileName = fileName,
            Extension = isFolder ? string.Empty : StringUtil.GetExtensionSafe(fileName),
            MimeType = file.MimeType,
            IsFolder = isFolder,
            IsGoogleDocument = file.MimeType?.StartsWith("application/vnd.google-apps.", StringComparison.Ordinal) == true && !isFolder,
            FileSize = isFolder ? 0 : file.FileSize.GetValueOrDefault(),
            OriginalLocation = file.Id,
            OriginalUriLocation = file.AlternateLink,
            ParentFolders = parents,
            FolderNames = InternalDocument.SetFolderNames(_configuration, folderNames, _user),
            OwnerEmail = GetFirstOwnerEmail(file) ?? string.Empty,
            IsOwnDocument = IsOwnedByAuthenticatedUser(file),
            IsStarred = file.Labels?.Starred == true,
            IsRestricted = file.Labels?.Restricted == true,
            IsTeamDriveItem = _isSharedDrive,
            WritersCanInvite = file.WritersCanShare.GetValueOrDefault(),
            Created = file.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
            LastModified = file.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
            LastModifiedBy = file.LastModifyingUser?.EmailAddress,
            CreatedBy = GetFirstOwnerEmail(file),
            StreamType = DocumentLocationType.Remote,
            StreamLocation = isFolder ? string.Empty : GoogleDriveDownloadService.GetFileDownloadLocation(file),
            Hash = contentHash,
            SourceContentHash = file.Md5Checksum ?? contentHash ?? string.Empty,
            TargetFileId = file.ShortcutDetails?.TargetId,
            TargetFileMimeType = file.ShortcutDetails?.TargetMimeType,
            InheritedPermissionsDisabled = file.InheritedPermissionsDisabled,
            Version = new FileVersion { Version = file.Version?.ToString(), VersionLabel = file.Version?.ToString() },
            IsTopLevelFolder = isFolder && SharedWithMeFolderIds.ContainsKey(file.Id),
        };
        return document;
    }
}
