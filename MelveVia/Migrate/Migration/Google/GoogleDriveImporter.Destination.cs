using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using File = Google.Apis.Drive.v2.Data.File;
using Permission = Google.Apis.Drive.v2.Data.Permission;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// The other half of GoogleDriveImporter: the destination drive (My Drive, or a Shared Drive
    /// found or created by name), the destination users, groups and domains, the import of one
    /// document on a worker thread, and the lookups, moves, shortcuts and permissions that the
    /// other half calls. Lookups by origin property and permission grants are
    /// GoogleDriveFileImporter's.
    /// </summary>
    internal sealed partial class GoogleDriveImporter
    {
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private const string ShortcutMimeType = "application/vnd.google-apps.shortcut";

        private readonly bool _teamDrive;

        /// <summary>"root" (My Drive's root, or a Shared Drive not yet looked up), else the Shared Drive's id.</summary>
        private string _sharedDriveRootId = "root";

        private readonly string _googleDriveUserAddress;
        private readonly GoogleAdminService _service;
        private readonly GoogleUserDriveChecker _gSuiteUserResolver;
        private DriveService _googleDriveServicePatch;

        /// <summary>Destination user address to display name.</summary>
        private Dictionary<string, string> _destinationUsers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> _destinationGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> _destinationDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Account address to its Drive permission id.</summary>
        private readonly Dictionary<string, string> _permissionIdToUser = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _permissionIdToUserLock = new object();

        /// <summary>The Shared Drive's permissions are read at the destination (not the export side).</summary>
        private readonly bool? _sharedDriveAccess = false;

        /// <summary>The highest role each member holds on the Shared Drive root, shared with the file importer.</summary>
        private readonly Dictionary<string, DriveAclEnum> _sourceHighestPermissionById = new Dictionary<string, DriveAclEnum>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The lock over _sourceHighestPermissionById.</summary>
        private readonly object _unknownPermInheritedExistingRemoved = new object();

        private IUserStatistics MigrationJobStatistics { get; set; }

        private IRetryExecuter RetryExecuter => _driveRetryExecuter;

        /// <summary>Brings the tables this importer writes (item mappings, Shared Drive members) up to date.</summary>
        private void DatabaseMigration()
        {
            DbAccessFactory.Create(_configuration, typeof(InternalDriveFileMapping), _userId, true, autoUpdateSchema: true);
            DbAccessFactory.Create(_configuration, typeof(InternalTeamDriveMembers), _userId, true, autoUpdateSchema: true);
        }

        /// <summary>Reads the destination domain's users (with their display names), groups and domains.</summary>
        private void LoadDestinationUsers()
        {
            var profiles = _service.LoadActiveCachedUsersProfiles(null, true);
            _destinationUsers = profiles.Values
                .Where(profile => !string.IsNullOrEmpty(profile.EmailAddress))
                .GroupBy(profile => profile.EmailAddress, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => $"{group.First().GivenName} {group.First().FamilyName}".Trim(), StringComparer.OrdinalIgnoreCase);
            _service.LoadCachedGroups(_userId, CancellationToken.None, out var groups, out _);
            _destinationGroups = groups ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _destinationDomains = new HashSet<string>(_service.GetCachedDomains(_userId) ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
            _logger.Debug("Destination has {Users} users, {Groups} groups, {Domains} domains", _destinationUsers.Count, _destinationGroups.Count, _destinationDomains.Count);
        }

        /// <summary>
        /// The Shared Drive named by the user (by id or name); a missing one is created by the
        /// admin. Spaces pass dbOnly for the drive their attachments go to, which is created on
        /// first use too, so it doesn't change the lookup.
        /// </summary>
        private Drive GetOrCreateSharedDrive(string sharedDriveIdOrName, bool? dbOnly)
        {
            var drive = new SharedDriveResolver(_configuration).Resolve(sharedDriveIdOrName, false);
            if (drive != null)
            {
                return drive;
            }

            _logger.Debug("Creating Shared Drive {Name}", sharedDriveIdOrName);
            var request = _serviceFactory.Drive(_configuration.GMailAdminName, false).Drives.Insert(new Drive { Name = sharedDriveIdOrName }, Guid.NewGuid().ToString());
            return request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, _sharedDriveAccess, ScopeMessageType.Unknown, null, "GetOrCreateSharedDrive");
        }

        /// <summary>
        /// Makes the default organizers organizers of the Shared Drive. Items are then written as
        /// them in turn, and Complete removes them again when so configured.
        /// </summary>
        private void ApplySharedDriveSettings()
        {
            var service = _serviceFactory.Drive(_configuration.GMailAdminName, false);
            foreach (var organizer in _configuration.TeamDriveDefaultOrganizers ?? new List<string>())
            {
                if (string.IsNullOrEmpty(organizer) || _administrativeOrganizerPermissionIds.Contains(organizer))
                {
                    continue;
                }

                try
                {
                    var request = service.Permissions.Insert(new Permission { Value = organizer, Type = "user", Role = "organizer" }, _sharedDriveRootId);
                    request.SupportsAllDrives = true;
                    request.UseDomainAdminAccess = true;
                    request.SendNotificationEmails = false;
                    request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, _sharedDriveRootId, -1, _sharedDriveAccess, ScopeMessageType.Unknown, null, "ApplySharedDriveSettings");
                    _administrativeOrganizerPermissionIds.Add(organizer);
                    _administrativeUserEmails.Enqueue(organizer);
                }
                catch (Exception exception)
                {
                    _logger.Warn(exception, "Unable to add default organizer '{Organizer}' to Shared Drive {RootFolderId}", organizer, _sharedDriveRootId);
                }
            }
        }

        /// <summary>The source permissions to grant (public ones narrowed where the destination doesn't allow them).</summary>
        private List<AclItem> GetLogicalAcls(InternalDocument document)
        {
            return _fileImporter.GetAclsOrDefault(document);
        }

        /// <summary>Grants the permissions on the item (or the Shared Drive root), skipping the account written as.</summary>
        private Dictionary<string, StringValueHolder> ApplyFilePermissions(InternalDocument document, File targetFile, string hashCache,
            string userEmail, DriveService googleDriveServicePatch, List<AclItem> logicalAcl, bool sharedDriveRoot)
        {
            return _fileImporter.modifyPermissions(document, targetFile, hashCache, userEmail, googleDriveServicePatch, logicalAcl, sharedDriveRoot);
        }

        /// <summary>Applies the item's permissions again, as its owner, and removes those it no longer has.</summary>
        private void RepatchPermissions(InternalDocument document, string ownerEmail, File file)
        {
            var userEmail = string.IsNullOrEmpty(ownerEmail) ? _googleDriveUserAddress : ownerEmail;
            var drive = _serviceFactory.Drive(userEmail, false);
            var granted = AddFilePermissions(document, file, userEmail, userEmail, drive, false);
            _fileImporter.modifyPermissionsLogicAlt(document, file, drive, granted, GetLogicalAcls(document));
        }

        /// <summary>Sends the permission deletes in one batch; a failed delete is logged, or thrown when asked.</summary>
        private void BatchDeletePermissions(List<PermissionsResource.DeleteRequest> deleteRequests, DriveService googleDriveServicePatch, string fileId, bool throwOnFailure)
        {
            if (deleteRequests == null || deleteRequests.Count == 0)
            {
                return;
            }

            var batch = new BatchRequest(googleDriveServicePatch, "https://www.googleapis.com/batch/drive/v2");
            var failures = new List<string>();
            foreach (var request in deleteRequests)
            {
                batch.Queue<string>(request, (_, error, index, _) =>
                {
                    if (error != null)
                    {
                        failures.Add(error.Message);
                    }
                });
            }

            RetryExecuter.Execute(() => ExecuteCommentBatch(batch), "BatchDeletePermissions");
            if (failures.Count > 0)
            {
                _logger.Warn("{Count} permission deletes on {FileId} failed: {Errors}", failures.Count, fileId, string.Join("; ", failures));
                if (throwOnFailure)
                {
                    throw new GoogleImporterException($"Unable to delete permissions on {fileId}: {failures[0]}");
                }
            }
        }

        /// <summary>
        /// Reads the item again after a move or copy. Asked to, it waits (with retries) until the
        /// item reports the parent it was put in.
        /// </summary>
        private File LocateDriveItem(string fileId, DriveService googleDriveServicePatch, string parentId, bool waitForParent)
        {
            File file = null;
            RetryExecuter.Execute(() =>
            {
                var request = googleDriveServicePatch.Files.Get(fileId);
                request.SupportsAllDrives = _teamDrive;
                file = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, fileId, -1, null,
                    ScopeMessageType.Unknown, null, "LocateDriveItem");
                if (waitForParent && !string.IsNullOrEmpty(parentId) && file?.Parents?.Any(p => p.Id == parentId || (p.IsRoot == true && parentId == _sharedDriveRootId)) != true)
                {
                    throw new GoogleImporterException($"Item {fileId} is not yet in folder {parentId}");
                }
            }, "LocateDriveItem");
            return file;
        }

        /// <summary>The item migrated before from the source id, found by its origin properties.</summary>
        private File LocateExistingDriveItem(string sourceId, DriveService driveService, string driveId, bool searchByProperties,
            string documentId, List<string> previousOriginalLocations, bool filesOnly, bool foldersOnly)
        {
            return _fileImporter.GetExistingDriveFile(sourceId, driveService, _teamDrive ? driveId : null, searchByProperties, documentId,
                previousOriginalLocations, filesOnly, foldersOnly);
        }

        private List<File> FindFilesByProperties(List<KeyValuePair<string, string>> properties, DriveService driveService,
            string visibility, string driveId, string corpora, string joinOperator)
        {
            return _fileImporter.GetDriveFilesByProperties(properties, driveService, visibility, driveId, corpora, joinOperator);
        }

        /// <summary>Records where the source item went, so that children and later runs find it.</summary>
        private void SaveFileMapping(string originalLocation, DriveService drive, File file)
        {
            if (string.IsNullOrEmpty(originalLocation) || file?.Id == null)
            {
                return;
            }

            new InternalDriveFileMapping(_configuration) { Id = originalLocation, DestinationId = file.Id }.Save();
        }

        /// <summary>Puts the item in the folder it belongs to, out of the folders it was in.</summary>
        private File MoveToParentFolder(DriveService drive, IdTracker parentFolderIds, File file, string userEmail, ref bool moved)
        {
            var parentId = parentFolderIds.GetCurrentId();
            if (string.IsNullOrEmpty(parentId))
            {
                return file;
            }

            _logger.Debug("Moving {FileId} into {ParentId} as {UserEmail}", file.Id, parentId, userEmail);
            var patch = drive.Files.Patch(new File { Parents = new List<ParentReference> { new ParentReference { Id = parentId } } }, file.Id);
            patch.SupportsAllDrives = _teamDrive;
            var patched = patch.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, file.Id, -1, null, ScopeMessageType.Unknown, null, "MoveToParentFolder");
            moved = patched != null;
            return patched ?? file;
        }

        /// <summary>A shortcut in the parent to the target, tagged so that it is found again (see ShortcutExists).</summary>
        private File CreateShortcut(DriveService drive, File file, string parentId, string targetId, string ownerEmail)
        {
            var shortcut = new File
            {
                Title = file.Title,
                MimeType = ShortcutMimeType,
                Parents = new List<ParentReference> { new ParentReference { Id = parentId } },
                ShortcutDetails = new File.ShortcutDetailsData { TargetId = targetId, TargetMimeType = file.MimeType },
                Properties = new List<Property> { new() { Key = "ZenroVo-ShortcutTargetId", Value = targetId, Visibility = "PUBLIC" } }
            };
            var request = _serviceFactory.Drive(string.IsNullOrEmpty(ownerEmail) ? _googleDriveUserAddress : ownerEmail, false).Files.Insert(shortcut);
            request.SupportsAllDrives = _teamDrive;
            return request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, targetId, -1, null, ScopeMessageType.Unknown, null, "CreateShortcut");
        }

        private static string GetOwnerEmail(File file)
        {
            return file?.Owners?.FirstOrDefault(owner => !string.IsNullOrEmpty(owner.EmailAddress))?.EmailAddress;
        }

        /// <summary>
        /// The destination account that should own the item: the given one, else the source
        /// owner, with the source domain replaced. An owner unknown at the destination falls back to
        /// the importing account for folders, or where alternate users are allowed.
        /// </summary>
        private string ResolveNewOwnerEmail(InternalDocument document, string newOwnerEmail, bool folder)
        {
            var owner = string.IsNullOrEmpty(newOwnerEmail) ? document.OwnerEmail : newOwnerEmail;
            if (string.IsNullOrEmpty(owner))
            {
                return _googleDriveUserAddress;
            }

            DomainReplacer.ReplaceDomainAddreses(ref owner, DomainReplacementType.Document, _configuration, null);
            if (!_destinationUsers.ContainsKey(owner) && (folder || AllowAlternateUser()))
            {
                _logger.Debug("Owner {Owner} of {DocumentId} is not a destination user, {UserEmail} owns it", owner, document.Id, _googleDriveUserAddress);
                return _googleDriveUserAddress;
            }

            return owner;
        }

        /// <summary>
        /// Gives the Shared Drive the members recorded for it (role and type as exported; a member
        /// not recorded joins as file organizer), each one checked against the destination first
        /// and its outcome recorded.
        /// </summary>
        private void TidySharedDriveMemberFiles(HashSet<string> members, bool cleanKeepFiles)
        {
            var recorded = new InternalTeamDriveMembers(_configuration, _user.ImportName);
            var stored = recorded.Load($"{_user.ExportName}_{_user.ImportName}") ? recorded.Members : null;
            var service = _serviceFactory.Drive(_configuration.GMailAdminName, false);
            foreach (var email in members ?? new HashSet<string>())
            {
                var member = stored?.FirstOrDefault(m => string.Equals(m.User, email, StringComparison.OrdinalIgnoreCase));
                var type = string.IsNullOrEmpty(member?.Scope) ? "user" : member.Scope;
                var role = string.IsNullOrEmpty(member?.Role) || member.Role == "owner" ? "fileOrganizer" : member.Role;
                if (!ValidateSharedDriveMember(email, type, out var reason, AllowAlternateOrListedUsers()))
                {
                    RecordTeamDriveMemberHistory(email, (int)HttpStatusCode.NotFound, reason, type);
                    continue;
                }

                try
                {
                    var request = service.Permissions.Insert(new Permission { Value = email, Type = type, Role = role }, _sharedDriveRootId);
                    request.SupportsAllDrives = true;
                    request.UseDomainAdminAccess = true;
                    request.SendNotificationEmails = false;
                    request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, _sharedDriveRootId, -1, _sharedDriveAccess, ScopeMessageType.Unknown, null, "TidySharedDriveMemberFiles");
                    RecordTeamDriveMemberHistory(email, (int)HttpStatusCode.OK, string.Empty, role);
                }
                catch (Exception exception)
                {
                    _logger.Warn(exception, "Unable to add member '{Email}' to Shared Drive {RootFolderId}", email, _sharedDriveRootId);
                    RecordTeamDriveMemberHistory(email, (int)HttpStatusCode.InternalServerError, exception.Message, role);
                }
            }
        }

        /// <summary>
        /// Imports one document on a worker thread: a folder through ImportFolder, anything else
        /// through the file importer (upload, lookup of earlier copies, ownership, permissions).
        /// </summary>
        private void ImportDocument(InternalDocument document, string userEmail, DocumentImportContext context)
        {
            using (ScopeContext.PushProperty("itemId", document.OriginalLocation))
            {
                if (document.IsFolder)
                {
                    var folderMap = context.DocumentLists[0]
                        .GroupBy(folder => folder.OriginalLocation)
                        .ToDictionary(group => group.Key, group => group.First());
                    ImportFolder(document, context.Database, folderMap, userEmail);
                    return;
                }

                try
                {
                    // The file importer records a failed item itself; the failure comes up here only
                    // where a refreshed source hash can retry it.
                    using var source = context.StreamGetter(null);
                    using var stream = source.Stream(document, 0, document.StreamType == DocumentLocationType.Export ? 0 : document.FileSize);
                    _fileImporter.ImportDocument(document, stream, MigrationJobStatistics, null,
                        document.StreamType != DocumentLocationType.Export ? source.Stream : null,
                        userEmail, true, false, true, false, context.RefreshSourceFileHash != null, false);
                }
                catch (Exception exception)
                {
                    HandleRetrieveMailboxRefreshHashFileExceptions(document, context.StreamGetter, userEmail, context.RefreshSourceFileHash, exception);
                }
            }
        }

        /// <summary>
        /// Creates the folder at the destination (after its parents), or takes the one made for it
        /// before, and gives back its destination id. The file importer then places the folder's
        /// files in it.
        /// </summary>
        private string ImportFolder(InternalDocument document, IDbAccess db, Dictionary<string, InternalDocument> folderMap, string userEmail)
        {
            var folderId = LocateOrCreateFolder(document, db, folderMap, userEmail);
            _fileImporter.SetCacheProperties(document, folderId);
            return folderId;
        }

        private string LocateOrCreateFolder(InternalDocument document, IDbAccess db, Dictionary<string, InternalDocument> folderMap, string userEmail)
        {
            // A parent reached from several children at once is created once.
            lock (document)
            {
                var mapping = new InternalDriveFileMapping(_configuration) { Id = document.OriginalLocation };
                if (mapping.Load(document.OriginalLocation) && !string.IsNullOrEmpty(mapping.DestinationId))
                {
                    return mapping.DestinationId;
                }

                var drive = _serviceFactory.Drive(userEmail, false);
                var parentFolderIds = GetParentFolderIds(document, db, folderMap, userEmail);
                var existing = GetExistingItem(document, userEmail, document.OriginalLocation)
                               ?? LocateExistingDriveItem(document.OriginalLocation, drive, _sharedDriveRootId, true, document.Id, null, false, true);
                if (existing != null)
                {
                    PostProcessExistingItem(document, parentFolderIds, existing, userEmail);
                    return existing.Id;
                }

                var metadata = CreateFileMetadata(document);
                var folder = _teamDrive ? CreateTeamDriveFile(document, parentFolderIds, metadata.Labels) : metadata;
                folder.MimeType = FolderMimeType;
                folder.ShortcutDetails = null;
                if (!string.IsNullOrEmpty(parentFolderIds.GetCurrentId()))
                {
                    folder.Parents = new List<ParentReference> { new ParentReference { Id = parentFolderIds.GetCurrentId() } };
                }

                var insert = drive.Files.Insert(folder);
                insert.SupportsAllDrives = _teamDrive;
                var created = InsertFile(document, insert) ?? throw new GoogleImporterException($"Unable to create folder {document.Title} ({document.Id})");
                _logger.Debug("Created folder {DocumentTitle} ({DocumentId}) as {FolderId}", document.Title, document.Id, created.Id);
                SaveFileMapping(document.OriginalLocation, drive, created);
                _folderOwnerEmails.TryAdd(created.Id, userEmail);
                AddFilePermissions(document, created, userEmail, userEmail, drive, false);
                return created.Id;
            }
        }

        private sealed partial class DocumentWorkItem
        {
            /// <summary>Imports the document; the first failure is kept for the batch, and the thread slot is always freed.</summary>
            internal void Run()
            {
                try
                {
                    Context.Importer.ImportDocument(Document, UserEmail, Context);
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "Import of {DocumentId} failed: {Message}", Document?.Id, exception.Message);
                    Interlocked.CompareExchange(ref Context.ThreadException, exception, null);
                }
                finally
                {
                    Context.ThreadCountMonitor.Decrement();
                }
            }
        }

        private sealed partial class CommentRequestContext
        {
            /// <summary>Keeps the destination id of each comment inserted, by the text it was inserted with.</summary>
            internal void OnCommentInserted(Comment content, RequestError error, int index, HttpResponseMessage message)
            {
                if (error != null || content?.CommentId == null)
                {
                    _logger.Warn("Comment {Index} on {FileId} was not inserted: {Error}", index, BatchContext.FileId, error?.Message);
                    return;
                }

                lock (BatchContext.Results)
                {
                    BatchContext.Results[Holder.GetCommentText() ?? content.CommentId] = content.CommentId;
                }
            }
        }

        private sealed partial class FileParallelContext
        {
            /// <summary>
            /// Adds the replies of the source comment that an inserted comment was made from: content
            /// replies only, on behalf of authors who can't reply themselves.
            /// </summary>
            internal void ProcessComment(KeyValuePair<string, string> insertedComment)
            {
                var source = Document.Comments?.FirstOrDefault(comment => !string.IsNullOrEmpty(comment.Content) && insertedComment.Key.EndsWith(
                    Importer.RemediateDomainInCommentText(Importer.ReplaceCommentMentionsWithDisplayName(comment.Content, Document.Id), Document.Id)));
                foreach (var reply in source?.Replies ?? new List<DocumentCommentReply>())
                {
                    if (!Importer.IsContentReply(reply.Verb) || string.IsNullOrEmpty(reply.Content))
                    {
                        continue;
                    }

                    var content = Importer.RemediateDomainInCommentText(Importer.ReplaceCommentMentionsWithDisplayName(reply.Content, Document.Id), Document.Id);
                    if (reply.Author != null && Importer.ShouldAddCommentOnBehalfOfUser(File, reply.Author.EmailAddress, AddedAcls))
                    {
                        content = Importer.BuildOnBehalfOfContent(reply.Author, content);
                    }

                    try
                    {
                        var request = Importer._googleDriveServicePatch.Replies.Insert(new CommentReply { Content = content, Verb = reply.Verb }, File.Id, insertedComment.Value);
                        request.ExecuteWithRetry(Importer._configuration, null, ReturnBehaviour.Default, File.Id, -1, null, ScopeMessageType.Unknown, null, "ProcessComment");
                    }
                    catch (Exception exception)
                    {
                        _logger.Warn(exception, "Unable to add a reply to comment {CommentId} on {FileId}", insertedComment.Value, File.Id);
                    }
                }
            }
        }
    }
}
