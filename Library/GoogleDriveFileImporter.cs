/*
 * Imports migrated documents and folders into a user's Google Drive or a Shared Drive through the
 * Drive v2 API, one item per call. ImportDocument is the central path: it prepares destination
 * folders, skips items already in the migrated map, takes a per-item global lock, looks for an
 * existing destination copy by cached mapping or origin properties, then creates, reuses or
 * patches the item, applies permissions and the modified date, and records results and caches.
 * Parent folders are resolved under a local lock from path-to-id caches, either waiting for them
 * or creating folder chains. ImportDocumentsByLocation feeds stored records into ImportDocument,
 * and GetDestinationDocumentsBySourceId reports where a source item landed.
 */
using Google;
using Google.Apis;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Google;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using File = Google.Apis.Drive.v2.Data.File;
using Property = Google.Apis.Drive.v2.Data.Property;

internal sealed partial class GoogleDriveFileImporter : UserImporterBase
{
    private bool _inited;
    /// <summary>
    /// Store of InternalDocument records, created for this user id; ImportDocumentsByLocation
    /// filters it by UserId and OriginalLocation, and result processing writes to it.
    /// </summary>
    private readonly IDbAccess _internalDocumentTable;
    /// <summary>
    /// Hands out per-item locks: ImportDocument holds one for the whole lookup-and-write step, and
    /// CreateNewFolderHierachie holds one for each folder chain it walks.
    /// </summary>
    private IGlobalLockManager _globalLockManager;
    /// <summary>
    /// Source document id to destination Drive id for items finished by this importer. It is
    /// checked before and after taking the item lock, so a repeat call returns the stored id with
    /// no Drive request. Dispose releases it.
    /// </summary>
    private readonly SqliteBackedDictionary<string> _filesMigrated;
    /// <summary>
    /// Computed on the first ShouldProcessDocument call and set to false once its one-off skip work
    /// is done, so later calls bypass the deprovisioning checks.
    /// </summary>
    private bool? isDeprovisioningNotRestore;
    private bool disposed;
    private readonly FolderIdResolver _folderIdResolver;
    /// <summary>
    /// Guards GetParentFolderForDocument so only one thread at a time resolves or creates parent
    /// folders in this importer.
    /// </summary>
    private readonly object _syncOverFolders = new object();
    /// <summary>
    /// Lower-cased destination path such as 'finance/reports' mapped to the folder id found there;
    /// RegisterFolderIdsByPath fills it and IsSameDestinationFolderExists reads it.
    /// </summary>
    private readonly Dictionary<string, string> _destinationFolderRegister = new Dictionary<string, string>();
    private static readonly Logger _log = NLog.LogManager.GetLogger("GoogleDriveFileImporter");

    /// <summary>
    /// Resolves the account used for all Drive calls: Shared Drive imports act as the MaaS
    /// organiser or the admin account, an explicit impersonation user is used as given, and
    /// otherwise the admin directory lookup supplies the user's address.
    /// </summary>
    public GoogleDriveFileImporter(
        Configuration configuration,
        UserConfiguration user,
        GoogleAdminService googleAdminService,
        string impersonationUser,
        bool isTeamDrive = false,
        string destinationDriveId = null,
        Dictionary<string, DriveAclEnum> sharedDriveRootPermissions = null,
        object sharedDriveRootPermissionsSyncRoot = null)
        : base(configuration, user, false)
    {
        _googleAdminService = googleAdminService;
        _googleUserDriveChecker = new GoogleUserDriveChecker(configuration, false);
        _userId = user.ImportName;
        _isTeamDrive = isTeamDrive;

        // Shared Drive mode requires a guard for the cross-user shared permission array.
        // Fail loudly if one is missing so concurrency bugs do not go unnoticed.
        if (sharedDriveRootPermissions != null && sharedDriveRootPermissionsSyncRoot == null)
        {
            throw new ArgumentNullException(nameof(sharedDriveRootPermissionsSyncRoot),
                "A shared Shared-Drive-root permission dictionary must be passed with the lock that guards it.");
        }

        // The dictionary and its lock are stored together, so every reader of the possibly shared
        // root-permission dictionary locks the same object.
        if (sharedDriveRootPermissions != null)
        {
            _sharedDriveRootPermissions = sharedDriveRootPermissions;
            _sharedDriveRootPermissionsSyncRoot = sharedDriveRootPermissionsSyncRoot;
        }

        // Created for the InternalDocument type with this user's id.
        _internalDocumentTable = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId);
        _googleServiceFactory = new GoogleServiceFactory(_configuration);
        _googleDriveAclReader = new GoogleDriveAclReader(_configuration, false);
        _filesMigrated = new SqliteBackedDictionary<string>(configuration);

        //Check To see if we are importing into a Team Drive or a Google Drive
        if (isTeamDrive)
        {
            _email = MigrationModeResolver.IsMaasMigrationMode
                ? _configuration.MaasSettings.TeamDriveOrganizerEmail
                : _configuration.GMailAdminName;
            // Without an explicit drive id, _destinationDriveId keeps the value it already holds.
            if (destinationDriveId != null)
            {
                _destinationDriveId = destinationDriveId;
            }
        }
        else if (impersonationUser == null)
        {
            // Resolve the correct case-sensitive email for the target domain user
            var goodEmail = googleAdminService.GetUserEmail(user.ImportName);
            // Example: GetUserEmail returns 'User1' with no '@', so _email becomes 'User1@' plus
            // GMailDomain; a full address is used unchanged, and a null result falls back to
            // ImportName plus the domain, keeping ImportName's case.
            if (goodEmail != null)
            {
                if (StringUtil.IsValidEmail(goodEmail))
                {
                    _email = goodEmail;
                }
                else
                {
                    _email = goodEmail + "@" + _configuration.GMailDomain;
                }
            }
            else
            {
                _email = _user.ImportName + "@" + _configuration.GMailDomain;
            }
        }
        else
        {
            _email = impersonationUser;
        }

        _log.Debug("Resolved case-sensitive email for export user to: {UserEmail}", _email);

        // Use a token tied to the resolved exact case-sensitive email, not the raw username.
        _driveServiceForFolderCreation = _googleServiceFactory.Drive(_email, false, AdminPermissionType.None);

        // The resolver receives the root-id and folder-lookup methods as callbacks.
        // FindDestinationFolderId queries with the folder-creation service, so that service has to
        // be built before this line.
        _folderIdResolver = new FolderIdResolver(
            _configuration,
            _user,
            _isTeamDrive,
            ResolveUserRootId,
            FindDestinationFolderId);
    }

    public string GetUserId()
    {
        return _userId;
    }

    public string GetResolvedUserEmail()
    {
        return _email;
    }

    /// <summary>
    /// Re-imports every stored record of this user whose OriginalLocation equals id and applies the
    /// given ACL to each. Before the import, each record's OriginalLocation is overwritten with its
    /// own Id. ImportDocument is called with bubbleUpImportException set, so a failure lands in the
    /// catch here and becomes an entry with HasException; the loop then moves on. The stop check
    /// sits outside the try, so a stop request ends the whole call with an exception.
    /// </summary>
    public List<UploadedDocument> ImportDocumentsByLocation(
        IUserStatistics statistics, string id, List<AclItem> acl, bool waitForParentFolders, bool isLastRun)
    {
        //Get all not uploaded
        var listInternalDocuments = _internalDocumentTable.GetEntries(
            new Dictionary<string, object>()
            {
                {"UserId", _userId},
                {"OriginalLocation", id}
            }, false);

        InternalDocument document;
        var documents = new List<UploadedDocument>();
        foreach (var internalDocumentRecord in listInternalDocuments)
        {
            if (Controller.Stop)
            {
                throw new GoogleImporterException("Import stopped");
            }
            document = new InternalDocument(_configuration, _userId);

            try
            {
                if (document.Load(internalDocumentRecord.Id))
                {
                    document.AclList = acl;
                    document.OriginalLocation = document.Id;
                    ImportDocument(document, null, statistics, documents, null, _email, false, isLastRun, waitForParentFolders, false, true, false);
                }
                else
                {
                    // A record that cannot be loaded is raised as an exception so it is reported
                    // through the same HasException entry as any other failure.
                    throw new GoogleImporterException("Failed to load document: " + internalDocumentRecord.Id);
                }
            }
            catch (Exception)
            {
                documents.Add(new UploadedDocument() { HasException = true });
            }
            finally
            {
                document = null;
            }
        }

        return documents;
    }

    /// <summary>
    /// Releases the SQLite-backed migrated map only once; the disposed flag makes repeated calls
    /// harmless, and the base class is told to dispose on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                _filesMigrated?.Dispose();
            }

            disposed = true;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Turns each parent id into a ParentReference. A null or empty id means the destination root,
    /// so it becomes _destinationDriveId with IsRoot set. Example: ['', 'f1'] gives a root
    /// reference to _destinationDriveId and a non-root reference to 'f1'.
    /// </summary>
    private List<ParentReference> GetParents(IEnumerable<string> parentFolderIds)
    {
        var parents = new List<ParentReference>();
        foreach (var parentFolderId in parentFolderIds)
        {
            parents.Add(new ParentReference
            {
                Id = string.IsNullOrEmpty(parentFolderId) ? _destinationDriveId : parentFolderId,
                IsRoot = string.IsNullOrEmpty(parentFolderId)
            });
        }

        return parents;
    }

    /// <summary>
    /// Creates, reuses or patches one destination item and returns its Drive id, or null when it
    /// failed and the error was not rethrown. The steps run in a fixed order: prepare destination
    /// folders, check the migrated map, take the item lock and check again, search for an existing
    /// copy, write the item, set permissions and modified date, then update caches and report
    /// results.
    /// </summary>
    public string ImportDocument(
        InternalDocument document, Stream stream, IUserStatistics statistics,
        List<UploadedDocument> uploadedDocuments, GetSourceStreamDelegate getSourceStream, string targetEmail,
        bool isUploadedByEmailLoader, bool isLastRun, bool waitForParentFolders, bool useAppointmentAttachmentFolder,
        bool bubbleUpImportException, bool setLock)
    {
        try
        {
            var isBackupChatAttachment = document.IsBackupChatAttachment;
            // Backup chat attachments get their own destination root, folders and lock manager
            // instead of the regular destination folder setup.
            if (isBackupChatAttachment)
            {
                SetDestinationRootFolder();
                PrepareChatAttachmentFolders();
                _globalLockManager = CreateGlobalLockManager();
            }
            else
            {
                CreateDestinationFolders(_isTeamDrive, waitForParentFolders);
            }

            _statusUpdater?.UpdateStatus("Processing Drive", MigrationState.Running);
            // Chat attachments from backups or archives are reported under ChatAttachments and
            // everything else under Drive; folders are narrowed to DriveFolders when results are
            // written.
            MessageType messageType = isBackupChatAttachment || document.IsArchiveChatAttachment ? MessageType.ChatAttachments : MessageType.Drive;
            // Fast path before any lock: an item finished earlier in this importer is reported as
            // existing with its stored destination id.
            if (_filesMigrated.TryGetValue(document.Id, out var existingResult))
            {
                uploadedDocuments?.Add(new UploadedDocument() { Id = document.Id, DocumentUri = "", FileName = document.FileName, IsExist = true, ExistingFileId = existingResult });

                return existingResult;
            }

            // Every Drive call below runs as this resolved address, which may differ from the one
            // passed in when alternate users are allowed.
            targetEmail = ResolveTargetEmail(document, targetEmail, _configuration.ImportGoogleAllowAlternateUser);

            // The lock stays held to the end of this using block, covering lookup, write,
            // permissions and caching; setLock is passed on to the lock manager.
            using (var globalLock = _globalLockManager.AquireLock(
                       document, targetEmail, _configuration.MigrationPlatform, null, setLock))
            {
                // Checked again inside the lock, because another worker may have finished the same
                // item while this one waited for it.
                if (_filesMigrated.TryGetValue(document.Id, out var migratedResult))
                {
                    uploadedDocuments?.Add(new UploadedDocument() { Id = document.Id, DocumentUri = "", FileName = document.FileName, IsExist = true, ExistingFileId = migratedResult });

                    return migratedResult;
                }

                // A destination folder already registered from the user's destination path is
                // returned as is, with nothing created.
                if (IsSameDestinationFolderExists(document, statistics, out var destinationFolderId))
                {
                    return destinationFolderId;
                }

                File existingFile = null;
                // On the Shared Drive platform only the property search is used. A file with the
                // same content is kept, and it goes on through the permission and date steps
                // instead of returning early.
                if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleSharedDrive)
                {
                    existingFile = GetExistingDriveFile(
                        document.OriginalLocation,
                        _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None),
                        _destinationDriveId, true, document.Id,
                        document.PreviousOriginalLocations,
                        !document.IsFolder,
                        false);

                    // A file present with different content in the destination is uploaded again
                    if (!document.IsFolder && !HasSameContent(document, existingFile, _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None)))
                    {
                        existingFile = null;
                    }
                }
                else
                {
                    _log.Debug("Checking for existing item for: {DocumentId}, with origin ID: {LockTitle}, Use Cached Item Mappings : {ConfigurationUseCachedItemMappings}", document.Id, GetLockTitleForDocument(document), _configuration.UseCachedItemMappings);
                    // Cached mapping is a fast-path optimisation: if the row exists but the
                    // Drive file is gone (stale mapping), fall through to the
                    // property / search path so the file is found or recreated.
                    if (_configuration.UseCachedItemMappings)
                    {
                        InternalDriveFileMapping mapping = new InternalDriveFileMapping(_configuration) { Id = document.OriginalLocation };
                        // The mapping row gives the destination id. NotFound is passed with
                        // ReturnBehaviour.Null, and a null result leaves existingFile empty, so
                        // the property search below still runs.
                        if (mapping.Load(document.OriginalLocation))
                        {
                            var cached = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None)
                                .Files.Get(mapping.DestinationId);
                            // SupportsAllDrives is set only for Shared Drive imports. Fields '*'
                            // asks for all metadata, including the DriveId and Owners read further
                            // down.
                            cached.SupportsAllDrives = _isTeamDrive;
                            cached.Fields = "*";
                            existingFile = cached.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                                ReturnBehaviour.Null, mapping.DestinationId, -1, null, ScopeMessageType.Unknown, null, "ImportFile");
                        }
                    }

                    // Falls back to the property search by OriginalLocation, document id and
                    // previous locations.
                    existingFile ??= GetExistingDriveFile(
                        document.OriginalLocation,
                        _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None),
                        _destinationDriveId, true, document.Id,
                        document.PreviousOriginalLocations,
                        false,
                        false);

                    if (existingFile != null)
                    {
                        // In Shared Drive mode an item found in a different drive counts as not
                        // found, so a new item is created in this drive.
                        if (_isTeamDrive && _destinationDriveId != existingFile.DriveId)
                        {
                            _log.Debug("Item {DocumentId} exists but is not contained in this Shared Drive, ignoring. File Exists in Shared Drive Id :{ExistingFileDriveId}, File Parent Id : {Parent}",
                                document.Id, existingFile.DriveId, existingFile.Parents != null ? string.Join(", ", existingFile.Parents) : "No Parent");
                            existingFile = null;
                        }
                        _log.Debug("Found existing item for: {DocumentId}, with origin ID: {LockTitle}", document.Id, GetLockTitleForDocument(document));
                    }
                    else
                    {
                        _log.Debug("No existing item located for: {DocumentId}, with origin ID: {LockTitle}", document.Id, GetLockTitleForDocument(document));
                    }

                    if (existingFile != null)
                    {
                        // An existing file whose content matches the source is treated as the
                        // migrated item: it is recorded as "Item already exists" and its id is
                        // returned, with no upload and no permission or date changes.
                        if (!document.IsFolder && HasSameContent(document, existingFile, _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None)))
                        {
                            ProcessDocumentAfterUpload(document, existingFile);

                            ItemResultsHelper.ProcessResults(_configuration, _internalDocumentTable, statistics, new[]
                            {
                                new BatchResult(document.Id, (int) HttpStatusCode.Created,
                                    "Item already exists", null, document.Hash)
                            }, messageType, new IImportMessage[] { new ImportMessageBase(document.Id, 0) }, _userId, false, isLastRun, true);
                            if (!document.IsFolder && uploadedDocuments != null)
                            {
                                uploadedDocuments.Add(new UploadedDocument()
                                {
                                    Id = existingFile.Id,
                                    DocumentUri = $"https://drive.google.com/file/d/{existingFile.Id}/edit",
                                    FileName = document.Title
                                });
                            }
                            return existingFile.Id;
                        }
                        else
                        {
                            // An existing file with different content is dropped so a new copy is
                            // uploaded below; an existing folder is kept and later patched
                            // instead.
                            if (!document.IsFolder)
                            {
                                existingFile = null;
                            }
                        }
                    }
                }

                // Does nothing when existingFile is null. On user drives it moves ownership of an
                // existing item to targetEmail when its first owner differs.
                CorrectWrongOwner(targetEmail, existingFile, false);

                //List of parent folder where the file will be uploaded
                var parents = GetParentFolderForDocument(document, targetEmail, waitForParentFolders);

                //Create Google Document
                if (GoogleDrivePermissionsHelper.ShouldSupressLimitedAccess(_isTeamDrive, document, _configuration))
                {
                    // Limited-access suppression turns inheritance back on before the flag is
                    // copied into newFile below.
                    document.InheritedPermissionsDisabled = false;
                }

                // The item carries public properties for the source hash and app version, plus the
                // origin id added just below. GetFileByProperties and the existing-item search
                // find items again through these origin keys.
                var newFile = new File
                {
                    Title = document.Title,
                    Properties = new List<Property>
                    {
                        new Property
                        {
                            Key = "ZenroVo-OriginHash",
                            Value = document.Hash,
                            Visibility = "PUBLIC"
                        },
                        new Property
                        {
                            Key = "ZenroVo-Version",
                            Value = VersionHelper.GetAppVersionString(),
                            Visibility = "PUBLIC"
                        }
                    },
                    OriginalFilename = document.FileName,
                    Parents = useAppointmentAttachmentFolder ? GetParents(new List<string> { document.AppointmentAttachmentFolderId }) : GetParents(parents),
                    MimeType = document.IsFolder ? "application/vnd.google-apps.folder" : null,
                    Labels = new File.LabelsData { Trashed = false, Starred = document.IsStarred },
                    InheritedPermissionsDisabled = document.InheritedPermissionsDisabled ?? false
                };

                // File-system origins add the origin id as a set of properties through the
                // split-property helper; every other origin gets the single property from
                // CreateOriginIdProperty.
                if (document.StreamType == DocumentLocationType.FileSystem)
                {
                    newFile.Properties.AddAll(GooglePropertyUtil.CreateSplitProperties("ZenroVo-OriginId",
                        document.OriginalLocation));
                }
                else
                {
                    newFile.Properties.Add(CreateOriginIdProperty(document, _configuration));
                }

                // Only logs the combined length of the origin key and the lock title; nothing is
                // changed.
                _log.Debug("Property key+value length: {0}", ("ZenroVo-OriginId-File" + GetLockTitleForDocument(document)).Length);

                // Folder cache key: FolderNames[0] 'Finance' with Title 'Reports' gives
                // 'Finance/Reports'; with no first folder name it is just the title. It is
                // lower-cased when the cache is written at the end.
                var folderParent = document.FolderNames.Count == 0 || string.IsNullOrEmpty(document.FolderNames[0]) ? document.Title : $"{document.FolderNames[0]}/{document.Title}";
                if (!document.IsFolder)
                {
                    // On deprovisioning restores a Google-native source type is kept when the file
                    // size fits that type's limit; otherwise MimeType stays unset and the reason
                    // is logged.
                    if (_configuration.IsDeprovisioningRestore || _configuration.IsDeprovisioningRestoreBackup)
                    {
                        if (_configuration.Deprovisioning.RestoreToOriginalFileType &&
                            MimeTypesHelper.IsGoogleDocMimeTypes(document.MimeType))
                        {
                            if (GoogleDriveHelper.IsFileSizeAllowedForMimeType(document.MimeType, document.FileSize))
                            {
                                newFile.MimeType = document.MimeType;
                            }
                            else
                            {
                                _log.Debug("DocumentId:{Id}, FileSize: {FileSize}, Original MimeType: {MimeType}. Restore to original file type is not possible due size limits",
                                    document.Id, document.FileSize, document.MimeType);
                            }
                        }
                    }

                    //File does not already exist
                    if (existingFile == null)
                    {
                        // Starts as the unknown Google type. ShouldConvert may replace it through
                        // ref and reports whether the file becomes a Google document.
                        string mimeType = "application/vnd.google-apps.unknown";

                        //Check if this file will convert
                        bool isImportToGoogleDoc = GoogleDriveHelper.ShouldConvert(
                            _configuration, StringUtil.GetExtensionSafe(document.FileName), document.FileSize, ref mimeType);

                        //just migrate the mime-type for Export to cloud storage
                        if (_configuration.IsCloudStorageExport() && !string.IsNullOrEmpty(document.MimeType))
                        {
                            mimeType = document.MimeType;
                        }

                        // Shortcuts are created as metadata only: the size is forced to zero and
                        // the shortcut type is set, so the metadata-only insert branch below is
                        // taken. The shortcut's target has to be migrated already; it is found by
                        // cached mapping first, then by properties.
                        if (document.IsShortcut)
                        {
                            isImportToGoogleDoc = true;
                            mimeType = "application/vnd.google-apps.shortcut";
                            document.FileSize = 0;
                            File target = null;
                            if (_configuration.UseCachedItemMappings)
                            {
                                _log.Debug("Getting id for migrated target file with origin ID: {DocumentTargetFileId}, Use Cached Item Mappings.", document.TargetFileId);
                                var mapping = new InternalDriveFileMapping(_configuration) { Id = document.TargetFileId };
                                if (mapping.Load(document.TargetFileId))
                                {
                                    var getRequest = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None).Files.Get(mapping.DestinationId);
                                    getRequest.SupportsAllDrives = _isTeamDrive;
                                    target = getRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                                        ReturnBehaviour.Null, mapping.DestinationId, -1, null, ScopeMessageType.Unknown, null, "ImportFile");
                                }
                            }
                            if (target == null)
                            {
                                _log.Debug("Getting target file using properties, target file id : {DocumentTargetFileId}", document.TargetFileId);
                                // The lookup throws when the target is missing. That exception
                                // goes through the backoff helper and, if it escapes, the outer
                                // catch handles it like any other failure.
                                _executeWithBackoff.Execute(() =>
                                {
                                    target = GetExistingDriveFile(document.TargetFileId, _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), _destinationDriveId, true, null, null, false, false);
                                    if (target == null)
                                    {
                                        throw new GoogleImporterException($"Unable to migrate shortcut file {document.Id} as its target file {document.TargetFileId} has not been migrated.");
                                    }
                                }, "LocateExistingDriveItem", false, false);
                            }

                            newFile.ShortcutDetails = new File.ShortcutDetailsData
                            {
                                TargetId = target.Id,
                                TargetMimeType = target.MimeType
                            };
                            newFile.WritersCanShare = null;
                        }
                        // Metadata-only insert for items that become a Google type and have no
                        // content. Example: a zero-byte file whose extension maps to a Google type
                        // is created as an empty native document, while a zero-byte file left at
                        // the unknown type goes to the upload path.
                        if (isImportToGoogleDoc && document.FileSize == 0 && mimeType != "application/vnd.google-apps.unknown")
                        {
                            newFile.MimeType = mimeType;
                            var fileInsertRequest = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None).Files.Insert(newFile);
                            fileInsertRequest.SupportsAllDrives = _isTeamDrive;
                            newFile = fileInsertRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "ImportFile");
                        }
                        else
                        {
                            // With no caller stream, the stored bytes are wrapped in a memory
                            // stream. It is passed by ref so InsertFile can replace it, and
                            // whichever stream the variable holds at the end is disposed.
                            if (stream == null)
                            {
                                Stream byteStream = new MemoryStream(document.FileBytes);
                                try
                                {
                                    newFile = _executeWithBackoff.Execute(() => InsertFile(document, mimeType, newFile, null, targetEmail, ref byteStream, ref isImportToGoogleDoc), "", null, false);
                                }
                                finally
                                {
                                    byteStream?.Dispose();
                                }
                            }
                            else
                            {
                                // The caller's stream goes in together with the getSourceStream
                                // delegate; this method does not dispose it.
                                newFile = _executeWithBackoff.Execute(() => InsertFile(document, mimeType, newFile, getSourceStream, targetEmail, ref stream, ref isImportToGoogleDoc), "", null, false);
                            }
                        }

                        if (uploadedDocuments != null)
                        {
                            uploadedDocuments.Add(new UploadedDocument()
                            {
                                Id = newFile.Id,
                                DocumentUri = $"https://drive.google.com/file/d/{newFile.Id}/edit",
                                FileName = document.Title
                            });
                        }
                    }
                    else
                    {
                        // Reached only on the Shared Drive platform path, where a non-folder
                        // existing file survives only when its content matches; that item is
                        // reused unchanged.
                        newFile = existingFile;
                    }
                }
                else
                {
                    // Folders have no content to upload: a missing one is inserted, and an
                    // existing one is patched with the new title, properties, parents and labels.
                    if (existingFile == null)
                    {
                        var folderCreate = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None).Files.Insert(newFile);
                        folderCreate.SupportsAllDrives = _isTeamDrive;
                        newFile = folderCreate.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "ImportFile");
                    }
                    else
                    {
                        //we found the folder - patch it
                        var patchRequest = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None).Files.Patch(newFile, existingFile.Id);
                        patchRequest.SupportsAllDrives = _isTeamDrive;
                        newFile = patchRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "ImportFile");
                    }
                }

                if (ShouldProcessAcl(document))
                {
                    var accessControlList = GetAclsOrDefault(document);

                    // commonUser is the importing account, or the email loader's target address
                    // when that loader supplied the item.
                    var commonUser = isUploadedByEmailLoader ? targetEmail : _email;

                    if (_isTeamDrive)
                    {
                        // forceDirectPermissions marks folders that need their own permissions,
                        // derived from disabled inheritance and the platform. The resolved target
                        // decides whether the ACL goes to the drive root, the item, both, or
                        // nowhere.
                        var forceDirectPermissions = GoogleDrivePermissionsHelper.FolderNeedsDirectPermissions(
                            document.IsFolder, document.InheritedPermissionsDisabled, _configuration.MigrationPlatform);

                        Dictionary<string, StringValueHolder> permissions = null;

                        var target = GoogleDrivePermissionsHelper.ResolveSharedDrivePermissionTarget(
                            document.IsFolder,
                            document.IsSharePointLibrary,
                            forceDirectPermissions,
                            _configuration.TeamDriveFolderPermissions,
                            _configuration.TeamDriveFilePermissions,
                            _configuration.MigrateLibraryPermissionsToSharedDriveRoot);

                        // These branches only log which Limited Access layout was chosen.
                        if (forceDirectPermissions && target == SharedDrivePermissionTarget.None)
                        {
                            _log.Debug("Folder {DocumentId} has Limited Access - applying permissions directly to folder instead of root", document.Id);
                        }
                        else if (forceDirectPermissions && target == SharedDrivePermissionTarget.RootAndFolder)
                        {
                            _log.Debug("Folder {DocumentId} has Limited Access - applying permissions at Shared Drive root (membership) and folder (isolation)", document.Id);
                        }

                        switch (target)
                        {
                            case (SharedDrivePermissionTarget.RootOnly):
                                {
                                    // A File object whose Id is the drive id lets
                                    // modifyPermissions work on the Shared Drive root; its title
                                    // is the user's given name and its mime type comes from the
                                    // item.
                                    var rootParentResource = new File
                                    {
                                        Id = _destinationDriveId,
                                        Title = _user.GivenName,
                                        MimeType = newFile.MimeType
                                    };

                                    permissions = modifyPermissions(document, rootParentResource, commonUser, targetEmail,
                                        _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), accessControlList, true);

                                    break;
                                }
                            case (SharedDrivePermissionTarget.RootAndFolder):
                                {
                                    // SharePoint library: apply the library permissions at BOTH the Shared Drive
                                    // root (membership) and the top-level folder itself (isolation).
                                    _log.Debug("SharePoint library {DocumentId} - applying permissions at Shared Drive root and folder", document.Id);

                                    var rootParentResource = new File
                                    {
                                        Id = _destinationDriveId,
                                        Title = _user.GivenName,
                                        MimeType = newFile.MimeType
                                    };

                                    var driveService = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None);

                                    permissions = modifyPermissions(document, rootParentResource, commonUser, targetEmail,
                                        driveService, accessControlList, true);

                                    // The same ACL is applied a second time to the folder itself,
                                    // with the same service.
                                    var folderPermissions = modifyPermissions(document, newFile, commonUser, targetEmail,
                                        driveService, accessControlList, false);

                                    // Folder (item) permissions are applied second so they take precedence.
                                    permissions = GoogleDrivePermissionsHelper.MergeRootAndFolderAcls(permissions, folderPermissions);

                                    break;
                                }
                            case (SharedDrivePermissionTarget.ItemOnly):
                                {
                                    permissions = modifyPermissions(document, newFile, commonUser, targetEmail,
                                        _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), accessControlList, false);
                                    break;
                                }
                            case (SharedDrivePermissionTarget.None):
                                {
                                    break;
                                }
                        }

                        // An existing Shared Drive folder may need its permissions patched again
                        // when its Limited Access state changes, or when configuration asks for
                        // it.
                        if (existingFile != null && document.IsFolder)
                        {
                            var requestedInheritedPermissionsDisabled = document.InheritedPermissionsDisabled;
                            var existingInheritedPermissionsDisabled = existingFile.InheritedPermissionsDisabled;
                            // When the item lacks the flag, it is fetched with only id and
                            // inheritedPermissionsDisabled. A null result counts as false, and the
                            // value is stored back on existingFile.
                            if (!existingInheritedPermissionsDisabled.HasValue)
                            {
                                _log.Warn("InheritedPermissionsDisabled missing on existing folder {ExistingFileId}, fetching it explicitly", existingFile.Id);
                                var getRequest = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None).Files.Get(existingFile.Id);
                                getRequest.SupportsAllDrives = _isTeamDrive;
                                getRequest.Fields = "id,inheritedPermissionsDisabled";
                                var fetchedFolder = getRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                                    ReturnBehaviour.Null, existingFile.Id, -1, null, ScopeMessageType.Unknown, null, "ImportFile");
                                existingInheritedPermissionsDisabled = fetchedFolder?.InheritedPermissionsDisabled ?? false;
                                existingFile.InheritedPermissionsDisabled = existingInheritedPermissionsDisabled;
                            }

                            // Example: the source now inherits (false) while the destination
                            // folder has inheritance disabled (true), so isInheritanceRevert is
                            // true and the revert branch below runs.
                            var isInheritanceRevert = requestedInheritedPermissionsDisabled == false && existingInheritedPermissionsDisabled == true;
                            var isLimitedAccessSync = forceDirectPermissions && document.InheritedPermissionsDisabled == true && permissions != null;

                            // Re-patching happens only when permissions were left on the folder
                            // (None or RootAndFolder), and only if configured or one of the two
                            // cases above holds; the revert case is taken when both hold.
                            if ((target == SharedDrivePermissionTarget.None || target == SharedDrivePermissionTarget.RootAndFolder) &&
                                (_configuration.RePatchSharedDrivePermissions || isInheritanceRevert || isLimitedAccessSync))
                            {
                                if (isInheritanceRevert)
                                {
                                    _log.Info("Re-patching permissions for {DocumentId} ({Title}) - reverting Limited Access (removing old expanded user permissions)",
                                        document.Id, document.Title);

                                    // The revert set starts from the computed permissions, keyed
                                    // by user without regard to case, and adds each ACL user not
                                    // already present with its role and scope; entries with an
                                    // empty user are skipped.
                                    var revertPerms = new Dictionary<string, StringValueHolder>(permissions ?? new Dictionary<string, StringValueHolder>(), StringComparer.InvariantCultureIgnoreCase);
                                    foreach (var acl in accessControlList)
                                    {
                                        if (!string.IsNullOrEmpty(acl.User) && !revertPerms.ContainsKey(acl.User))
                                        {
                                            var permission = new StringValueHolder();
                                            permission.SetFirstValue(acl.User);
                                            permission.SetSecondValue(acl.Role);
                                            permission.SetThirdValue(acl.Scope);
                                            revertPerms[acl.User] = permission;
                                        }
                                    }
                                    modifyPermissionsLogicAlt(null, newFile, _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), revertPerms, accessControlList);
                                }
                                else if (isLimitedAccessSync)
                                {
                                    _log.Debug("Re-patching permissions for {DocumentId} ({Title}) - Limited Access item permission sync",
                                        document.Id, document.Title);
                                    // The permissions from the folder step are passed again to the
                                    // second helper for this folder.
                                    modifyPermissionsLogicAlt(null, newFile, _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), permissions, accessControlList);
                                }
                            }
                        }
                    }
                    else
                    {
                        // On user drives the item's permissions are computed first, then handed to
                        // the second helper for the same file.
                        var patchPermissions = modifyPermissions(document, newFile, commonUser, targetEmail,
                            _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), accessControlList, false);

                        modifyPermissionsLogicAlt(null, newFile, _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None), patchPermissions, accessControlList);
                    }
                }

                //Set Document Modified Date
                if (_configuration.ImportGooglePreserveDocumentDate)
                {
                    var fileUpdate = new File { Id = newFile.Id };
                    // A LastModified equal to the epoch is not written. PatchFile only logs its
                    // failures, so preserving the date never stops the import.
                    if (document.LastModified != DateTimeUtility.EpochTime)
                    {
                        fileUpdate.ModifiedDateDateTimeOffset = (DateTimeOffset?)document.LastModified;
                        PatchFile(fileUpdate, _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None));
                    }
                }

                //Set the newly created/updated item in the Destination Drive Cache for future item lookups
                if (document.IsFolder)
                {
                    // Folders are cached by lower-cased path, so BuildParentHierarchy and
                    // CreateNewFolderHierachie can use this folder as the parent of later items.
                    _createdFolderPaths[folderParent.ToLowerInvariant()] = newFile.Id;
                }

                // Recording the id sends repeat calls for this document to the fast path at the
                // top.
                _filesMigrated[document.Id] = newFile.Id;

                SetCacheProperties(document, newFile.Id);
                ProcessDocumentAfterUpload(document, newFile);
                // For files this polls the property search until the new item is found.
                WaitForPropertyIndexingCompleted(document, targetEmail);

                // Some folders are created without being counted; ShouldProcessDocument decides
                // this and also uses up its skip entries.
                if (ShouldProcessDocument(_configuration, _user, document))
                {
                    MessageType userMessageType = messageType;
                    if (messageType == MessageType.Drive && document.IsFolder)
                    {
                        userMessageType = MessageType.DriveFolders;
                    }

                    ItemResultsHelper.ProcessResults(_configuration, _internalDocumentTable, statistics, new[]
                    {
                        new BatchResult(document.Id, (int) HttpStatusCode.OK, "Created", null, null)
                        {
                            Hash = document.Hash
                        }
                    }, userMessageType, new IImportMessage[] { new ImportMessageBase(document.Id, document.FileSize) }, _userId, false, isLastRun,
                        true);
                }

                return newFile.Id;
            }
        }
        catch (Exception e)
        {
            // Any failure is recorded as a 500 result for the item, under DriveFolders or Drive.
            _log.Warn(e, "Unable to transfer document. The message was: {ExMessage}", e.Message);
            ItemResultsHelper.ProcessResults(_configuration, _internalDocumentTable, statistics, new[]
            {
                new BatchResult(document.Id, (int) HttpStatusCode.InternalServerError, e.Message, null, null)
            }, document.IsFolder ? MessageType.DriveFolders : MessageType.Drive, _userId);

            // A Forbidden error about a full Shared Drive or an exhausted storage quota aborts the
            // migration with FailMigrationException, whatever bubbleUpImportException says. Other
            // errors are rethrown only when asked; otherwise null is returned.
            if (e is GoogleApiException googleApiException && googleApiException.HttpStatusCode == HttpStatusCode.Forbidden)
            {
                if (GoogleExceptionExtensions.ToDetailedMessage(googleApiException).Contains("The file limit for this shared drive has been exceeded") ||
                    GoogleExceptionExtensions.ToDetailedMessage(googleApiException).Contains("The user has exceeded their Drive storage quota"))
                {
                    throw new FailMigrationException(e);
                }
            }

            if (bubbleUpImportException)
            {
                throw;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the destination item for a source id and reports its first parent and whether that
    /// parent is the destination root or the orphaned-documents folder. Returns an empty list when
    /// nothing is found or any error occurs, and one entry otherwise; an item with no parents gets
    /// an entry holding only the source and destination ids.
    /// </summary>
    public List<DestinationDocumentBySourceId> GetDestinationDocumentsBySourceId(string id)
    {
        var infos = new List<DestinationDocumentBySourceId>();

        try
        {
            // A null documents cache is treated as the destination root not being set up yet.
            if (_documentsCache == null)
            {
                SetDestinationRootFolder();
            }

            var destinationRootId = _folderIdResolver.GetSharedDriveId();
            var destinationDoc = GetExistingDriveFile(id, _driveServiceForFolderCreation, destinationRootId, true, null, null, false, true);

            if (destinationDoc == null)
            {
                return infos;
            }

            // Only the first parent is examined, even when the item has several.
            var firstParentRef = destinationDoc.Parents?.FirstOrDefault();
            if (firstParentRef == null)
            {
                _log.Warn("Unable to find parent for drive item {Id} while resolving destination by source id", id);
                infos.Add(new DestinationDocumentBySourceId() { SourceId = id, DestinationId = destinationDoc.Id });
                return infos;
            }

            // Determine if this was mapped under the USER's explicit destination path/folder OR Shared Drive root
            bool isUnderDestinationRoot = false;
            // Root check order: the user's destination path folder, then the SharePoint top-level
            // folder, then the Shared Drive id, or for user drives the parent's IsRoot flag, with
            // null counted as false.
            if (!string.IsNullOrEmpty(_user.DocumentsDestinationPath))
            {
                isUnderDestinationRoot = firstParentRef.Id == _folderIdResolver.GetDocumentsDestinationId();
            }
            else if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
            {
                isUnderDestinationRoot = firstParentRef.Id == _folderIdResolver.GetTopLevelFolderId();
            }
            else
            {
                isUnderDestinationRoot = _isTeamDrive ? firstParentRef.Id == _folderIdResolver.GetSharedDriveId() : (firstParentRef.IsRoot ?? false);
            }

            infos.Add(new DestinationDocumentBySourceId()
            {
                SourceId = id,
                DestinationId = destinationDoc.Id,
                DestinationParentId = firstParentRef.Id ?? string.Empty,
                IsUnderDestinationRoot = isUnderDestinationRoot,
                IsUnderOrphanedDocumentsRoot = firstParentRef.Id == _folderIdResolver.GetOrphanedFolderId()
            });
        }
        catch (Exception e)
        {
            _log.Warn(e, "Failed to query google destination for existing folder {AncestorId}", id);
        }

        return infos;
    }

    /// <summary>
    /// Applies only when the user has a destination path and the document is a folder flagged as a
    /// destination-folder path that RegisterFolderIdsByPath found. Example: FolderNames[0]
    /// 'Finance' and Title 'Reports' give 'finance/reports'; with no folder names, '/Reports' is
    /// lower-cased and trimmed to 'reports'. A first hit stores the id in the migrated map and
    /// reports the folder as created; a later call returns the stored id without reporting again.
    /// </summary>
    private bool IsSameDestinationFolderExists(
        InternalDocument document,
        IUserStatistics statistics,
        out string result)
    {
        result = null;

        if (string.IsNullOrEmpty(_user.DocumentsDestinationPath))
        {
            return false;
        }

        var key = $"{document.FolderNames.FirstOrDefault()}/{document.Title}".ToLower().Trim('/');

        if (!document.IsFolder
            || !document.IsDestinationFolderPath
            || !_destinationFolderRegister.TryGetValue(key, out var destinationFolderId)
        )
        {
            return false;
        }

        if (_filesMigrated.TryGetValue(document.Id, out var value))
        {
            result = value;
            return true;
        }

        _filesMigrated.Add(document.Id, destinationFolderId);

        _log.Trace("Destination folder {Key} already exists with Id {DestinationFolderId}. Skipping...", key, destinationFolderId);

        ItemResultsHelper.ProcessResults(_configuration, _internalDocumentTable, statistics, new[]
        {
            new BatchResult(document.Id, (int) HttpStatusCode.OK, "Created", null, null)
            {
                Hash = document.Hash
            }
        }, MessageType.DriveFolders, new IImportMessage[] { new ImportMessageBase(document.Id, document.FileSize) }, _userId, false, false, true);

        result = destinationFolderId;

        return true;
    }

    /// <summary>
    /// Decides whether the item's result is reported. In deprovisioning restores the user's
    /// top-level folder is skipped once; in backup restores each listed folder is skipped once and
    /// removed from the list; synthetic folders are skipped once through TryRemove. After the
    /// top-level folder is seen, or the backup list empties, the cached flag becomes false and
    /// those checks stop.
    /// </summary>
    private bool ShouldProcessDocument(Configuration configuration, UserConfiguration user, InternalDocument document)
    {
        var shouldProcess = true;

        // Evaluated on the first call only; it is true for deprovisioning runs with no import
        // platform.
        if (!isDeprovisioningNotRestore.HasValue)
        {
            isDeprovisioningNotRestore = _configuration.IsDeprovisioningMode &&
                configuration.MigrationPlatformImport == MigrationPlatformImport.None;
        }

        if (isDeprovisioningNotRestore.Value)
        {
            if (_configuration.IsDeprovisioningRestore)
            {
                // The top-level folder id is derived from configuration and user, and compared
                // with the document id ignoring case.
                var topLevelFolderId = FolderUtils.GenerateTopLevelFolderId(configuration, user);

                if (string.Compare(document.Id, topLevelFolderId, StringComparison.InvariantCultureIgnoreCase) ==
                    0)
                {
                    _log.Trace("Skip process top level folder as result");
                    shouldProcess = false;
                    isDeprovisioningNotRestore = false;
                }
            }
            else if (_configuration.IsDeprovisioningRestoreBackup)
            {
                // The skip list lives on the configuration object, so its removals are visible to
                // every holder of that configuration.
                if (_configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Count > 0)
                {
                    if (_configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Contains(document.Id))
                    {
                        shouldProcess = false;
                        _configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Remove(document.Id);
                        _log.Trace("Backup Restore: Skip process folder {Id} as result", document.Id);
                    }

                    if (_configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Count == 0)
                    {
                        isDeprovisioningNotRestore = false;
                    }
                }
            }
        }

        // Because of TryRemove, each synthetic folder is skipped exactly once, in any mode.
        if (_configuration.SyntheticFoldersToSkipInStatistics.TryRemove(document.Id, out _))
        {
            shouldProcess = false;
            _log.Trace("Skip process synthetic folder {Id} as result", document.Id);
        }

        return shouldProcess;
    }

    /// <summary>
    /// Writes the source-to-destination id record with an open URL for the item. The first owner's
    /// email is used, or an empty string when the item lists no owners.
    /// </summary>
    private void ProcessDocumentAfterUpload(InternalDocument internalDocument, File uploadedFile)
    {
        _log.Trace("Writing InternalDocumentRecord for document with Id {document.Id} sourceId {document.OriginalLocation}", internalDocument.Id, internalDocument.OriginalLocation);

        var owner = uploadedFile.Owners != null && uploadedFile.Owners.Count > 0
           ? uploadedFile.Owners[0].EmailAddress
           : string.Empty;

        ItemResultsHelper.TrackDocumentsIds(
            _configuration, _userId, uploadedFile.Title, internalDocument.OriginalUriLocation,
            $"https://drive.google.com/open?id={uploadedFile.Id}", owner, uploadedFile.MimeType,
            uploadedFile.Id, internalDocument.OriginalLocation);
    }

    /// <summary>
    /// On user drives only, hands ownership to email when the first owner differs, ignoring case.
    /// Null files, files without owners and Shared Drive items are left alone; throwOnForbidden is
    /// passed through to CorrectOwner.
    /// </summary>
    private void CorrectWrongOwner(string email, File file, bool throwOnForbidden)
    {
        if (file != null
           && file.Owners != null
           && file.Owners.Count > 0
           && !_isTeamDrive)
        {
            var documentDomainUser = file.Owners.FirstOrDefault()?.EmailAddress;
            if (!string.IsNullOrEmpty(documentDomainUser) && !documentDomainUser.Equals(email, StringComparison.InvariantCultureIgnoreCase))
            {
                CorrectOwner(file.Id, documentDomainUser, email, true, throwOnForbidden);
            }
        }
    }

    /// <summary>
    /// Folders are not waited for. A file gets up to 20 property searches with a 500 ms pause after
    /// each miss, so a file that never appears delays the call by about 10 seconds, after which it
    /// continues anyway.
    /// </summary>
    private void WaitForPropertyIndexingCompleted(InternalDocument document, string targetEmail)
    {
        if (!document.IsFolder)
        {
            //Wait till the uploaded file is indexed. If we don't wait. Wrong ancestors maybe found during ACL checks.
            var sw = Stopwatch.StartNew();
            _log.Debug("Waiting for property indexing to complete: {DocumentId}", document.Id);
            var retryCount = 0;
            while (retryCount++ < 20)
            {
                if (GetFileByProperties(document, targetEmail) != null)
                {
                    break;
                }

                Thread.CurrentThread.Join(500);
            }

            sw.Stop();
            _log.Debug("Property indexing completed in {SwElapsedMilliseconds}ms: {DocumentId}", sw.ElapsedMilliseconds, document.Id);
        }
    }

    /// <summary>
    /// ACLs are applied only when the document has an ACL list. Folders with inheritance disabled
    /// always get them; otherwise the source type must have sharing enabled in its own setting.
    /// Local and OnedriveLocal share the file-system setting, and OffboardSharePoint,
    /// ExternalSharePoint and MSDrive share the on-premises SharePoint setting; any other source
    /// type gets none.
    /// </summary>
    private bool ShouldProcessAcl(InternalDocument document)
    {
        if (document.AclList == null)
        {
            return false;
        }

        if (document.IsFolder && document.InheritedPermissionsDisabled == true)
        {
            return true;
        }

        return (document.StreamType == DocumentLocationType.PstFile &&
                _configuration.DocumentEmailSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.Local &&
                _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.OnedriveLocal &&
                _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.GoogleAppointmentAttachment &&
                _configuration.GoogleApointmentAttachmentSharing) ||
               (document.StreamType == DocumentLocationType.SharePoint &&
                _configuration.SharePointDocumentSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.Boxfile &&
                _configuration.BoxDocumentSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.DropBoxFile &&
                _configuration.DropboxDocumentSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.OnPremiseSharePoint &&
                _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.OffboardSharePoint &&
                _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.ExternalSharePoint &&
                _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.NoSharing) ||
               (document.StreamType == DocumentLocationType.MSDrive &&
                _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.NoSharing);
    }

    /// <summary>
    /// Builds an OR query over the origin keys this class writes: lock titles of OriginalLocation
    /// and Id, previous locations and the V2 key on the GoogleApps platform, and the metadata id on
    /// ExchangeMaasDoc. Returns the first match or null.
    /// </summary>
    private File GetFileByProperties(InternalDocument document, string targetEmail)
    {
        var queryProperties = new List<KeyValuePair<string,string>> { new KeyValuePair<string, string>("ZenroVo-OriginId-File", GlobalLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform)), new KeyValuePair<string, string>("ZenroVo-OriginId-File", GlobalLockManager.GetLockTitle(document.Id, _configuration.MigrationPlatform)) };
        if (document.PreviousOriginalLocations != null && document.PreviousOriginalLocations.Any() && _configuration.MigrationPlatform == MigrationPlatformExport.GoogleApps)
        {
            foreach (var previousOriginalLocation in document.PreviousOriginalLocations)
            {
                queryProperties.Add(new KeyValuePair<string, string>("ZenroVo-OriginId-File", GlobalLockManager.GetLockTitle(previousOriginalLocation, _configuration.MigrationPlatform)));
            }
        }

        if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleApps)
        {
            queryProperties.Add(new KeyValuePair<string, string>("ZenroVo-OriginId-File-V2", GlobalLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform)));
        }

        if (_configuration.MigrationPlatform == MigrationPlatformExport.ExchangeMaasDoc)
        {
            queryProperties.Add(new KeyValuePair<string, string>("ZenroVo-OriginId-File", GlobalLockManager.GetMetadataId(document.OriginalLocation)));
        }

        // Searches public properties in the destination drive with the default corpus.
        var existingFiles = GetDriveFilesByProperties(
            queryProperties,
            _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None),
            "PUBLIC",
            _destinationDriveId,
            "default",
            "or");

        if (existingFiles.Count <= 0)
        {
            return null;
        }

        return existingFiles[0];
    }

    /// <summary>
    /// SetModifiedDate makes Drive keep the ModifiedDate in the body, and the ETag is ignored so no
    /// precondition is sent. Any error is logged and never thrown.
    /// </summary>
    private void PatchFile(File file, DriveService driveService)
    {
        try
        {
            _log.Debug("Attempting to patch file: {FileId}", file.Id);
            var patchRequest = driveService.Files.Patch(file, file.Id);
            patchRequest.SupportsAllDrives = _isTeamDrive;
            patchRequest.SetModifiedDate = true;
            patchRequest.ETagAction = ETagAction.Ignore;
            patchRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.PreconditionFailed },
                ReturnBehaviour.Throw, file.Id, -1, null, ScopeMessageType.Unknown, null, "PatchDriveItem");
        }
        catch (Exception e)
        {
            _log.Warn("Unable to patch file: {FileId}. {ExMessage}", file.Id, e.Message);
        }
    }

    /// <summary>
    /// Chooses parent ids by collection type. Common puts every item into one folder named by
    /// DocumentsCollectionName with '/' replaced by '-', so 'Migrated/Docs' becomes a single folder
    /// 'Migrated-Docs'. CommonByPath adds that folder as a second parent after the source path
    /// folders; ByPath uses the source path only; other types use the destination root. The lock
    /// stays held while BuildParentHierarchy waits, so other callers wait too.
    /// </summary>
    private List<string> GetParentFolderForDocument(
        InternalDocument document, string targetEmail, bool waitForParentFolders)
    {
        // Synchronize all par of the method to prevent same folder
        // creation under brief ms (google no not create immediately)
        lock (_syncOverFolders)
        {
            List<string> folders;
            if (_configuration.DocumentsCollectionType == DocumentCollectionType.Common)
            {
                folders = BuildParentHierarchy(
                    document, new List<string> { _configuration.DocumentsCollectionName.Replace('/', '-'), }, targetEmail, waitForParentFolders);
            }
            else if (_configuration.DocumentsCollectionType == DocumentCollectionType.CommonByPath)
            {
                folders = BuildParentHierarchy(document, document.FolderNames, targetEmail, waitForParentFolders);
                if (!string.IsNullOrEmpty(_configuration.DocumentsCollectionName))
                {
                    folders.AddRange(BuildParentHierarchy(document,
                        new List<string> { _configuration.DocumentsCollectionName.Replace('/', '-'), },
                        targetEmail, waitForParentFolders));
                }
            }
            else if (_configuration.DocumentsCollectionType == DocumentCollectionType.ByPath)
            {
                folders = BuildParentHierarchy(document, document.FolderNames, targetEmail, waitForParentFolders);
            }
            else
            {
                //Set folder to user's / or TeamDrive root
                folders = new List<string> { _destinationDriveId };
            }

            return folders;
        }
    }

    /// <summary>
    /// Resolves one parent id per relative path; chat attachments simply use their first stored
    /// parent folder. An empty path maps to the root. Otherwise the document's first source parent,
    /// keyed with the user id, is looked up among existing destination folders, then the
    /// lower-cased path among created folders, and only after both fail is a folder chain created.
    /// </summary>
    private List<string> BuildParentHierarchy(
        InternalDocument document, List<string> relativePaths, string targetEmail, bool waitForParentFolders)
    {
        if (document.IsBackupChatAttachment || document.IsArchiveChatAttachment)
        {
            var folderId = document.ParentFolders.FirstOrDefault();
            return new List<string> { folderId };
        }

        // When relativePaths is null or empty, the item goes to the destination root.
        var builtPaths = new List<string>();
        if (relativePaths != null && relativePaths.Count > 0)
        {
            if (_configuration.DocumentsCollectionType == DocumentCollectionType.CommonByPath
               || _configuration.DocumentsCollectionType == DocumentCollectionType.ByPath
               || _configuration.DocumentsCollectionType == DocumentCollectionType.Common)
            {
                var existingParentFolder = document.ParentFolders.FirstOrDefault();
                if (existingParentFolder != null)
                {
                    // The parent id plus user id is converted to the metadata id or the lock
                    // title, depending on the platform, before the existing-folders lookup.
                    existingParentFolder = _configuration.MigrationPlatform == MigrationPlatformExport.ExchangeMaasDoc
                        ? GlobalLockManager.GetMetadataId($"{existingParentFolder}_{_userId}")
                        : GlobalLockManager.GetLockTitle($"{existingParentFolder}_{_userId}", _configuration.MigrationPlatform);
                }

                foreach (var relativePath in relativePaths)
                {
                    var relativeLowerPath = relativePath?.ToLower();
                    if (string.IsNullOrEmpty(relativeLowerPath))
                    {
                        builtPaths.Add(_destinationDriveId);
                    }
                    else if (waitForParentFolders)
                    {
                        // Waiting mode polls both caches up to 200 times with 250 ms pauses, about
                        // 50 seconds in all, and creates the chain itself only after that.
                        var found = false;
                        var retryCount = 0;
                        while (retryCount++ < 200)
                        {
                            if (!string.IsNullOrEmpty(existingParentFolder)
                                && _existingDestinationFolders.TryGetValue(existingParentFolder, out var id))
                            {
                                builtPaths.Add(id);
                                found = true;
                                break;
                            }

                            if (_createdFolderPaths.TryGetValue(relativeLowerPath, out var id2))
                            {
                                builtPaths.Add(id2);
                                found = true;
                                break;
                            }

                            Thread.CurrentThread.Join(250);
                        }

                        if (!found)
                        {
                            builtPaths.Add(CreateNewFolderHierachie(relativePath, document, targetEmail));
                        }
                    }
                    else
                    {
                        // Non-waiting mode checks each cache once and creates the chain at once on
                        // a miss.
                        if (!string.IsNullOrEmpty(existingParentFolder) && _existingDestinationFolders.TryGetValue(existingParentFolder, out var id))
                        {
                            builtPaths.Add(id);
                        }
                        else if (_createdFolderPaths.TryGetValue(relativeLowerPath, out var id2))
                        {
                            builtPaths.Add(id2);
                        }
                        else
                        {
                            builtPaths.Add(CreateNewFolderHierachie(relativePath, document, targetEmail));
                        }
                    }
                }

                return builtPaths;
            }
        }

        //Set folder to user's / or TeamDrive root
        return new List<string> { _destinationDriveId };
    }

    /// <summary>
    /// Creates each missing folder of a slash-separated path under the destination root and returns
    /// the deepest folder's id, holding a global lock named from path and user id for the whole
    /// walk. Example: 'Finance/Reports/Q1' checks 'finance', 'finance/reports' and
    /// 'finance/reports/q1' in the created-folders cache; each missing level is inserted under the
    /// previous level's id, the root for the first, and cached. A path with no names returns null.
    /// </summary>
    private string CreateNewFolderHierachie(string fullFolderPath, InternalDocument document, string targetEmail)
    {
        _log.Debug("Creating folder hierachy: {FullFolderPath}", fullFolderPath);
        using var globalLockManager = _globalLockManager.AquireLock(document, targetEmail, _configuration.MigrationPlatform, $"{fullFolderPath}_{_userId}");
        var folderNames = fullFolderPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        var currentPath = new StringBuilder();
        string parentName = null;
        string parentId = null;

        for (var i = 0; i < folderNames.Length; i++)
        {
            var folderName = folderNames[i];
            if (i > 0)
            {
                parentName = currentPath.ToString();

                currentPath.Append('/');
            }

            currentPath.Append(folderName);

            var folderPath = currentPath.ToString();

            // Check if the folder path already exists
            if (!_createdFolderPaths.ContainsKey(folderPath.ToLowerInvariant()))
            {
                // The parent path was cached in the previous iteration, either found or just
                // created, so this lookup always finds it.
                var parentFolderId = parentName == null
                    ? _destinationDriveId
                    : _createdFolderPaths[parentName.ToLowerInvariant()];

                // Only the last folder, on the Shared Drive platform, takes its origin id from the
                // document's first parent; a parent id ending in '_restricted' also creates that
                // folder with inheritance disabled. All other folders carry the document's own
                // origin property.
                var useDocumentParent = i == folderNames.Length - 1 && _configuration.MigrationPlatform ==
                    MigrationPlatformExport.GoogleSharedDrive && document.ParentFolders != null &&
                    document.ParentFolders.Count > 0;
                var isParentRestricted = useDocumentParent &&
                    document.ParentFolders[0].EndsWith("_restricted", StringComparison.OrdinalIgnoreCase);
                var property = !useDocumentParent
                    ? CreateOriginIdProperty(document, _configuration)
                    : new Property
                    {
                        Key = "ZenroVo-OriginId-File",
                        Value = GlobalLockManager.GetLockTitle(
                            document.ParentFolders[0], _configuration.MigrationPlatform),
                        Visibility = "PUBLIC"
                    };

                var driveService = _googleServiceFactory.Drive(targetEmail, false, AdminPermissionType.None);

                var file = new File
                {
                    Title = folderName,
                    MimeType = "application/vnd.google-apps.folder",
                    Properties = new List<Property> { property },
                    Parents = new[] { new ParentReference { Id = parentFolderId } },
                    InheritedPermissionsDisabled = isParentRestricted
                };

                var fileInsert = driveService.Files.Insert(file);
                fileInsert.SupportsAllDrives = _isTeamDrive;

                //Insert as Google doc Folder
                var insertedFile = fileInsert.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "CreateNewFolder");

                parentId = insertedFile.Id;

                //Set the newly created folder in the Destination Drive Cache for future item lookups
                _createdFolderPaths[folderPath.ToLowerInvariant()] = insertedFile.Id;
            }
            else
            {
                parentId = _createdFolderPaths[folderPath.ToLowerInvariant()];
            }
        }

        return parentId;
    }

    /// <summary>
    /// Picks the origin property: ExchangeMaasDoc stores the metadata id, GoogleApps uses the V2
    /// key with the lock title, and every other platform uses the plain key with the lock title.
    /// GetFileByProperties searches these same keys.
    /// </summary>
    private Property CreateOriginIdProperty(InternalDocument document, Configuration configuration)
    {
        if (configuration.MigrationPlatform == MigrationPlatformExport.ExchangeMaasDoc)
        {
            // the metadata id for the shadow metadata document
            return new Property
            {
                Key = "ZenroVo-OriginId-File",
                Value = GlobalLockManager.GetMetadataId(document.OriginalLocation),
                Visibility = "PUBLIC"
            };
        }
        else if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleApps)
        {
            return new Property
            {
                Key = "ZenroVo-OriginId-File-V2",
                Value = GlobalLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform),
                Visibility = "PUBLIC"
            };
        }
        else
        {
            return new Property
            {
                Key = "ZenroVo-OriginId-File",
                Value = GlobalLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform),
                Visibility = "PUBLIC"
            };
        }
    }

    /// <summary>
    /// Walks a slash path from the Shared Drive or the root folder, finding each level by exact
    /// title under the current parent and registering it as 'a', then 'a/b', in lower case. Titles
    /// are escaped for the query, backslash doubled and quote preceded by a backslash, so Team's is
    /// searched as Team\'s. The oldest match wins. Registered folders are then copied into the
    /// existing-folders map where missing, and any error is only logged.
    /// </summary>
    private void RegisterFolderIdsByPath(string folderPath, bool isExport, bool isSharedDrive, string sharedDriveId, string rootFolderId)
    {
        try
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            var folderNames = folderPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var currentParentId = isSharedDrive ? sharedDriveId : rootFolderId;
            var currentPath = "";
            foreach (var folderName in folderNames)
            {
                currentPath = currentPath + folderName + "/";
                var escapedFolderName = folderName.Replace("\\", "\\\\").Replace("'", "\\'");

                var request = _driveServiceForFolderCreation.Files.List();
                request.Q = $"mimeType = 'application/vnd.google-apps.folder' and " +
                            $"title = '{escapedFolderName}' and " +
                            $"'{currentParentId}' in parents and trashed = false";
                request.Fields = "items(id, title)";
                // Shared Drive searches are limited to that drive; user drives use the default
                // corpus.
                request.MaxResults = isExport ? _configuration.ExportGoogleDriveMaxItems : _configuration.ImportGoogleDriveMaxItems;
                request.OrderBy = "createdDate";
                request.SupportsAllDrives = isSharedDrive;
                request.IncludeItemsFromAllDrives = isSharedDrive;
                request.Corpora = isSharedDrive ? "drive" : "default";
                request.DriveId = isSharedDrive ? sharedDriveId : null;

                var result = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null, null, -1, null, ScopeMessageType.Unknown, null, "GetFolderIdByPath");

                // A level that is not found is logged, and the walk continues with the next name.
                if (result?.Items == null || !result.Items.Any())
                {
                    _log.Trace("Folder '{folderName}' not found under parent ID: {currentParentId}", folderName, currentParentId);
                }
                else
                {
                    currentParentId = result.Items.First().Id;
                    _destinationFolderRegister.Add(currentPath.Trim('/').ToLower(), currentParentId);
                }
            }

            foreach (var registeredFolder in _destinationFolderRegister)
            {
                if (!_existingDestinationFolders.TryGetValue(registeredFolder.Key.ToLower(), out _))
                {
                    _existingDestinationFolders.Add(registeredFolder.Key.ToLower(), registeredFolder.Value);
                }
            }
        }
        catch (Exception e)
        {
            _log.Warn("Error while getting folder ID by path: " + e.Message);
        }
    }

    /// <summary>
    /// Callback for FolderIdResolver: the id the user resolver finds for the importing user.
    /// </summary>
    private string ResolveUserRootId()
    {
        return _userResolver.Resolve(_user.ImportName, false).Id;
    }

    /// <summary>
    /// Callback for FolderIdResolver: the destination id of the item migrated from sourceId in the
    /// given drive, or null when there is none.
    /// </summary>
    private string FindDestinationFolderId(string sourceId, string driveId)
    {
        return GetExistingDriveFile(sourceId, _driveServiceForFolderCreation, driveId, true, null, null, false, true)?.Id;
    }
}
