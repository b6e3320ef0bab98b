/*
 * Prepares restored backup documents for import and records each one's outcome.
 * SetPermissionsAndFolderNames walks every folder mapping. For each mapping it first merges
 * inherited ACL entries into the item through FixDocumentPermissions. It then loads the stored
 * document, copies in the merged ACL and the folder path rebuilt by ReconstructFolderPath, and
 * saves it. Finally it hands the document to ProcessDocument, which checks it against the import
 * monitor and bumps a success counter. Counters and failure records are updated under one shared
 * lock, so concurrent callers of the Process and Save methods do not interleave their statistics
 * writes.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage.Export;
using NLog;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    public sealed class BackupRestoreDocumentProcessor : IBackupRestoreDocumentProcessor
    {
        private readonly Core.Configuration _configuration;
        private readonly IDbAccess _dbAccess;
        private readonly IImportMonitor _importMonitor;
        private readonly IUserStatistics _userStatistics;
        private readonly string _userId;
        private readonly object _statisticsLock = new();
        private static readonly Logger s_logger = LogManager.GetLogger(nameof(BackupRestoreDocumentProcessor));

        public BackupRestoreDocumentProcessor(
            IDbAccessCreator dbAccessCreator,
            IImportMonitor importMonitor,
            IUserStatistics userStatistics,
            Core.Configuration configuration,
            string userId)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _userStatistics = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));
            ThrowIf.Argument.IsNull(dbAccessCreator, nameof(dbAccessCreator));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            _userId = userId;
            // The store is bound to InternalDocument and to this user, and every later Load and
            // Save goes through this one instance.
            _dbAccess = dbAccessCreator.Create(configuration, typeof(InternalDocument), userId, true, false);
        }

        public void SetPermissionsAndFolderNames(IDictionary<string, BackupItemMapping> foldersMapping, InternalDocument rootFolder, PermissionAnalyzer permissionAnalyzer = null)
        {
            ThrowIf.Argument.IsNull(foldersMapping);

            HashSet<string> processedIds = [];
            // The loop runs over a list copy of the values, not over the dictionary itself, while
            // each item's ACL list is changed in place.
            foreach (BackupItemMapping item in foldersMapping.Select(g => g.Value).ToList())
            {
                // The set guards one ancestor walk against cycles, so it is emptied before each
                // walk; otherwise ancestors seen for an earlier item would cut later walks short.
                processedIds.Clear();
                FixDocumentPermissions(foldersMapping, item, item.Parent, processedIds);

                InternalDocument internalDocument = new();
                // A mapping with no stored document is skipped here, although its ACL in the
                // mapping was already changed by the call above.
                if (_dbAccess.Load(internalDocument, item.Id))
                {
                    internalDocument.AclList = item.AclList;
                    // The parent falls back from the item's own parent, to the root folder id, to
                    // empty. An empty parent makes ReconstructFolderPath return an empty path at
                    // once.
                    string parent = item.Parent ?? rootFolder?.Id ?? string.Empty;
                    processedIds.Clear();
                    // Ids in the skip list get no folder path and no FolderNames entry, and
                    // ProcessDocument also leaves them out of the counters.
                    if (_configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Contains(item.Id) != true)
                    {
                        item.FolderPath = ReconstructFolderPath(foldersMapping, item, parent, processedIds, string.Empty, rootFolder);
                        internalDocument.FolderNames.Add(item.FolderPath);
                    }
                    if (permissionAnalyzer != null)
                    {
                        var analysis = permissionAnalyzer.AnalyzeItem(internalDocument, item.Parent);
                        if (analysis.RequiresTransformation)
                        {
                            internalDocument.InheritedPermissionsDisabled = true;
                            s_logger.Debug("Disabled inherited permissions for {ItemId}: {Reason}", internalDocument.Id, analysis.Reason);
                        }
                    }
                    _dbAccess.Save(internalDocument, allowUpdate: true);
                    ProcessDocument(internalDocument);
                }
            }
        }

        /// <summary>
        /// Builds the path by prepending "/Name" for each ancestor found in the mapping. The walk
        /// ends at an empty parent, a repeated id, or an id missing from the mapping; only the last
        /// case adds the root prefix. Example: parent A is "Docs", A's parent B is "Team/", and B's
        /// parent is absent. With a root whose FolderNames start with "My Drive" and whose Title is
        /// "Backup", the path goes "" to "/Docs" to "/Team/Docs" to "My Drive/Backup/Team/Docs".
        /// Without a root it stays "/Team/Docs".
        /// </summary>
        private string ReconstructFolderPath(
            IDictionary<string, BackupItemMapping> foldersMapping,
            BackupItemMapping startItem,
            string parentId,
            HashSet<string> processedIds,
            string path,
            InternalDocument rootFolder)
        {
            if (string.IsNullOrEmpty(parentId) || processedIds.Contains(parentId))
            {
                return path;
            }
            if (foldersMapping.TryGetValue(parentId, out var parentItem))
            {
                processedIds.Add(parentId);
                // Add to the beginning of the path
                if (!string.IsNullOrEmpty(parentItem.FolderName))
                {
                    // TrimEnd stops a folder name that already ends in '/' from giving a double
                    // slash.
                    path = path.Insert(0, $"/{parentItem.FolderName.TrimEnd('/')}");
                }
                return ReconstructFolderPath(foldersMapping, startItem, parentItem.Parent, processedIds, path, rootFolder);
            }
            else if (rootFolder != null)
            {
                // If the root has no FolderNames, the prefix "/Backup" trims to "Backup"; the
                // outer Trim then drops the leading slash left by the first prepended segment.
                path = path.Insert(0, $"{rootFolder.FolderNames?.FirstOrDefault()}/{rootFolder.Title}".Trim('/')).Trim('/');
            }
            return path;
        }

        // There can be situation where the parent of an item has the same permissions as the item itself
        public void FixDocumentPermissions(IDictionary<string, BackupItemMapping> foldersMapping, BackupItemMapping item, string parentId, HashSet<string> processedIds)
        {
            ThrowIf.Argument.IsNull(foldersMapping);
            // Merging stops when the item carries its own ACL change, has no parent, or reaches an
            // ancestor already visited. In each of these cases the reader entries are removed
            // instead.
            if (item.AclChangedItemSpecific || string.IsNullOrEmpty(parentId) || processedIds.Contains(parentId))
            {
                ClearPermissions(item);
                return;
            }

            // The item's AclList is read through Find here, so it must be non-null once a parent
            // with an ACL is found.
            if (foldersMapping.TryGetValue(parentId, out BackupItemMapping parentItem) && parentItem.AclList != null)
            {
                processedIds.Add(parentId);
                foreach (var aclItem in parentItem.AclList)
                {
                    // A user already in the list keeps its existing entry, so the item's own entry
                    // wins over the parent's and a nearer ancestor wins over a farther one. User
                    // names are matched with exact, culture-invariant comparison.
                    if (item.AclList.Find(a => string.Compare(a.User, aclItem.User, StringComparison.InvariantCulture) == 0) == null)
                    {
                        item.AclList.Add(aclItem);
                    }
                }
                FixDocumentPermissions(foldersMapping, item, parentItem.Parent, processedIds);
            }
            else
            {
                ClearPermissions(item);
            }
        }

        public bool SaveDocument(InternalDocument document, bool allowUpdate)
        {
            return _dbAccess.Save(document, allowUpdate);
        }

        public void ProcessDocument(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document);

            s_logger.Trace("Processing document: {Document}", document);
            try
            {
                // The 0 passed here is the same for documents and folders; only the message type
                // changes with IsFolder.
                _importMonitor.CheckImport(document.Id, 0, _userStatistics, document.IsFolder ? MessageType.FolderDocument : MessageType.Document);
                if (_configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Contains(document.Id) != true)
                {
                    lock (_statisticsLock)
                    {
                        if (document.IsFolder) _userStatistics.DocumentFolderExportSuccess++;
                        else _userStatistics.DocumentExportSuccess++;
                    }
                }
                s_logger.Trace("Done processing document: {DocumentId}", document.Id);
            }
            catch (Exception ex)
            {
                SaveDocumentItemError(document.Id, ex.Message, ex, document.FailedItemRetry);
                s_logger.Warn(ex, "Error processing document: {DocumentId}", document.Id);
            }
        }

        public void ProcessChatAttachment(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document);

            s_logger.Trace("Processing document: {Document}", document);
            try
            {
                _importMonitor.CheckImport(document.Id, 0, _userStatistics, MessageType.GoogleChatAttachment);
                // Chat attachments have no skip list and are always counted once CheckImport
                // returns.
                lock (_statisticsLock)
                {
                    _userStatistics.ChatAttachmentExportSuccess++;
                }
                s_logger.Trace("Done processing chat attachment: {DocumentId}", document.Id);
            }
            catch (Exception ex)
            {
                SaveChatAttachmentItemError(document.Id, ex.Message, ex, document.FailedItemRetry);
                s_logger.Warn(ex, "Error processing chat attachment: {DocumentId}", document.Id);
            }
        }

        public void SaveDocumentItemError(string id, string details, Exception ex, FailedItemRetry failedItemRetry = null)
        {
            // Uses the same lock as the counters, so a failure record and a counter update never
            // run at the same time.
            lock (_statisticsLock)
            {
                ItemResult.SaveDocumentExportResult(_configuration, _userStatistics, id, _userId, details, ex, ItemResult.RESULT_FAILURE, failedItemRetry);
            }
        }

        public void SaveChatAttachmentItemError(string id, string details, Exception ex, FailedItemRetry failedItemRetry = null)
        {
            lock (_statisticsLock)
            {
                ItemResult.SaveChatAttachmentExportResult(_configuration, _userStatistics, id, _userId, details, ex, ItemResult.RESULT_FAILURE, failedItemRetry);
            }
        }

        /// <summary>
        /// Removes every entry whose role is "reader", ignoring case, including entries just
        /// inherited. For example [a: writer, b: Reader] becomes [a: writer]. A null item or a null
        /// list is left alone.
        /// </summary>
        private static void ClearPermissions(BackupItemMapping item)
        {
            if (item != null && item.AclList != null)
            {
                item.AclList.RemoveAll(a => string.Compare(a.Role, "reader", StringComparison.InvariantCultureIgnoreCase) == 0);
            }
        }
    }
}
