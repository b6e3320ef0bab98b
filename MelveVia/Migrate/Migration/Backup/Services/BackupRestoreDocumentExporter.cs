/*
 * Restores backed-up Drive folders and documents into the import target by paging through a backup
 * items provider and turning each item into an InternalDocument that is saved through the document
 * processor. Process first builds the restore folder chain, then handles every folder page one
 * item at a time, then every document page in parallel. Folders go first because each saved folder
 * is recorded in itemMappingCache under its source id, and documents use that cache for their
 * parent, permissions and folder path. currentDocument, the innermost restore folder, is the
 * fallback parent for items whose parent is missing or unmapped. The duplicate-id set and
 * itemMappingCache are shared across both passes and by the parallel workers.
 */
namespace MelveVia.Migrate.Migration.Backup.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Common.Exceptions;
    using MelveVia.Migrate.Common.Utils;
    using MelveVia.Migrate.Migration.Backup.Exceptions;
    using MelveVia.Migrate.Migration.Backup.Interfaces;
    using MelveVia.Migrate.Migration.Backup.Models;
    using MelveVia.Migrate.Migration.Backup.Utils;
    using MelveVia.Migrate.Migration.Core;
    using MelveVia.Migrate.Migration.Core.Enums;
    using MelveVia.Migrate.Migration.Core.Interfaces;
    using MelveVia.Migrate.Migration.Core.RestoreBackup;
    using MelveVia.Migrate.Migration.Core.Storage;
    using MelveVia.Migrate.Migration.Core.Storage.Export;

    using Newtonsoft.Json;

    using NLog;

    public sealed class BackupRestoreDocumentExporter :
        CloudStorageExporter,
        IBackupRestoreDocumentExporter
    {
        /// <summary>
        /// Keyed by a document's OriginalLocation: the source DriveItemId for backup folders, and
        /// the restore or synthetic folder's own id otherwise. A concurrent dictionary because the
        /// document pass reads it from parallel workers.
        /// </summary>
        private readonly ConcurrentDictionary<string, BackupItemMapping> itemMappingCache = new();
        private readonly IImportMonitor importMonitor;
        private readonly IBackupRestoreDocumentProcessor documentProcessor;
        private readonly IBackupItemsProvider documentsProvider;
        private readonly IFailedItemManager failedItemManager;
        /// <summary>
        /// Stamped as OwnerEmail on every created document, replacing any owner in the backup
        /// metadata.
        /// </summary>
        private readonly string folderOwnerEmail;
        /// <summary>
        /// Sent as the UserId of every backup items request.
        /// </summary>
        private readonly string importUserEmail;
        private readonly bool isApplyPermissions;
        /// <summary>
        /// Set only for shared drives; SetFolderNames then uses a mapped parent's bare folder name
        /// when that mapping has no FolderPath.
        /// </summary>
        private readonly bool isFolderStatisticsOwnerEmail;
        private readonly bool isRetryMigration;
        /// <summary>
        /// Set by CreateRestoreFolders before either item pass runs. Items with no parent, or with
        /// a parent missing from itemMappingCache, are re-parented to it.
        /// </summary>
        private InternalDocument? currentDocument;
        /// <summary>
        /// Lazily filled by GetRestoreFolderPath and reused by later calls.
        /// </summary>
        private string? restoreFolderPath;
        private PermissionAnalyzer? permissionAnalyzer;
        /// <summary>
        /// Starts empty and is replaced only on retry runs, where it filters document pages down to
        /// previously failed ids.
        /// </summary>
        private List<string>? failedDocumentIds = new List<string>();

        public BackupRestoreDocumentExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            ICloudStorageService storageService,
            IImportMonitor importMonitor,
            IBackupItemsProvider backupItemsProvider,
            IBackupRestoreDocumentProcessor backupRestoreDocumentProcessor,
            IFailedItemManager failedItemManager)
            : base(
                  configuration,
                  userConfiguration,
                  userStatistics,
                  storageService,
                  StorageObjectType.Document)
        {
            this.importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));

            this.documentsProvider = backupItemsProvider ?? throw new ArgumentNullException(nameof(backupItemsProvider));

            this.documentProcessor = backupRestoreDocumentProcessor ?? throw new ArgumentNullException(nameof(backupRestoreDocumentProcessor));

            this.failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));

            // For a shared drive the owner comes from the organizer setting, and the import user
            // is the raw ExportName with no domain added.
            if (this._userConfiguration.ObjectType == UserType.SharedDrive)
            {
                this.folderOwnerEmail = this._configuration.MaasSettings.TeamDriveOrganizerEmail;
                this.importUserEmail = this._userConfiguration.ExportName;
                this.isFolderStatisticsOwnerEmail = true;
            }
            else
            {
                this.folderOwnerEmail = EmailAddressUtil.GetEmail(this._userConfiguration.ImportName, this._configuration.ImportDomain);
                this.importUserEmail = EmailAddressUtil.GetEmail(this._userConfiguration.ExportName, this._configuration.ExportDomain);
            }

            this.isApplyPermissions = this._configuration.IsApplyPermissions;
            // A retry run filters document pages to failed ids, and SaveAndMapDocument maps
            // folders without saving them.
            this.isRetryMigration = this._configuration.MigrationType == MigrationType.Retry;

            Logger.Trace($"Folder owner email = {this.folderOwnerEmail}, Import user email = {this.importUserEmail}");
        }       

        private static readonly Logger Logger = LogManager.GetLogger("BackupRestoreDocumentExporter");

        /// <summary>
        /// Runs the export business logic.
        /// </summary>
        public void Process()
        {
            try
            {
                // Created per run and disposed in the finally block. CreateSyntheticFolder can
                // only be reached while it exists.
                if (this.isApplyPermissions)
                {
                    this.permissionAnalyzer = new PermissionAnalyzer(this._configuration, this._userStatistics.UserId);
                }

                if (this.isRetryMigration)
                {
                    Logger.Trace($"Get failed migration items for: UserId = {this._userStatistics.UserId}, UserExportName = {this._userStatistics.UserExportName}.");
                    // Each failed item's SourceIds is converted back to a document id; entries
                    // that yield a null or empty id are dropped.
                    this.failedDocumentIds = this.failedItemManager
                        .GetFailedItems(this._configuration, this._userStatistics.UserId, MessageType.Document, this._userStatistics.UserExportName)
                        .Select(id =>
                        {
                            BackupFailedItemHelper.GetDocumentId(id.SourceIds, out var documentId);
                            return documentId;
                        })
                        .Where(id => !string.IsNullOrEmpty(id))
                        .ToList();
                    Logger.Trace($"Get {this.failedDocumentIds.Count} failed items.");
                }

                if (this._userConfiguration.ObjectType == UserType.SharedDrive)
                {
                    // Membership is saved before any item is processed;
                    // DownloadTeamDrivePermissions only logs its own failures, so the restore
                    // continues.
                    this.DownloadTeamDrivePermissions(this._configuration.MaasSettings.TeamDrivePermissions);
                }

                this._userStatistics.UpdateStatus("Restore - Start", MigrationState.Waiting);
                // One set covers both passes, so a DriveItemId seen in the folder pass is skipped
                // if it appears again as a document.
                this._exportedIds = new HybridSet<string>();

                Logger.Trace("ProcessBackupFolders");

                // The restore folders must exist first: currentDocument is the fallback parent,
                // and GetRestoreFolderPath reads it, for every item processed next.
                this.CreateRestoreFolders();
                this.ProcessItems(true);

                // Runs once every folder has been mapped, giving the processor the full folder
                // cache before any document is handled.
                this.documentProcessor.SetPermissionsAndFolderNames(this.itemMappingCache, this.currentDocument, this.permissionAnalyzer);

                this._userStatistics.UpdateStatus("Restore - Folders Processed", MigrationState.Waiting);
                Logger.Debug("Check import for folders");
                // Stored folder ids are processed by the import monitor before the document pass
                // starts.
                this.importMonitor.ProcessStoredIds(this._userStatistics, MessageType.Folder);
                Logger.Debug("Check import for documents");
                this._userStatistics.UpdateStatus("Restore - Wait for folders", MigrationState.Waiting);

                this.ProcessItems(false);
            }
            catch (Exception ex)
            {
                // When a stop has been requested the error is not logged, but it is still
                // rethrown.
                if (!Core.Controller.Stop)
                {
                    Logger.Error(ex, "Restore metadata failed.");
                }

                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the duplicate set is emptied and the
                // analyzer released whatever happened.
                this._exportedIds.Clear();
                this.permissionAnalyzer?.Dispose();
            }
        }

        private void ProcessItems(bool isFolder)
        {
            // The same request object serves every page; only NextPageToken changes between calls.
            var request = new BackupItemsRequest
            {
                Domain = this._configuration.ImportDomain,
                BucketName = this._configuration.GetBackupCloudStorageExportBucketName(),
                UserId = this.importUserEmail,
                IsFolder = isFolder,
                RestoreId = this._configuration.BackupRestoreSettings.DocumentsRestoreId,
            };

            string nextPageToken;

            do
            {
                // The async provider call is run synchronously, so pages are fetched one after
                // another.
                var response = TaskHelper.ExecuteSyncTask(() =>
                    this.documentsProvider.GetAsync<BackupDocumentItem>(request, this._configuration.BackupRestoreSettings.DocumentsEndpoint));

                // A null or empty page is skipped, but the loop still follows its token if there
                // is one.
                if (response?.Result?.Items?.Any() == true)
                {
                    var items = response.Result.Items;

                    // Only document pages are filtered on retry, so the whole folder tree is
                    // rebuilt and re-mapped every run.
                    if (this.isRetryMigration && (request.IsFolder != true))
                    {
                        items = response.Result.Items.Where(x => this.failedDocumentIds.Contains(x.Id)).ToList();
                    }

                    // Folders are handled one at a time, so cache writes and analyzer folder
                    // caching happen in page order. Documents use up to BackupExportThreadCount
                    // workers.
                    if (isFolder)
                    {
                        foreach (var item in items)
                        {
                            this.ProcessDocument(item);
                        }
                    }
                    else
                    {
                        var options = new ParallelOptions { MaxDegreeOfParallelism = this._configuration.BackupExportThreadCount };
                        Parallel.ForEach(items, options, this.ProcessDocument);
                    }

                    if (!string.IsNullOrEmpty(response.Result.NextPageToken))
                    {
                        request.NextPageToken = response.Result.NextPageToken;
                    }

                    if (!isFolder)
                    {
                        // After every processed document page, the import monitor processes stored
                        // document ids.
                        this.importMonitor?.ProcessStoredIds(this._userStatistics, MessageType.Document);
                    }
                }

                // The token is read again here, so the loop ends on a null response or an empty
                // token.
                nextPageToken = response?.Result?.NextPageToken;
                request.NextPageToken = nextPageToken;
            }
            while (!string.IsNullOrEmpty(nextPageToken));
        }

        /// <summary>
        /// Turns one backup item into a saved document. Document errors are recorded and swallowed
        /// so the parallel pass continues, while folder errors abort the restore.
        /// </summary>
        private void ProcessDocument(BackupDocumentItem item)
        {
            // Thrown outside the try, so a stop is not recorded as an item error and propagates
            // out of the loop.
            if (Core.Controller.Stop)
            {
                throw new CoreExportException("Main thread stop");
            }

            // A retry record is created only for documents; folders carry null, and that null is
            // what SaveDocumentItemError receives for them.
            var failedRetry = item.IsFolder
                ? null
                : this.failedItemManager.CreateFailedItemRetry(
                    this._configuration,
                    this._importUserId,
                    item.Id,
                    MessageType.Document,
                    BackupFailedItemHelper.CreateDocumentDictionary(item.Id),
                    this._exportUserId);

            try
            {
                Logger.Trace($"ProcessDocument id = {item.DriveItemId}.");

                // The lock is needed because documents run in parallel; a repeated DriveItemId
                // returns silently without saving or recording an error.
                lock (this._exportedIdsLock)
                {
                    if (!this._exportedIds.Add(item.DriveItemId))
                    {
                        Logger.Trace($"Duplicated item id = {item.DriveItemId}");
                        return;
                    }
                }

                var document = this.CreateDocument(item);
                document.FailedItemRetry = failedRetry;

                this.ApplyDomainReplacement(document);

                // A document with no parent in its metadata starts under currentDocument.
                if (!document.ParentFolders.Any() && this.currentDocument != null)
                {
                    document.ParentFolders = new List<string> { this.currentDocument.Id };
                }

                if (document.IsFolder)
                {
                    // The analyzer caches the folder before it is saved, which happens in the
                    // sequential folder pass ahead of any document analysis.
                    if (this.isApplyPermissions)
                    {
                        this.permissionAnalyzer?.CacheFolder(document);
                    }

                    this.SaveAndMapDocument(document);
                }
                else
                {
                    // When the item carries no ACL change of its own, FixDocumentPermissions
                    // adjusts the list on a temporary mapping starting from the parent, and that
                    // list is copied back to the document.
                    if (!document.AclChangedItemSpecific)
                    {
                        var itemMapping = new BackupItemMapping
                        {
                            Id = document.Id,
                            Parent = document.ParentFolders.FirstOrDefault(),
                            AclChangedItemSpecific = item.AclChangedItemSpecific,
                            AclList = document.AclList,
                        };

                        this.documentProcessor.FixDocumentPermissions(
                            this.itemMappingCache,
                            itemMapping,
                            itemMapping.Parent,
                            new HashSet<string>());

                        document.AclList = itemMapping.AclList;
                    }

                    // Folder names are computed before the analyzer check, because
                    // CreateSyntheticFolder takes its path from the first of these names.
                    this.SetFolderNames(document);

                    // When the analyzer requires a transformation, the document is moved into a
                    // new synthetic folder before it is saved.
                    if (this.isApplyPermissions &&
                        this.permissionAnalyzer.AnalyzeItem(document, document.ParentFolders?.FirstOrDefault()).RequiresTransformation)
                    {
                        this.CreateSyntheticFolder(document, item);
                    }

                    // A parent that was never mapped falls back to the current restore folder,
                    // here by its id.
                    if ((string.IsNullOrEmpty(document.ParentFolders?.FirstOrDefault()) ||
                        !this.itemMappingCache.ContainsKey(document.ParentFolders?.FirstOrDefault())) &&
                        this.currentDocument != null)
                    {
                        // A synthetic parent keeps its place, since SaveAndMapDocument cached it,
                        // unless its save returned false on a non-retry run.
                        document.ParentFolders = [this.currentDocument.Id];
                    }

                    // The processor's follow-up step runs only when the save reports success.
                    if (this.documentProcessor.SaveDocument(document, true))
                    {
                        this.documentProcessor.ProcessDocument(document);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is stored against the source DriveItemId along with the retry record,
                // so a later retry run can pick the document up.
                Logger.Error(ex);
                this.documentProcessor.SaveDocumentItemError(item?.DriveItemId, string.Empty, ex, failedRetry);

                if (item?.IsFolder == true)
                {
                    throw new FailMigrationException("Can't process root folders.");
                }
            }
        }

        /// <summary>
        /// The owner address always goes through principal domain replacement. ACL users are
        /// rewritten only when ReplaceDomainAddresses is on, and then every entry also loses its
        /// PermissionId.
        /// </summary>
        private void ApplyDomainReplacement(InternalDocument document)
        {
            if (!string.IsNullOrEmpty(document.OwnerEmail))
            {
                var ownerEmail = document.OwnerEmail;
                DomainReplacer.ReplaceDomainAddreses(
                    ref ownerEmail,
                    DomainReplacementType.Principal,
                    this._configuration,
                    null);

                document.OwnerEmail = ownerEmail;
            }

            if (this._configuration.ReplaceDomainAddresses)
            {
                foreach (var user in document.AclList)
                {
                    var oldUser = user.User;
                    DomainReplacer.ReplaceDomainAddreses(
                        ref oldUser,
                        DomainReplacementType.Principal,
                        this._configuration,
                        null);

                    user.User = oldUser;
                    user.PermissionId = null;
                }
            }
        }

        /// <summary>
        /// Any failure here, such as a null item, null metadata JSON or JSON that deserializes to
        /// null, is rethrown as a BackupRestoreException wrapping the cause.
        /// </summary>
        private InternalDocument CreateDocument(BackupDocumentItem item)
        {
            try
            {
                ThrowIf.Argument.IsNull(item, nameof(item));
                var backupDocumentMetadata = JsonConvert.DeserializeObject<BackupDocumentMetadata>(item.JsonMetadata);
                var importId = this.GetId(item.DriveItemId);

                // Without permission restore, the backed-up ACL is discarded and the document is
                // created with an empty list.
                if (!this.isApplyPermissions)
                {
                    backupDocumentMetadata.AclList = new List<AclItem>();
                }

                // Folders keep their source DriveItemId as OriginalLocation so it matches their
                // children's ParentFolders and the cache key; files use the hashed import id and
                // point to their blob's content URL.
                return new InternalDocument
                {
                    Id = importId,
                    UserId = this._userStatistics.UserId,
                    AclChangedItemSpecific = item.AclChangedItemSpecific,
                    AclList = backupDocumentMetadata.AclList ?? new List<AclItem>(),
                    Description = backupDocumentMetadata.Description ?? string.Empty,
                    Extension = backupDocumentMetadata.Extension ?? string.Empty,
                    FileName = backupDocumentMetadata.FileName ?? string.Empty,
                    FileSize = backupDocumentMetadata.FileSize,
                    SourceContentHash = backupDocumentMetadata.SourceMd5Hash ?? string.Empty,
                    IsFolder = item.IsFolder,
                    IsGoogleDocument = true,
                    IsOwnDomain = true,
                    IsPresentation = false,
                    IsRestricted = false,
                    MimeType = backupDocumentMetadata.MimeType ?? string.Empty,
                    OwnerEmail = this.folderOwnerEmail,
                    IsOwnDocument = true,
                    IsStarred = backupDocumentMetadata.IsStarred,
                    OriginalLocation = item.IsFolder ? item.DriveItemId : importId,
                    ParentFolders = backupDocumentMetadata.ParentFolders ?? new List<string>(),
                    Title = backupDocumentMetadata.Title ?? string.Empty,
                    CloudStorageObjectReference = item.BlobReference ?? string.Empty,
                    CloudStorageOriginalLocation = importId,
                    StreamType = DocumentLocationType.CloudStorage,
                    FileBytes = new byte[0],
                    OriginalUriLocation = item.IsFolder ? string.Empty : this._storageService.GetCloudStorageContentUrl(item.BlobReference),
                    FolderNames = new List<string>(),
                    InheritedPermissionsDisabled = backupDocumentMetadata.InheritedPermissionsDisabled,
                };
            }
            catch (Exception ex)
            {
                throw new BackupRestoreException("Can't create document from null.", ex);
            }
        }

        /// <summary>
        /// Hashes source id, restore id and user id joined by underscores. For example "abc",
        /// restore "r1" and user "u" hash "abc_r1_u", so the same item in the same restore for the
        /// same user always gets the same id.
        /// </summary>
        private string GetId(string id)
        {
            return $"{id}_{this._configuration.BackupRestoreSettings.DocumentsRestoreId}_{this._userStatistics.UserId}".SHA1();
        }

        /// <summary>
        /// On retry runs the save is skipped and the mapping is always written; otherwise only a
        /// successful save is mapped. The optional title becomes the mapping's FolderPath, which
        /// SetFolderNames joins with the folder name.
        /// </summary>
        private void SaveAndMapDocument(InternalDocument document, string restoreFolderTitle = null)
        {
            Logger.Debug($"SaveAndMap {document.Id}");

            if (this.isRetryMigration || this.documentProcessor.SaveDocument(document, true))
            {
                this.itemMappingCache[document.OriginalLocation] = new BackupItemMapping
                {
                    AclChangedItemSpecific = document.AclChangedItemSpecific,
                    AclList = document.AclList,
                    Parent = document.ParentFolders?.FirstOrDefault(),
                    Id = document.Id,
                    FolderName = document.Title,
                    FolderPath = string.IsNullOrEmpty(restoreFolderTitle) ? string.Empty : restoreFolderTitle,
                };
                Logger.Debug($"SaveAndMap id = {document.Id}");
            }
        }

        /// <summary>
        /// Adds one path entry for a non-folder document. The default is the restore folder path. A
        /// mapped parent with FolderPath "Root &gt; Restore" and FolderName "Docs" gives "Root &gt;
        /// Restore &gt; Docs". Folders saved in ProcessDocument are mapped with an empty
        /// FolderPath, so their documents get the default unless the run is for a shared drive.
        /// </summary>
        private void SetFolderNames(InternalDocument document)
        {
            if (document == null || document.IsFolder)
            {
                return;
            }

            var parent = document.ParentFolders?.FirstOrDefault();
            var title = this.GetRestoreFolderPath();

            if (this.itemMappingCache.TryGetValue(parent, out var mappingItem))
            {
                if (!string.IsNullOrEmpty(mappingItem.FolderPath))
                {
                    title = mappingItem.FolderPath + " > " + mappingItem.FolderName;
                }
                else if (this.isFolderStatisticsOwnerEmail)
                {
                    title = mappingItem.FolderName ?? string.Empty;
                }
            }

            document.FolderNames.Add(title);
        }

        /// <summary>
        /// Builds the path once from currentDocument's first folder name and title. For example
        /// FolderNames ["Root"] and Title "Restore" give "Root &gt; Restore". If currentDocument
        /// has no folder names the result stays null or empty and is rebuilt on each call.
        /// </summary>
        private string GetRestoreFolderPath()
        {
            if (string.IsNullOrEmpty(this.restoreFolderPath))
            {
                this.restoreFolderPath = this.currentDocument?.FolderNames?.FirstOrDefault();

                if (!string.IsNullOrEmpty(this.restoreFolderPath) && this.currentDocument != null)
                {
                    this.restoreFolderPath += " > " + this.currentDocument?.Title;
                }
            }

            return this.restoreFolderPath;
        }

        /// <summary>
        /// Creates restore folders.
        /// </summary>
        private void CreateRestoreFolders()
        {
            // Joined into each restore folder id before hashing, so the folders are distinct per
            // restore and per user.
            var folderDate = $"{this._configuration.BackupRestoreSettings.DocumentsRestoreId}_{this._userStatistics.UserId}";

            // create root
            var rootDocument = this.GetRestoreDocument(
                GlobalConstants.RootFolderDriveItemId,
                GlobalConstants.BackupRestoreRootFolderPath,
                GlobalConstants.BackupRestoreRootFolderPath);
            this.SaveAndMapDocument(rootDocument);
            // Replaces any earlier list. The restore and top-level folder ids are appended below,
            // so only the root entry is guaranteed.
            this._configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics = new List<string> { rootDocument.Id };

            InternalDocument restoreFolderDocument = null;

            // The optional restore folder sits under the root and is titled with the identifier,
            // plus "_" and the source user name when one is set.
            if (!string.IsNullOrEmpty(this._configuration.BackupRestoreSettings.RestoreIdentifier))
            {
                var restoreFolderTitle = this._configuration.BackupRestoreSettings.RestoreIdentifier;

                if (!string.IsNullOrEmpty(this._configuration.BackupRestoreSettings.SourceUserName))
                {
                    restoreFolderTitle += "_" + this._configuration.BackupRestoreSettings.SourceUserName;
                }

                restoreFolderDocument = this.GetRestoreDocument($"{restoreFolderTitle}_{folderDate}".SHA1(), restoreFolderTitle, rootDocument.Id);
                restoreFolderDocument.FolderNames = [rootDocument.Title];
                this.SaveAndMapDocument(restoreFolderDocument, restoreFolderDocument.FolderNames.FirstOrDefault());
                this._configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Add(restoreFolderDocument.Id);
            }

            // The top-level folder goes under the restore folder when one was made, otherwise
            // under the root. Its path is either "root title > restore title" or the root title
            // alone.
            if (!string.IsNullOrEmpty(this._configuration.SharePointTopLevelFolder))
            {
                var parentId = string.IsNullOrEmpty(restoreFolderDocument?.Id) ? rootDocument.Id : restoreFolderDocument?.Id;
                var folderName = string.IsNullOrEmpty(restoreFolderDocument?.Id) ? rootDocument.Title : $"{rootDocument.Title} > {restoreFolderDocument.Title}";

                this.currentDocument = this.GetRestoreDocument($"{this._configuration.SharePointTopLevelFolder}_{folderDate}".SHA1(), this._configuration.SharePointTopLevelFolder, parentId);
                this.currentDocument.FolderNames = [folderName];
                this.SaveAndMapDocument(this.currentDocument, this.currentDocument.FolderNames.FirstOrDefault());
                this._configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Add(this.currentDocument.Id);
            }
            else
            {
                // Without a top-level folder, items fall back to the restore folder, or to the
                // root when no restore identifier is set.
                this.currentDocument = restoreFolderDocument ?? rootDocument;
            }

            // The setting is cleared on the shared configuration after use, so a later call with
            // this configuration creates no top-level folder.
            this._configuration.SharePointTopLevelFolder = string.Empty;
        }

        /// <summary>
        /// Builds an empty folder whose id is also its OriginalLocation, so it is cached under the
        /// same id that children list as their parent.
        /// </summary>
        private InternalDocument GetRestoreDocument(string id, string title, string parentId)
        {
            return new InternalDocument
            {
                Id = id,
                UserId = this._userStatistics.UserId,
                AclChangedItemSpecific = false,
                AclList = new List<AclItem>(),
                Description = string.Empty,
                Extension = string.Empty,
                FileName = title,
                FileSize = 0,
                SourceContentHash = string.Empty,
                IsFolder = true,
                IsGoogleDocument = true,
                IsOwnDomain = true,
                IsPresentation = false,
                IsRestricted = false,
                MimeType = string.Empty,
                OwnerEmail = this.folderOwnerEmail,
                IsOwnDocument = true,
                IsStarred = false,
                OriginalLocation = id,
                ParentFolders = new List<string> { parentId },
                Title = title,
                CloudStorageObjectReference = string.Empty,
                CloudStorageOriginalLocation = id,
                StreamType = DocumentLocationType.CloudStorage,
                FileBytes = new byte[0],
                OriginalUriLocation = string.Empty,
                FolderNames = new List<string>(),
            };
        }

        /// <summary>
        /// Creates a folder that takes over the document's parents and a copy of its ACL list with
        /// inherited permissions disabled, then moves the document inside it. The folder is mapped
        /// with the document's current path, so the recomputed name becomes "that path &gt;
        /// synthetic title".
        /// </summary>
        private void CreateSyntheticFolder(InternalDocument document, BackupDocumentItem item)
        {
            var syntheticId = SyntheticFolderHelper.BuildSyntheticFolderId(document.OriginalLocation);
            var syntheticTitle = SyntheticFolderHelper.BuildSyntheticFolderTitle(document.Title);

            Logger.Debug($"Create synthetic folder: ID={syntheticId}, ParentId={document.Id}");

            // Uses the path SetFolderNames just gave the document, or the restore folder path if
            // there is none.
            var currentDocumentPath = document.FolderNames?.FirstOrDefault() ?? this.GetRestoreFolderPath();
            var synthetic = new InternalDocument
            {
                Id = this.GetId(syntheticId),
                UserId = document.UserId,
                AclChangedItemSpecific = document.AclChangedItemSpecific,
                AclList = document.AclList?.ToList() ?? new List<AclItem>(),
                Description = string.Empty,
                Extension = string.Empty,
                FileName = syntheticTitle,
                FileSize = 0,
                SourceContentHash = string.Empty,
                IsFolder = true,
                IsGoogleDocument = document.IsGoogleDocument,
                IsOwnDomain = document.IsOwnDomain,
                MimeType = "application/vnd.google-apps.folder",
                OwnerEmail = document.OwnerEmail,
                IsOwnDocument = document.IsOwnDocument,
                OriginalLocation = syntheticId,
                ParentFolders = document.ParentFolders?.ToList() ?? new(),
                Title = syntheticTitle,
                CloudStorageObjectReference = string.Empty,
                CloudStorageOriginalLocation = syntheticId,
                StreamType = DocumentLocationType.CloudStorage,
                FileBytes = new byte[0],
                OriginalUriLocation = string.Empty,
                FolderNames = [currentDocumentPath],
                InheritedPermissionsDisabled = true,
            };

            this.SaveAndMapDocument(synthetic, currentDocumentPath);

            // Registered so statistics can skip this folder.
            this._configuration.SyntheticFoldersToSkipInStatistics.TryAdd(synthetic.Id, 0);

            // The synthetic folder is checked and stored folder ids are processed before the
            // document itself is saved.
            this.importMonitor.CheckImport(synthetic.Id, 0, this._userStatistics, MessageType.Folder);
            this.importMonitor.ProcessStoredIds(this._userStatistics, MessageType.Folder);

            // The document points at the folder's OriginalLocation, the key it is cached under,
            // not its hashed Id.
            document.ParentFolders = [synthetic.OriginalLocation];
            document.FolderNames.Clear();
            this.SetFolderNames(document);

            Logger.Debug($"Redirected {document.Id}: NewParentId={synthetic.OriginalLocation}, OriginalIdRef={syntheticId}");
        }

        /// <summary>
        /// Saves shared-drive members under the id "ExportName_ImportName". A null or empty list
        /// saves nothing, and any exception is logged as a warning without stopping the restore.
        /// </summary>
        private void DownloadTeamDrivePermissions(List<Core.RestoreBackup.Permission> teamDrivePermissions)
        {
            try
            {
                Logger.Trace($"Download team drive membership information");

                if (teamDrivePermissions?.Count > 0)
                {
                    var members = new InternalTeamDriveMembers(this._configuration, this._userConfiguration.ImportName)
                    {
                        Id = $"{this._userConfiguration.ExportName}_{this._userConfiguration.ImportName}",
                        Members = teamDrivePermissions.Select(x => new InternalTeamDriveMembers.Member
                        {
                            User = x.EmailAddress,
                            Role = x.Role,
                            Scope = x.Type
                        }).ToList(),
                    };

                    if (members.Save(false))
                    {
                        Logger.Trace($"Saved {teamDrivePermissions.Count} members");
                    }
                    else
                    {
                        Logger.Warn("Failed to save to json");
                    }
                }
                else
                {
                    Logger.Trace($"No members to save");
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to download team drive membership information");
            }
        }
    }
}
