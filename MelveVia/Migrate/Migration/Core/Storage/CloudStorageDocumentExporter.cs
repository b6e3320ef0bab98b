/*
 * Exports one user's documents, folders and shortcuts from cloud storage metadata (Azure, Google
 * Cloud or Amazon) into the migration pipeline. ProcessDocuments runs either a partial export over
 * a configured ID list or a full export that lists folder, document and shortcut prefixes. Both
 * paths hand each storage object to ProcessObject, which parses its metadata, drops duplicates,
 * applies filters and migration history, builds an InternalDocument and saves it. Folder batches
 * run one object at a time and file batches run in parallel, so the shared ID set and statistics
 * are guarded by locks. When permissions are applied, a per-run PermissionAnalyzer can disable
 * inheritance on folders or wrap a file in a synthetic folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using MelveVia.Migrate.Migration.Core.Storage.Export;
using MelveVia.Migrate.Migration.Core.Models;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageDocumentExporter : CloudStorageExporter
    {
        private readonly IImportMonitor _importMonitor;
        private readonly DocumentLocationType _documentLocationType;
        private readonly bool _isPartialMigration;
        private readonly IDestinationFolderProcessor _destinationFolderProcessor;
        /// <summary>
        /// Created at the start of ProcessDocuments only when IsApplyPermissions is set, and
        /// disposed in its finally block; ProcessObject reads it only under the same flag.
        /// </summary>
        private PermissionAnalyzer _permissionAnalyzer;
        /// <summary>
        /// Only importMonitor is checked for null; destinationFolderProcessor may be null because
        /// every use of it goes through the null-conditional operator.
        /// </summary>
        public CloudStorageDocumentExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, ICloudStorageService storageService, IImportMonitor importMonitor, IDestinationFolderProcessor destinationFolderProcessor) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Documents)
        {
            MelveVia.Migrate.Common.ThrowIf.Argument.IsNull(importMonitor, el.azs(266210966));
            _destinationFolderProcessor = destinationFolderProcessor;
            _importMonitor = importMonitor;
            // Any platform not matched below, including unknown values, falls back to
            // GoogleStorage as the location type stamped onto each exported document.
            switch (_configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.AzureStorage:
                    _documentLocationType = DocumentLocationType.AzureStorage;
                    break;
                case MigrationPlatformExport.GoogleCloudStorage:
                    _documentLocationType = DocumentLocationType.GoogleStorage;
                    break;
                case MigrationPlatformExport.AmazonStorage:
                    _documentLocationType = DocumentLocationType.AmazonStorage;
                    break;
                default:
                    _documentLocationType = DocumentLocationType.GoogleStorage;
                    break;
            }
            _isPartialMigration = _configuration.IsPartialMigration;
        }
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(el.azs(266210954));
        /// <summary>
        /// Entry point for one export run; the partial or full path is chosen once from the
        /// configuration read in the constructor.
        /// </summary>
        public void ProcessDocuments()
        {
            try
            {
                if (_configuration.IsApplyPermissions)
                {
                    _permissionAnalyzer = new PermissionAnalyzer(_configuration, _userStatistics.UserId);
                }
                // A fresh set per run, so IDs from an earlier call never suppress documents in
                // this one.
                _exportedIds = new MelveVia.Migrate.Common.HybridSet<string>(false);
                if (_isPartialMigration)
                {
                    ProcessPartialMigration();
                }
                else
                {
                    ProcessAllDocuments();
                }
            }
            catch (Exception ex)
            {
                // When a stop has been requested the error is not logged, but it is still rethrown
                // to the caller.
                if (!Controller.Stop)
                {
                    Logger.Error(ex, el.azs(266210921));
                }
                throw;
            }
            finally
            {
                // Runs after success or failure, releasing the per-run ID set and the analyzer if
                // one was created.
                _exportedIds.Clear();
                _permissionAnalyzer?.Dispose();
            }
        }
        private void ProcessPartialMigration()
        {
            // A null or empty ID list only logs a warning; no top-level folder is created in that
            // case.
            if ((_configuration.PartialMigrationDocumentIds?.Count ?? 0) == 0)
            {
                Logger.Warn(el.azs(266210835));
                return;
            }
            Logger.Info(el.azs(266210808), _configuration.PartialMigrationDocumentIds.Count);
            // The top-level folder is set up before any object is processed, and stored IDs are
            // flushed afterwards, folders first and then documents.
            FolderUtils.ProcessTopLevelFolder(_configuration, _importMonitor, _userStatistics, _userConfiguration, _documentLocationType);
            _storageService.PartialMigration(_configuration.PartialMigrationDocumentIds, ProcessObject, HandlePartialMigrationError);
            _importMonitor.ProcessStoredIds(_userStatistics, MessageType.DocumentFolder);
            _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Document);
        }
        /// <summary>
        /// Failure callback for partial migration: it counts the failure and saves an error result
        /// for the document ID, and any exception raised while recording is logged rather than
        /// thrown out of the callback.
        /// </summary>
        private void HandlePartialMigrationError(Exception exception, string documentId)
        {
            try
            {
                ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, documentId, _userStatistics.UserId, MessageType.Document);
                lock (_statisticsLock)
                {
                    _userStatistics.DocumentExportFailure++;
                }
                ItemExporterBase.SaveItemError(itemResult, null, MessageType.Document, exception);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, el.azs(266210709), documentId);
            }
        }
        private void ProcessAllDocuments()
        {
            // Prefixes are built without a date range, so only the first prefix of each list is
            // used to test whether any items exist; First throws if a list comes back empty.
            List<string> folderPrefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.Folder);
            List<string> prefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.Doc);
            List<string> shortcutPrefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.Shortcut);
            bool hasFolders = _storageService.HasItems(folderPrefixes.First());
            bool hasDocuments = _storageService.HasItems(prefixes.First());
            bool hasShortcuts = _storageService.HasItems(shortcutPrefixes.First());
            // Folders are listed and their stored IDs processed before any documents or shortcuts;
            // if no kind has items, only a warning is logged.
            if (hasFolders || hasDocuments || hasShortcuts)
            {
                FolderUtils.ProcessTopLevelFolder(_configuration, _importMonitor, _userStatistics, _userConfiguration, _documentLocationType);
                if (hasFolders)
                {
                    _userStatistics.UpdateStatus(el.azs(266210614), MigrationState.InProgress);
                    _storageService.ListObjects(folderPrefixes.First(), ProcessObjects);
                    _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.DocumentFolder);
                }
                if (hasDocuments)
                {
                    ProcessFiles(StorageFileObjectType.Doc);
                }
                if (hasShortcuts)
                {
                    ProcessFiles(StorageFileObjectType.Shortcut);
                }
            }
            else
            {
                Logger.Warn(el.azs(266210607), _exportUserId);
            }
        }
        private void ProcessFiles(StorageFileObjectType fileObjectType)
        {
            _userStatistics.UpdateStatus(el.azs(266210531) + fileObjectType.GetDescription() + el.azs(266210513), MigrationState.InProgress);
            // Unlike the existence check, file prefixes here take the configured DocumentsFromDate
            // and DocumentsToDate, and stored document IDs are flushed after each prefix is
            // listed.
            foreach (string item in _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, _configuration.DocumentsFromDate, _configuration.DocumentsToDate, fileObjectType))
            {
                _storageService.ListObjects(item, ProcessObjects);
                _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.Document);
            }
        }
        /// <summary>
        /// The whole batch is classed by its first object: if that one is a folder, every object
        /// runs sequentially in listing order; otherwise the batch runs in parallel. For example,
        /// 500 documents with a thread count of 8 give at most 8 concurrent ProcessObject calls.
        /// </summary>
        private void ProcessObjects(List<InternalCloudStorageObject> objects)
        {
            if (objects.Count == 0)
            {
                return;
            }
            if (IsFolderObject(objects[0]))
            {
                {
                    foreach (InternalCloudStorageObject item in objects)
                    {
                        ProcessObject(item);
                    }
                    return;
                }
            }
            // Per ParallelOptions, a thread count of -1 means no limit and 0 makes the setter
            // throw.
            ParallelOptions parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = _configuration.BackupExportThreadCount
            };
            Parallel.ForEach(objects, parallelOptions, ProcessObject);
        }
        private static bool IsFolderObject(InternalCloudStorageObject storageObject)
        {
            // A missing or unparsable flag counts as not a folder.
            return bool.TryParse(storageObject.GetMetadata(el.azs(266210521)), out bool isFolder) && isFolder;
        }
        private void ProcessObject(InternalCloudStorageObject storageObject)
        {
            // Throwing rather than returning ends the whole listing, not just this object; under
            // Parallel.ForEach the exception reaches the caller wrapped in an AggregateException.
            if (Controller.Stop)
            {
                throw new MelveVia.Migrate.Common.CoreExportException(el.azs(266213582));
            }
            Logger.Debug(el.azs(266210511), storageObject.Id);
            // This value is used both for the skip check and as MimeType in the filter model
            // below.
            string metadata = storageObject.GetMetadata(el.azs(266210454));
            if (ShouldSkipDocument(storageObject.Id, metadata))
            {
                return;
            }
            // The export user suffix is trimmed from the end of the original ID before the
            // document ID is built.
            string id = storageObject.OriginalId.TrimFromEnd(_exportUserIdSuffix);
            // These parses sit outside the try block, so missing or malformed date, folder or size
            // metadata throws to the caller instead of being saved as an item failure.
            DateTime created = DateTime.Parse(storageObject.GetMetadata(el.azs(266210436)));
            DateTime lastModified = DateTime.Parse(storageObject.GetMetadata(el.azs(266210425)));
            string extension = storageObject.GetMetadata(el.azs(266210391));
            bool isFolder = bool.Parse(storageObject.GetMetadata(el.azs(266210521)));
            string title = storageObject.GetMetadata(el.azs(266210378));
            long fileSize = long.Parse(storageObject.GetMetadata(el.azs(266210360)));
            string hash = storageObject.GetHash();
            string documentId = BuildIdWithUserId(id);
            // The ID is claimed before filtering and history checks, so a later object with the
            // same ID is skipped even if this one is filtered out or fails; the lock makes the
            // first parallel caller the only one to proceed.
            lock (_exportedIdsLock)
            {
                if (!_exportedIds.Add(documentId))
                {
                    Logger.Debug(el.azs(266210350), title, documentId);
                    return;
                }
            }
            // A document rejected by the filter rules returns without saving any result for it.
            if (!DocumentFilter.CheckDocumentRules(_configuration, new DocumentFilterModel
            {
                MessageId = documentId,
                UserId = _importUserId,
                Created = created,
                Extension = extension,
                IsFolder = isFolder,
                LastModified = lastModified,
                MimeType = metadata,
                Title = title
            }))
            {
                return;
            }
            // When history shows the document was already migrated, the item is recorded as
            // already migrated and skipped unless forceRemigration was set, in which case the
            // flag reaches the saved document.
            bool forceRemigration = false;
            // Folders never consult migration history; for files, the stored source hash is
            // compared with the current hash and size to decide on forced remigration.
            if (!isFolder && DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _importUserId, documentId, out string originalSourceContentHash))
            {
                if (FileUtils.ForceRemigration(_configuration, documentId, originalSourceContentHash, hash, fileSize))
                {
                    Logger.Debug(el.azs(266210257), documentId, hash, originalSourceContentHash);
                    forceRemigration = true;
                }
                else
                {
                    Logger.Debug(el.azs(266210202), documentId);
                    lock (_statisticsLock)
                    {
                        ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, documentId, _importUserId, MessageType.Document, true, true, el.azs(266285359));
                    }
                    return;
                }
            }
            // Errors while loading and preparing the document are saved as a failure result with
            // the folder flag, and the object is then skipped.
            InternalDocument internalDocument = null;
            try
            {
                internalDocument = GetObjectFromMetadata<InternalDocument>(storageObject.Id);
                if (internalDocument == null)
                {
                    Logger.Warn(el.azs(266210136), storageObject.Url);
                    return;
                }
                // Without permission export, the ACL list is emptied so no permissions are carried
                // to the saved document.
                if (!_configuration.IsApplyPermissions)
                {
                    internalDocument.AclList = new List<AclItem>();
                }
                internalDocument.FolderNames = InternalDocument.SetFolderNames(_configuration, internalDocument.FolderNames, _userConfiguration);
                InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, internalDocument.ParentFolders, _userConfiguration);
                _destinationFolderProcessor?.ProcessFolderPath(internalDocument.StreamType, !internalDocument.IsFolder);
                _destinationFolderProcessor?.SetParentFolder(internalDocument);
                // FileBytes is set to an empty array; the content location is carried by
                // OriginalUriLocation and CloudStorageObjectReference below.
                internalDocument.FileBytes = new byte[0];
                SetDocumentLocationProperties(internalDocument);
                internalDocument.ForceRemigration = forceRemigration;
                internalDocument.OriginalUriLocation = _storageService.GetCloudStorageContentUrl(storageObject.GetRefObjectName());
                internalDocument.CloudStorageObjectReference = storageObject.GetRefObjectName();
                ReplaceDomainAddresses(internalDocument);
                // A document without parents gets a single default parent entry, so ParentFolders
                // is non-empty from here on.
                if (!internalDocument.ParentFolders.Any())
                {
                    internalDocument.ParentFolders = new List<string>
                    {
                        el.azs(266289218)
                    };
                }
            }
            catch (Exception ex)
            {
                lock (_statisticsLock)
                {
                    ItemResult.SaveDocumentExportResult(_configuration, _userStatistics, documentId, _importUserId, el.azs(266210063), ex, ItemResult.RESULT_FAILURE, null, isFolder);
                }
                return;
            }
            // The permission analysis takes the first parent as the target: a folder that needs
            // transformation has inherited permissions disabled, and a file that needs it is moved
            // under a new synthetic folder before saving.
            if (_configuration.IsApplyPermissions && internalDocument != null)
            {
                string to = internalDocument.ParentFolders?.FirstOrDefault();
                TransformationAnalysis permissionAnalysis = _permissionAnalyzer.AnalyzeItem(internalDocument, to);
                if (internalDocument.IsFolder)
                {
                    if (permissionAnalysis.RequiresTransformation)
                    {
                        internalDocument.InheritedPermissionsDisabled = true;
                        Logger.Debug(el.azs(266210029), internalDocument.Id, permissionAnalysis.Reason);
                    }
                }
                else if (permissionAnalysis.RequiresTransformation)
                {
                    CreateSyntheticFolder(internalDocument, storageObject);
                }
            }
            using CloudStorageItemExporter cloudStorageItemExporter = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, documentId, isFolder ? MessageType.DocumentFolder : MessageType.Document);
            cloudStorageItemExporter.SaveDocument(internalDocument, _importMonitor);
        }
        private void ReplaceDomainAddresses(InternalDocument document)
        {
            // The owner address goes through domain replacement whenever it is non-empty,
            // regardless of the ReplaceDomainAddresses setting.
            if (!string.IsNullOrEmpty(document.OwnerEmail))
            {
                string replaced = document.OwnerEmail;
                DomainReplacer.ReplaceDomainAddreses(ref replaced, DomainReplacementType.Document, _configuration);
                document.OwnerEmail = replaced;
            }
            if (!_configuration.ReplaceDomainAddresses)
            {
                return;
            }
            // ACL users are rewritten only when ReplaceDomainAddresses is set, and each entry's
            // PermissionId is cleared at the same time.
            foreach (AclItem acl in document.AclList)
            {
                string replaced2 = acl.User;
                DomainReplacer.ReplaceDomainAddreses(ref replaced2, DomainReplacementType.Document, _configuration);
                acl.User = replaced2;
                acl.PermissionId = null;
            }
        }
        private bool ShouldSkipDocument(string id, string mimeType)
        {
            bool result = false;
            // Skipping applies only to partial migrations of a deprovisioning restore or restore
            // backup, and only when the metadata equals one specific value.
            if (_isPartialMigration && (_configuration.IsDeprovisioningRestore || _configuration.IsDeprovisioningRestoreBackup) && mimeType == el.azs(266302787))
            {
                Logger.Warn(el.azs(266209944), id);
                result = true;
            }
            return result;
        }
        private void CreateSyntheticFolder(InternalDocument document, InternalCloudStorageObject storageObject)
        {
            // The folder ID comes from the document's OriginalLocation, or its Id when that is
            // null, so the same document always yields the same synthetic folder ID.
            string syntheticFolderId = SyntheticFolderHelper.BuildSyntheticFolderId(document.OriginalLocation ?? document.Id);
            string title = SyntheticFolderHelper.BuildSyntheticFolderTitle(document.Title);
            string syntheticDocumentId = BuildIdWithUserId(syntheticFolderId);
            Logger.Debug(el.azs(266209832), syntheticFolderId, document.Id);
            // The folder copies the document's ACL, parent and folder-name lists with ToList, so
            // changing the document's lists afterwards leaves the folder's copies untouched.
            InternalDocument syntheticFolder = new InternalDocument(_configuration, _importUserId)
            {
                Id = syntheticDocumentId,
                UserId = document.UserId,
                AclChangedItemSpecific = document.AclChangedItemSpecific,
                AclList = (document.AclList?.ToList() ?? new List<AclItem>()),
                Description = string.Empty,
                Extension = string.Empty,
                FileName = title,
                FileSize = 0L,
                SourceContentHash = string.Empty,
                IsFolder = true,
                IsGoogleDocument = document.IsGoogleDocument,
                IsOwnDomain = document.IsOwnDomain,
                MimeType = el.azs(266209753),
                OwnerEmail = document.OwnerEmail,
                IsOwnDocument = document.IsOwnDocument,
                OriginalLocation = syntheticFolderId,
                ParentFolders = (document.ParentFolders?.ToList() ?? new List<string>()),
                Title = title,
                CloudStorageObjectReference = string.Empty,
                CloudStorageOriginalLocation = syntheticFolderId,
                StreamType = document.StreamType,
                FileBytes = new byte[0],
                OriginalUriLocation = string.Empty,
                FolderNames = (document.FolderNames?.ToList() ?? new List<string>()),
                InheritedPermissionsDisabled = true
            };
            // The folder is saved directly rather than through CloudStorageItemExporter and is
            // flagged so statistics skip it; TryAdd leaves an existing entry in place without
            // throwing.
            syntheticFolder.Save();
            _configuration.SyntheticFoldersToSkipInStatistics.TryAdd(syntheticDocumentId, 0);
            // The folder is registered with size 0 and folder IDs are flushed right away, so the
            // folder is processed before the document that is moved into it.
            _importMonitor.CheckImport(syntheticDocumentId, 0L, _userStatistics, MessageType.DocumentFolder);
            _importMonitor.ProcessStoredIds(_userStatistics, MessageType.DocumentFolder);
            // The document is moved under the synthetic folder, replacing all of its previous
            // parents.
            document.ParentFolders = new List<string>
            {
                syntheticFolder.OriginalLocation
            };
            // The new folder path is the document's first folder name joined to the synthetic
            // title by a separator, or the title alone when there is no first name; for example,
            // the folder names Projects and Archive with title T become a single entry of
            // Projects, separator, T.
            string parentFolderName = document.FolderNames?.FirstOrDefault() ?? string.Empty;
            List<string> folderNames;
            if (!string.IsNullOrEmpty(parentFolderName))
            {
                folderNames = new List<string>
                {
                    parentFolderName + el.azs(266274312) + title
                };
            }
            else
            {
                List<string> titleOnly = new List<string>();
                titleOnly.Add(title);
                folderNames = titleOnly;
            }
            document.FolderNames = folderNames;
            Logger.Debug(el.azs(266209702), document.Id, syntheticFolderId);
        }
    }
}
