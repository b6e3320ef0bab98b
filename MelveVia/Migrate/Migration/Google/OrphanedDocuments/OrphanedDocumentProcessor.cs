/*
 * Detects documents and folders whose parents are orphaned and re-homes them under a per-user
 * "Orphaned Documents" folder. CheckAndProcessPossibleOrphanedDocument decides orphan status from
 * a map of orphaned folders keyed by folder id. HandleOrphanedDocument then rewrites the
 * document's ParentFolders and FolderNames, pointing them either at the orphaned root or at a
 * rebuilt path of reachable ancestors. The root folder is created lazily by
 * EnsureOrphanedRootFolderCreated the first time an orphan is handled, guarded by a lock and a
 * shared flag that callers can also set. Names and ids derived from configuration are computed
 * once and cached in fields.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Google.OrphanedDocuments {
    public class OrphanedDocumentProcessor : IOrphanedDocumentProcessor {
        /// <summary>
        /// Lazy caches: a null or empty value means "not computed yet", so each getter recomputes
        /// only until it has stored a non-empty value.
        /// </summary>
        private string _orphanedFolderId;
        private string _orphanedFolderName;
        private string _topLevelFolderName;
        /// <summary>
        /// Shared creation flag. It is read without the lock in HandleOrphanedDocument and
        /// rechecked under _creationLock. It stays false after a failed save, so the next orphan
        /// retries creation.
        /// </summary>
        private bool _orphanedRootFolderIsCreated;
        private readonly object _creationLock = new object();

        private string _topLevelFolderId;

        private readonly Configuration _configuration;
        private readonly UserConfiguration _user;
        private readonly IImportMonitor _importMonitor;
        private readonly string _userId;
        private readonly IUserStatistics _statistics;
        private readonly IDbAccess _dbAccessInternalDocument;
        private readonly IDbAccess _dbAccessItemResultExport;

        public OrphanedDocumentProcessor(Configuration configuration, UserConfiguration user,
            IImportMonitor importMonitor, IUserStatistics statistics, string userId, IDbAccess dbAccessInternalDocument,
            IDbAccess dbAccessItemResultExport) {
            // userId must be non-empty because it builds the orphaned root folder id and is
            // stamped on every record this class saves.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));

            _userId = userId;
            _dbAccessInternalDocument = dbAccessInternalDocument ?? throw new ArgumentNullException(nameof(dbAccessInternalDocument));
            _dbAccessItemResultExport = dbAccessItemResultExport ?? throw new ArgumentNullException(nameof(dbAccessItemResultExport));
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(OrphanedDocumentProcessor));

        /// <summary>
        /// A folder is orphaned when its own id (OriginalLocation) is a key of
        /// orphanedFoldersStructure. A file is orphaned when every parent is such a key, or when
        /// DocumentOrphanedUtils.CheckIsDocumentOrphaned says so for its parents and
        /// availableParentFolderIds. Only orphans have their location rewritten.
        /// </summary>
        public void CheckAndProcessPossibleOrphanedDocument(InternalDocument document, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure,
            IContains<string> availableParentFolderIds, bool importOrphanRootFolderOnCreation) {
            ThrowIf.Argument.IsNull(document, nameof(document));
            ThrowIf.Argument.IsNull(orphanedFoldersStructure, nameof(orphanedFoldersStructure));
            ThrowIf.Argument.IsNull(availableParentFolderIds, nameof(availableParentFolderIds));

            if (document.IsFolder) {
                // A null OriginalLocation is looked up as the empty string, so it matches only if
                // the map holds an empty key.
                document.IsOrphaned = orphanedFoldersStructure.Keys.Contains(document.OriginalLocation ?? string.Empty);
            }
            else {
                // All over an empty ParentFolders list is true, so a file with no parents counts
                // as orphaned here.
                var isFolderOrphaned = document.ParentFolders.All(x => orphanedFoldersStructure.Keys.Contains(x));

                document.IsOrphaned = isFolderOrphaned ||
                                      DocumentOrphanedUtils.CheckIsDocumentOrphaned(availableParentFolderIds, document.ParentFolders);
            }

            if (document.IsOrphaned) {
                Logger.Trace("Processing orphaned document {Id}", document.Id);
                HandleOrphanedDocument(document, orphanedFoldersStructure, importOrphanRootFolderOnCreation);
            }
        }

        /// <summary>
        /// Lets the caller mark the root folder as already present, which skips creation, or reset
        /// the flag so the next orphan triggers creation again. This write does not take
        /// _creationLock.
        /// </summary>
        public void SetIsOrphanedRootFolderCreated(bool isCreated) {
            _orphanedRootFolderIsCreated = isCreated;
        }

        #region Helper Methods

        /// <summary>
        /// Items whose parent lies outside the orphaned map go straight under the orphaned root.
        /// Otherwise FolderNames gets the rebuilt ancestor path, and ParentFolders gets the first
        /// parent if it belongs to the authenticated user, else the root.
        /// </summary>
        private void HandleOrphanedDocument(InternalDocument document, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure,
            bool importOrphanedRootFolderOnCreation) {
            // Unlocked fast-path check. EnsureOrphanedRootFolderCreated repeats it under the lock,
            // so concurrent callers create the root only once.
            if (!_orphanedRootFolderIsCreated)
                EnsureOrphanedRootFolderCreated(importOrphanedRootFolderOnCreation);

            // Null or empty ParentFolders yields null here, which the folder branch treats as "no
            // parent".
            var parentFolderId = document.ParentFolders?.FirstOrDefault();

            if (document.IsFolder) {
                if (string.IsNullOrEmpty(parentFolderId) || !orphanedFoldersStructure.Keys.Contains(parentFolderId)) {
                    // This literal matches the OriginalLocation given to the root folder document
                    // in EnsureOrphanedRootFolderCreated, not its generated Id.
                    document.ParentFolders = new List<string> { "orphaned_folder_id" };
                    document.FolderNames = new List<string> { GetOrphanFolderFolderName() };
                    return;
                }

                // For a folder, the path is resolved from its own OriginalLocation entry, starting
                // at that entry's ParentId, so the folder's own name is not part of the path.
                document.FolderNames = new List<string> { GetOrphanedFolderHierarchy(document.IsFolder,
                    document.OriginalLocation, orphanedFoldersStructure) };

                document.ParentFolders = new List<string> { GetOrphanedParentFolder(parentFolderId, orphanedFoldersStructure) };
                return;
            }

            // True when none of the parents is in the map, including an empty list. When at least
            // one is, only the first parent is used below, for both the path and the new parent.
            var isFolderParentOrphaned = document.ParentFolders.All(x => !orphanedFoldersStructure.Keys.Contains(x));

            if (isFolderParentOrphaned) {
                document.ParentFolders = new List<string> { "orphaned_folder_id" };
                document.FolderNames = new List<string> { GetOrphanFolderFolderName() };
                return;
            }

            document.FolderNames = new List<string> {
                GetOrphanedFolderHierarchy(document.IsFolder, parentFolderId, orphanedFoldersStructure)
            };

            document.ParentFolders = new List<string> { GetOrphanedParentFolder(parentFolderId, orphanedFoldersStructure) };
        }

        /// <summary>
        /// Keeps parentId only when it is a map entry flagged IsAuthenticatedUser. A null, unknown
        /// or foreign parent falls back to the orphaned root.
        /// </summary>
        private string GetOrphanedParentFolder(string parentId, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure) {
            var availableParent = string.Empty;

            if (!string.IsNullOrEmpty(parentId) && orphanedFoldersStructure.TryGetValue(parentId, out var orphanedData) &&
                orphanedData.IsAuthenticatedUser) {
                availableParent = parentId;
            }

            if (string.IsNullOrEmpty(availableParent)) {
                // no available parent found -> fallback to the orphaned root folder
                availableParent = "orphaned_folder_id";
            }

            return availableParent;
        }

        /// <summary>
        /// Builds a slash-separated path: ancestors from ResolveHierarchyRecursively, then the
        /// orphaned root, then the optional top-level folder, each tagged with an order value.
        /// Example: folders B (parent A) and A (parent X, not in the map) with a top-level folder
        /// "T" give A=0, B... entries ("B",0), ("A",1), ("Orphaned Documents",2), ("T",3), returned
        /// as "T/Orphaned Documents/A/B".
        /// </summary>
        private string GetOrphanedFolderHierarchy(bool isFolder, string folderIds, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure) {
            var folderHierarchy = new Dictionary<string, (string, int)>();

            if (isFolder) {
                if (orphanedFoldersStructure.TryGetValue(folderIds, out var orphanedData)) {
                    ResolveHierarchyRecursively(orphanedData.ParentId, ref folderHierarchy, orphanedFoldersStructure);
                }
            }
            else {
                ResolveHierarchyRecursively(folderIds, ref folderHierarchy, orphanedFoldersStructure);
            }

            // Added after the ancestors, so its order value (the current count) is higher than
            // theirs and it sorts above them. The top-level entry added next ranks higher still.
            folderHierarchy[GetOrphanedFolderGoogleId()] = ("Orphaned Documents", folderHierarchy.Count);

            if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder)) {
                var topLevelFolderName = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
                folderHierarchy["%%__TOP_LEVEL_FOLDER__%%"] = (topLevelFolderName, folderHierarchy.Count);
            }

            // Sorting by order value descending puts the outermost folder first and the nearest
            // parent last.
            var orderedFolderPath = folderHierarchy.Values.OrderByDescending(x => x.Item2).Select(x => x.Item1);

            return string.Join("/", orderedFolderPath);
        }

        /// <summary>
        /// Computed on first call and cached, so later configuration changes are not reflected.
        /// </summary>
        private string GetOrphanFolderFolderName() {
            if (string.IsNullOrEmpty(_orphanedFolderName)) {
                // When a top-level folder is configured, the root folder lives under it
                var baseName = string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder)
                    ? "Orphaned Documents"
                    : GetTopLevelFolderName() + "/Orphaned Documents";
                _orphanedFolderName = baseName;
            }

            return _orphanedFolderName;
        }

        public string GetTopLevelFolderName() {
            if (string.IsNullOrEmpty(_topLevelFolderName)) {
                _topLevelFolderName = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
            }
            return _topLevelFolderName;
        }

        /// <summary>
        /// Cached after the first non-empty id from FolderUtils. It becomes the root folder's
        /// parent when a top-level folder is configured.
        /// </summary>
        private string GetTopLevelFolderId() {
            if (string.IsNullOrEmpty(_topLevelFolderId)) {
                _topLevelFolderId = FolderUtils.GenerateTopLevelFolderId(_configuration, _user);
            }
            return _topLevelFolderId;
        }

        /// <summary>
        /// Built once from _userId and used both as the root folder's Id and as its key in the path
        /// dictionary.
        /// </summary>
        private string GetOrphanedFolderGoogleId() {
            if (string.IsNullOrEmpty(_orphanedFolderId)) {
                _orphanedFolderId = DocumentOrphanedUtils.BuildOrphanedFolderId(_userId);
            }
            return _orphanedFolderId;
        }

        /// <summary>
        /// Creates and saves the orphaned root folder document at most once per successful save. On
        /// success it records a 200 export result, counts a folder export and notifies the import
        /// monitor. It returns whether the root exists, and returns false after a failed save,
        /// leaving the flag unset so a later call retries.
        /// </summary>
        public bool EnsureOrphanedRootFolderCreated(bool importOrphanedRootFolderOnCreation) {
            lock (_creationLock) {
                if (_orphanedRootFolderIsCreated) {
                    return _orphanedRootFolderIsCreated;
                }

                var orphanedDocument = new InternalDocument(_configuration, _userId, _dbAccessInternalDocument) {
                    Id = GetOrphanedFolderGoogleId(),
                    OriginalLocation = "orphaned_folder_id",
                    Title = "Orphaned Documents",
                    FileName = "Orphaned Documents",
                    IsFolder = true,
                    IsOwnDocument = true,
                    UserId = _userId,
                    Hash = string.Empty,
                    MimeType = "application/vnd.google-apps.folder",
                    FileSize = 0,
                    SourceContentHash = string.Empty,
                    TargetFileHash = string.Empty,
                    TargetFileId = string.Empty,
                    Description = string.Empty,
                    Created = DocumentOrphanedUtils.GetOrphanedCreatedDate(),
                    LastModified = DateTimeUtility.EpochTime,
                    IsGoogleDocument = true,
                    FileBytes = Array.Empty<byte>()
                };

                // With a top-level folder configured, the root hangs under that folder; otherwise
                // its parent is the literal "root".
                if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder)) {
                    var topLevelFolderNodeId = GetTopLevelFolderId();

                    orphanedDocument.ParentFolders = new List<string> { topLevelFolderNodeId };
                    orphanedDocument.FolderNames = new List<string> { GetTopLevelFolderName() };
                }
                else {
                    orphanedDocument.ParentFolders = new List<string> { "root" };
                }

                // Only a successful save is reported, counted and logged at debug level; a failure
                // just logs a warning.
                _orphanedRootFolderIsCreated = orphanedDocument.Save();
                if (_orphanedRootFolderIsCreated) {
                    var documentResult = new ItemResultExport {
                        Id = orphanedDocument.Id,
                        UserId = _userId,
                        DetailedType = MessageType.OrphanedDocuments.ToString(),
                        Code = 200,
                        Operation = (int)ItemResult.OperationType.Export,
                        Details = $"Folder {orphanedDocument.Title}",
                        Reason = "Created"
                    };

                    _dbAccessItemResultExport.Save(documentResult);
                    _statistics.DocumentFolderExportSuccess++;

                    const long noCounterAction = 0;
                    _importMonitor.CheckImport(orphanedDocument.Id, noCounterAction, _statistics, MessageType.OrphanedDocuments);

                    // With eager import, the monitor's stored ids are processed immediately after
                    // the root is created.
                    if (importOrphanedRootFolderOnCreation) {
                        _importMonitor.ProcessStoredIds(_statistics, MessageType.OrphanedDocuments);
                    }

                    Logger.Debug(
                        "Orphaned root folder created (Id: {OrphanedRootId}, Title: {OrphanedRootTitle}, eagerImport: {ImportOnCreation})",
                        orphanedDocument.Id, orphanedDocument.Title, importOrphanedRootFolderOnCreation);
                }
                else {
                    Logger.Warn("Failed to save orphaned root folder (Id: {OrphanedRootId})", orphanedDocument.Id);
                }
            }

            return _orphanedRootFolderIsCreated;
        }

        /// <summary>
        /// Walks up the ancestors in a loop. At each known id it moves to that entry's ParentId,
        /// then stores the current folder's name under that parent id with an increasing order, so
        /// nearer folders get lower numbers. It stops at an id missing from the map, a null or
        /// empty ParentId, or a parent id already stored, which ends cycles. It also stops at a
        /// folder not owned by the authenticated user, leaving out that folder's name and
        /// everything above it.
        /// </summary>
        private static void ResolveHierarchyRecursively(string id, ref Dictionary<string, (string, int)> hierarchy,
            Dictionary<string, OrphanedFolderData> orphanedFoldersStructure) {
            var currentIteration = 0;
            while (!string.IsNullOrEmpty(id)) {
                if (orphanedFoldersStructure.TryGetValue(id, out var orphanedData)) {
                    id = orphanedData.ParentId ?? string.Empty;
                    if (hierarchy.ContainsKey(id) || !orphanedData.IsAuthenticatedUser) {
                        break;
                    }

                    hierarchy[id] = (orphanedData.FolderName, currentIteration);
                    currentIteration++;
                }
                else {
                    id = string.Empty;
                }
            }
        }

        #endregion
    }
}
