using Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Upload;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Google;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using File = Google.Apis.Drive.v2.Data.File;

/// <summary>
/// The other half of GoogleDriveFileImporter: the destination drive and its folder caches, the
/// lookups of items migrated before (by their PUBLIC origin properties), the upload itself, and
/// the permissions and ownership applied to an uploaded item.
/// </summary>
internal sealed partial class GoogleDriveFileImporter
{
    private const string FolderMimeType = "application/vnd.google-apps.folder";

    private readonly GoogleAdminService _googleAdminService;
    private readonly GoogleUserDriveChecker _googleUserDriveChecker;
    private readonly GoogleServiceFactory _googleServiceFactory;
    private readonly DriveService _driveServiceForFolderCreation;
    private readonly bool _isTeamDrive;
    private string _destinationDriveId;
    private readonly Dictionary<string, DriveAclEnum> _sharedDriveRootPermissions;
    private readonly object _sharedDriveRootPermissionsSyncRoot;

    /// <summary>Lower-case folder path ("a/b/c") to the id of the folder created for it.</summary>
    private readonly ConcurrentDictionary<string, string> _createdFolderPaths = new ConcurrentDictionary<string, string>();

    /// <summary>Lock title of a source folder (or a lower-case destination path) to its destination id.</summary>
    private readonly Dictionary<string, string> _existingDestinationFolders = new Dictionary<string, string>();

    /// <summary>Origin property value of each item written in this run to its destination id; set once the root is known.</summary>
    private ConcurrentDictionary<string, string> _documentsCache;

    private IUserStatistics _statusUpdater;
    private IRetryExecuter _retryExecuter;

    private IRetryExecuter _executeWithBackoff => _retryExecuter ??=
        new RetryExecuterBase(new RetryExecuterManualConfiguration(_configuration.GMailRetryCount, 5000, 10000));

    private ISharedDriveResolver _userResolver => new SharedDriveResolver(_configuration);

    /// <summary>Reports how many users of the domain were read, while the user cache is loaded.</summary>
    public void UsersObtainedHandler(string userId, long usersObtained, long groupsObtained, long groupMembersObtained)
    {
        _statusUpdater?.UpdateStatus($"Obtained {usersObtained} users", MigrationState.Running);
    }

    /// <summary>Grants the item's source permissions on a file that was uploaded by another path.</summary>
    public Dictionary<string, StringValueHolder> ApplyFileUserAcls(InternalDocument document, File file, string commonUser, string targetEmail, List<AclItem> acls)
    {
        return modifyPermissions(document, file, commonUser, targetEmail,
            _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), acls, false);
    }

    /// <summary>The value of the origin property that the item is tagged with and looked up by.</summary>
    private string GetLockTitleForDocument(InternalDocument document)
    {
        return _configuration.MigrationPlatform == MigrationPlatformExport.ExchangeMaasDoc
            ? GlobalLockManager.GetMetadataId(document.OriginalLocation)
            : GlobalLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform);
    }

    /// <summary>
    /// Sets the root items are created under when no Shared Drive was given (the user's My Drive
    /// root), and starts the cache of items written in this run.
    /// </summary>
    private void SetDestinationRootFolder()
    {
        if (string.IsNullOrEmpty(_destinationDriveId))
        {
            _destinationDriveId = _isTeamDrive
                ? _folderIdResolver.GetSharedDriveId()
                : _driveServiceForFolderCreation.About.Get().ExecuteWithRetry(_configuration).RootFolderId;
        }

        _documentsCache ??= new ConcurrentDictionary<string, string>();
    }

    /// <summary>Once per importer: the root, the folders of the user's destination path, and the lock manager.</summary>
    private void CreateDestinationFolders(bool isTeamDrive, bool waitForParentFolders)
    {
        lock (_syncOverFolders)
        {
            if (_inited)
            {
                return;
            }

            SetDestinationRootFolder();
            RegisterFolderIdsByPath(_user.DocumentsDestinationPath, false, isTeamDrive, _destinationDriveId, _destinationDriveId);
            _globalLockManager = CreateGlobalLockManager();
            _inited = true;
        }
    }

    /// <summary>
    /// Chat attachments are placed in the folder their document names (see BuildParentHierarchy);
    /// only the folders of the user's destination path need to be known.
    /// </summary>
    private void PrepareChatAttachmentFolders()
    {
        lock (_syncOverFolders)
        {
            if (!_inited)
            {
                RegisterFolderIdsByPath(_user.DocumentsDestinationPath, false, _isTeamDrive, _destinationDriveId, _destinationDriveId);
                _inited = true;
            }
        }
    }

    private IGlobalLockManager CreateGlobalLockManager()
    {
        return _globalLockManager ?? GetLockManager();
    }

    /// <summary>The account an item is written as: the given one, else the importer's own.</summary>
    private string ResolveTargetEmail(InternalDocument document, string targetEmail, bool allowAlternateUser)
    {
        if (string.IsNullOrEmpty(targetEmail))
        {
            return _email;
        }

        // Another user may only receive the item when its Drive is enabled; else it is written as
        // the importer's account.
        if (allowAlternateUser && !_isTeamDrive && !string.Equals(targetEmail, _email, StringComparison.OrdinalIgnoreCase)
            && !_googleUserDriveChecker.ValidateUserHasDriveEnabled(targetEmail))
        {
            _log.Debug("Drive of {TargetEmail} is not enabled, document {DocumentId} is written as {Email}", targetEmail, document.Id, _email);
            return _email;
        }

        return targetEmail;
    }

    /// <summary>Records a written item so that later documents of this run find it (folders also as parents).</summary>
    internal void SetCacheProperties(InternalDocument document, string destinationId)
    {
        _documentsCache?.AddOrUpdate(GetLockTitleForDocument(document), destinationId, (_, _) => destinationId);
        if (!document.IsFolder)
        {
            return;
        }

        var parentKey = _configuration.MigrationPlatform == MigrationPlatformExport.ExchangeMaasDoc
            ? GlobalLockManager.GetMetadataId($"{document.Id}_{_userId}")
            : GlobalLockManager.GetLockTitle($"{document.Id}_{_userId}", _configuration.MigrationPlatform);
        lock (_syncOverFolders)
        {
            _existingDestinationFolders[parentKey] = destinationId;
        }
    }

    /// <summary>
    /// Finds the destination item migrated before from a source id, by the origin properties the
    /// importer tags items with (also under the document's own id and earlier locations).
    /// </summary>
    internal File GetExistingDriveFile(string sourceId, DriveService driveService, string driveId, bool searchByProperties,
        string documentId, List<string> previousOriginalLocations, bool filesOnly, bool foldersOnly)
    {
        if (string.IsNullOrEmpty(sourceId) || !searchByProperties)
        {
            return null;
        }

        var platform = _configuration.MigrationPlatform;
        var ids = new List<string> { sourceId };
        if (!string.IsNullOrEmpty(documentId))
        {
            ids.Add(documentId);
        }

        if (previousOriginalLocations != null)
        {
            ids.AddRange(previousOriginalLocations);
        }

        var properties = new List<KeyValuePair<string, string>>();
        foreach (var id in ids.Distinct())
        {
            properties.Add(new KeyValuePair<string, string>("ZenroVo-OriginId-File", platform == MigrationPlatformExport.ExchangeMaasDoc
                ? GlobalLockManager.GetMetadataId(id)
                : GlobalLockManager.GetLockTitle(id, platform)));
            if (platform == MigrationPlatformExport.GoogleApps)
            {
                properties.Add(new KeyValuePair<string, string>("ZenroVo-OriginId-File-V2", GlobalLockManager.GetLockTitle(id, platform)));
            }
        }

        var corpora = _isTeamDrive && !string.IsNullOrEmpty(driveId) ? "drive" : "default";
        return GetDriveFilesByProperties(properties, driveService, "PUBLIC", driveId, corpora, "or")
            .FirstOrDefault(f => (!filesOnly || f.MimeType != FolderMimeType) && (!foldersOnly || f.MimeType == FolderMimeType));
    }

    /// <summary>Lists the items (not trashed) whose properties match the given pairs, joined by the operator ("or"/"and").</summary>
    internal List<File> GetDriveFilesByProperties(List<KeyValuePair<string, string>> properties, DriveService driveService,
        string visibility, string driveId, string corpora, string joinOperator)
    {
        var result = new List<File>();
        if (properties == null || properties.Count == 0)
        {
            return result;
        }

        var filter = string.Join($" {joinOperator} ", properties.Select(p =>
            $"properties has {{ key='{Escape(p.Key)}' and value='{Escape(p.Value)}' and visibility='{visibility}' }}"));
        var request = driveService.Files.List();
        request.Q = $"({filter}) and trashed = false";
        request.Corpora = corpora;
        request.DriveId = corpora == "drive" ? driveId : null;
        request.SupportsAllDrives = _isTeamDrive;
        request.IncludeItemsFromAllDrives = _isTeamDrive;
        request.MaxResults = _configuration.ImportGoogleDriveMaxItems;
        do
        {
            var page = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null, null, -1, null, ScopeMessageType.Unknown, null, "GetDriveFilesByProperties");
            if (page?.Items != null)
            {
                result.AddRange(page.Items);
            }

            request.PageToken = page?.NextPageToken;
        }
        while (!string.IsNullOrEmpty(request.PageToken));

        return result;
    }

    private static string Escape(string value) => (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

    /// <summary>True when the destination file carries the origin hash of the source document's content.</summary>
    private bool HasSameContent(InternalDocument document, File existingFile, DriveService driveService)
    {
        if (existingFile == null || document.IsFolder || string.IsNullOrEmpty(document.Hash))
        {
            return false;
        }

        var properties = existingFile.Properties;
        if (properties == null)
        {
            var request = driveService.Files.Get(existingFile.Id);
            request.SupportsAllDrives = _isTeamDrive;
            request.Fields = "id,properties";
            properties = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null, existingFile.Id, -1, null, ScopeMessageType.Unknown, null, "ImportFile")?.Properties;
        }

        return properties?.Any(p => p.Key == "ZenroVo-OriginHash" && p.Value == document.Hash) == true;
    }

    /// <summary>
    /// Uploads the content. A conversion to a Google type that Drive refuses clears the convert
    /// flag, so that the retry uploads the file as it is; a stream that can't be rewound is
    /// obtained again from the source.
    /// </summary>
    private File InsertFile(InternalDocument document, string mimeType, File newFile, GetSourceStreamDelegate getSourceStream,
        string targetEmail, ref Stream stream, ref bool isImportToGoogleDoc)
    {
        if (stream.CanSeek)
        {
            stream.Position = 0;
        }
        else if (getSourceStream != null && stream.Position > 0)
        {
            stream.Dispose();
            stream = getSourceStream(document);
        }

        var contentType = string.IsNullOrEmpty(document.MimeType) || MimeTypesHelper.IsGoogleDocMimeTypes(document.MimeType)
            ? "application/octet-stream"
            : document.MimeType;
        if (isImportToGoogleDoc && mimeType != "application/vnd.google-apps.unknown")
        {
            newFile.MimeType = mimeType;
        }

        var request = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None).Files.Insert(newFile, stream, contentType);
        request.SupportsAllDrives = _isTeamDrive;
        request.Convert = isImportToGoogleDoc;
        var progress = request.Upload();
        if (progress.Status != UploadStatus.Completed)
        {
            if (isImportToGoogleDoc)
            {
                _log.Debug("Conversion of {DocumentId} to {MimeType} failed, it is uploaded unconverted", document.Id, mimeType);
                isImportToGoogleDoc = false;
                newFile.MimeType = null;
            }

            throw new GoogleImporterException($"Upload of {document.FileName} failed: {progress.Exception?.Message}", progress.Exception);
        }

        return request.ResponseBody;
    }

    /// <summary>Hands a file to the account it should belong to, acting as its current owner.</summary>
    private void CorrectOwner(string fileId, string currentOwner, string newOwner, bool actAsCurrentOwner, bool throwOnForbidden)
    {
        _log.Debug("Transferring ownership of {FileId} from {CurrentOwner} to {NewOwner}", fileId, currentOwner, newOwner);
        try
        {
            var request = _googleServiceFactory.Drive(actAsCurrentOwner ? currentOwner : newOwner, false, AdminPermissionType.None)
                .Permissions.Insert(new Permission { Value = newOwner, Role = "owner", Type = "user" }, fileId);
            request.SendNotificationEmails = false;
            request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, fileId, -1, null, ScopeMessageType.Unknown, null, "CorrectOwner");
        }
        catch (GoogleApiException e) when (e.HttpStatusCode == HttpStatusCode.Forbidden && !throwOnForbidden)
        {
            _log.Warn("Unable to transfer ownership of {FileId} to {NewOwner}: {Message}", fileId, newOwner, e.Message);
        }
    }

    /// <summary>The source permissions to grant, with public ones narrowed to the domain where the user may not share outside.</summary>
    internal List<AclItem> GetAclsOrDefault(InternalDocument document)
    {
        var acls = document.AclList?.ToList() ?? new List<AclItem>();
        GoogleDrivePermissionsHelper.DowngradePublicPermissionsIfNotAllowedAtDestination(_email, acls, _googleUserDriveChecker);
        return acls;
    }

    /// <summary>
    /// Grants each source permission on the item (or the Shared Drive root) and gives back what was
    /// granted, keyed by user (domain, or "anyone"). The accounts the item is written as and owners
    /// are skipped; on a Shared Drive root a role already held there is not granted again.
    /// </summary>
    internal Dictionary<string, StringValueHolder> modifyPermissions(InternalDocument document, File file, string commonUser,
        string targetEmail, DriveService driveService, List<AclItem> accessControlList, bool isSharedDriveRoot)
    {
        var granted = new Dictionary<string, StringValueHolder>(StringComparer.InvariantCultureIgnoreCase);
        foreach (var acl in accessControlList ?? new List<AclItem>())
        {
            if (string.IsNullOrEmpty(acl.User) || string.IsNullOrEmpty(acl.Role)
                || acl.User.Equals(commonUser, StringComparison.InvariantCultureIgnoreCase)
                || acl.User.Equals(targetEmail, StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            // Ownership is never granted: a Shared Drive has organizers, and a My Drive owner is set
            // by CorrectOwner.
            var role = GoogleDrivePermissionsHelper.IsOwnerPermission(acl) ? (isSharedDriveRoot ? "organizer" : "writer") : acl.Role;
            var scope = string.IsNullOrEmpty(acl.Scope) ? "user" : acl.Scope;
            if (isSharedDriveRoot)
            {
                lock (_sharedDriveRootPermissionsSyncRoot ?? _syncOverFolders)
                {
                    if (GoogleDrivePermissionsHelper.ShouldSkipSharedDriveRootPermission(_sharedDriveRootPermissions, acl.User, role))
                    {
                        continue;
                    }
                }
            }

            try
            {
                var permission = new Permission { Role = role, Type = scope, WithLink = acl.WithLink };
                if (scope == "domain")
                {
                    permission.Domain = acl.User;
                }
                else if (scope != "anyone")
                {
                    permission.Value = acl.User;
                }

                var request = driveService.Permissions.Insert(permission, file.Id);
                request.SendNotificationEmails = false;
                request.SupportsAllDrives = _isTeamDrive;
                var inserted = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, file.Id, -1, null, ScopeMessageType.Unknown, null, "ModifyPermissions");
                var entry = GoogleDrivePermissionsHelper.ToAclEntry(inserted ?? permission, granted.Count);
                entry.SetFirstValue(acl.User);
                granted[acl.User] = entry;

                if (isSharedDriveRoot && _sharedDriveRootPermissions != null)
                {
                    lock (_sharedDriveRootPermissionsSyncRoot)
                    {
                        _sharedDriveRootPermissions[acl.User] = Enum<DriveAclEnum>.Parse(role, true);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Warn(e, "Unable to grant {Role} to {User} on {FileId} (document {DocumentId})", role, acl.User, file.Id, document?.Id);
            }
        }

        return granted;
    }

    /// <summary>
    /// Makes the item's permissions match the given ones: a permission of someone not among them is
    /// removed (owners and organizers stay), one of someone among them is granted where missing.
    /// </summary>
    internal void modifyPermissionsLogicAlt(InternalDocument document, File file, DriveService driveService,
        Dictionary<string, StringValueHolder> permissions, List<AclItem> accessControlList)
    {
        permissions ??= new Dictionary<string, StringValueHolder>();
        var listRequest = driveService.Permissions.List(file.Id);
        listRequest.SupportsAllDrives = _isTeamDrive;
        var existing = listRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
            ReturnBehaviour.Null, file.Id, -1, null, ScopeMessageType.Unknown, null, "ModifyPermissions")?.Items ?? new List<Permission>();

        var present = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        foreach (var permission in existing)
        {
            var identity = GoogleDrivePermissionsHelper.GetPermissionIdentity(permission);
            if (identity != null)
            {
                present.Add(identity);
            }

            if (permission.Role is "owner" or "organizer" || identity == null || permissions.ContainsKey(identity)
                || GoogleDrivePermissionsHelper.IsInheritedPermission(permission))
            {
                continue;
            }

            try
            {
                var delete = driveService.Permissions.Delete(file.Id, permission.Id);
                delete.SupportsAllDrives = _isTeamDrive;
                delete.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null, file.Id, -1, null, ScopeMessageType.Unknown, null, "ModifyPermissions");
            }
            catch (Exception e)
            {
                _log.Warn(e, "Unable to remove permission {PermissionId} from {FileId}", permission.Id, file.Id);
            }
        }

        var missing = accessControlList?.Where(a => a.User != null && permissions.ContainsKey(a.User) && !present.Contains(a.User)).ToList();
        if (missing?.Count > 0)
        {
            modifyPermissions(document, file, null, null, driveService, missing, false);
        }
    }
}
