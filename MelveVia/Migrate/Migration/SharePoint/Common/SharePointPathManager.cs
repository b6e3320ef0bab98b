/*
 * Works out where each migrated document lands in a SharePoint library and under what name.
 * Initialise supplies the folder map that GetPathCore and GetFailedTruncateFolder read, so it has
 * to run before those paths are requested. File paths are built by climbing the document's parents
 * through that map and through records of already imported items. They are validated and held to a
 * 400-character limit that counts the server-relative URL. When SharePointTruncateFolder is on, a
 * file that still will not fit is moved under the orphan folder and tried once more before an
 * exception is thrown. Force-migration flags and stored item ids come from comparing document
 * hashes with stored item hashes when delta-drive migration is enabled, and file paths handed out
 * are reserved for the life of the instance so later documents cannot reuse them.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    public partial class SharePointPathManager : ISharePointPathManager
    {
        /// <summary>
        /// Parent folder ids whose child files GetFilePath moves under the orphan folder; only the
        /// first parent id of a document is checked against this set.
        /// </summary>
        private readonly ConcurrentHashSet<string> _blockedItemlIds = new ConcurrentHashSet<string>();
        private readonly Configuration _configuration;
        private readonly IOneDriveConfig _oneDriveConfig;
        private readonly ISharePointOnlinePathValidator _pathValidator;
        private readonly PathTruncator _pathTruncator;
        private readonly string _userId;
        /// <summary>
        /// Folder documents keyed by original location, supplied by Initialise and null until then;
        /// it is held by reference, so the entry GetFailedTruncateFolder adds lands in the caller's
        /// dictionary.
        /// </summary>
        private Dictionary<string, InternalDocument> _folderMap;
        /// <summary>
        /// Scopes every imported-item lookup to one list; Initialise can replace the value given to
        /// the constructor.
        /// </summary>
        private Guid _listUniqueId;
        /// <summary>
        /// Trimmed relative file paths already handed out by GetFilePathWithoutConflict; a path
        /// found here counts as taken even when no stored item holds it, so two documents in one
        /// run cannot receive the same name.
        /// </summary>
        private readonly HashSet<string> _reservedIds = new HashSet<string>();
        /// <summary>
        /// Loaded only for Microsoft Teams imports and left null otherwise, which
        /// IsFileInChannelsFileInfo checks before use.
        /// </summary>
        private readonly List<InternalChannelFileSystemInfo> _channelsFileInfo;
        private readonly bool _isMicrosoftTeam;

        private bool _shouldCreateFailedTruncateFolder;

        private static readonly Logger _logger = LogManager.GetLogger("SharePointPathManager");
        /// <summary>
        /// Static, so truncation and conflict resolution are serialised across every instance; it
        /// keeps the MaxPath assignment together with the Truncate call that depends on it, and
        /// guards _reservedIds, a plain HashSet that is only touched inside this lock.
        /// </summary>
        private static readonly object _truncateLock = new object();

        /// <summary>
        /// Rejects a null configuration or OneDrive config and an empty user id or list id; the
        /// validator and truncator are built for the same configuration and user, and Teams channel
        /// info is read once here.
        /// </summary>
        public SharePointPathManager(Configuration configuration, string userId, IOneDriveConfig oneDriveConfig, Guid listUniqueId, bool isMicrosoftTeam)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
            ThrowIf.Argument.IsEmpty(listUniqueId, nameof(listUniqueId));

            _listUniqueId = listUniqueId;
            _pathValidator = new SharePointOnlinePathValidator(configuration, userId);
            _configuration = configuration;
            _userId = userId;
            _pathTruncator = new PathTruncator(configuration, userId);
            _oneDriveConfig = oneDriveConfig;
            _isMicrosoftTeam = isMicrosoftTeam;

            if (_isMicrosoftTeam)
            {
                _channelsFileInfo = ChannelFileSystemInfoHelper.GetChannelsFileSystemInfo(_configuration, _userId);
            }
        }

        public bool ShouldCreateFailedTruncateFolder
        {
            get { return _shouldCreateFailedTruncateFolder; }
            set { _shouldCreateFailedTruncateFolder = value; }

        }

        public static string GetOrphanFolderId(Configuration configuration, UserConfiguration userConfiguration)
        {
            return FolderUtils.GenerateOrphanFolderId(configuration, userConfiguration);
        }

        public static string GetOrphanFolderName(Configuration configuration, UserConfiguration userConfiguration)
        {
            return MessageLabelHelper.GetReplacedOrphanFolder(configuration, userConfiguration);
        }

        public void Clear()
        {
            _pathTruncator?.Clear();
        }

        public void Dispose()
        {
            _pathTruncator?.Dispose();
        }

        /// <summary>
        /// Accepts only Email and MicrosoftTeams documents. The folder path is rebuilt one segment
        /// at a time, each longer prefix being validated and truncated as a folder; then the
        /// validated file name is appended, the whole path is truncated again and split back into
        /// folder and file name.
        /// </summary>
        public SharePointPathManagerEmailAttachmentOutput GetEmailPath(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            if (document.StreamType != DocumentLocationType.Email && document.StreamType != DocumentLocationType.MicrosoftTeams)
            {
                throw new InvalidOperationException("Document is not an email type or microsoft teams");
            }

            // RemoveEmptyEntries drops blanks from leading, trailing or doubled slashes; with no
            // segments outputPath stays empty and the result is just a slash plus the file name.
            var folders = SharePointHelper.GetPath(_configuration, document).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string pathSoFar = string.Empty;
            string outputPath = string.Empty;

            foreach (string folder in folders)
            {
                // The prefix grows from the raw segments, e.g. '/Inbox' then '/Inbox/Sub', and
                // each pass overwrites outputPath, so only the validated and truncated form of the
                // last prefix is kept.
                pathSoFar += $"/{folder}";

                var validPath = _pathValidator.ValidPath(pathSoFar);

                outputPath = _pathTruncator.Truncate(validPath, true, null);
            }

            var validFile = _pathValidator.ValidFile(document.FileName, outputPath);
            outputPath = outputPath + $"/{validFile}";

            // The folder-only passes above use true, while this combined folder-and-file path uses
            // false.
            outputPath = _pathTruncator.Truncate(outputPath, false, null);
            PathHelper.GetPathParts(outputPath, out string onlyFolderPath, out string onlyFileName);

            return new SharePointPathManagerEmailAttachmentOutput
            {
                FileName = onlyFileName,
                FolderPath = onlyFolderPath
            };
        }

        /// <summary>
        /// Puts the orphan-folder document into _folderMap under its original location, which is
        /// the orphan folder id, unless that key is already there, so repeated calls add it once;
        /// Initialise must have run. The returned list holds a second, separately built document
        /// with the same values, not the object stored in the map.
        /// </summary>
        public List<InternalDocument> GetFailedTruncateFolder(UserConfiguration userConfiguration)
        {
            var internalDocument = CreateFailedTruncateInternalDocument(userConfiguration);

            if (!_folderMap.ContainsKey(internalDocument.OriginalLocation))
            {
                _folderMap.Add(internalDocument.OriginalLocation, internalDocument);
            }

            return new List<InternalDocument>
            {
                CreateFailedTruncateInternalDocument(userConfiguration)
            };
        }

        /// <summary>
        /// Only for files. A file whose first parent is blocked is first moved under the orphan
        /// folder; the folder path is then built and checked against the length limit. A first
        /// attempt that cannot fit triggers one recursive retry under the orphan folder with
        /// isRetry set, and because the retry throws instead of returning false, recursion stops
        /// there.
        /// </summary>
        public SharePointPathManagerFileOutput GetFilePath(
            InternalDocument document,
            UserConfiguration userConfiguration,
            bool isRetry = false)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            if (document.IsFolder)
            {
                throw new InvalidOperationException("Document is a folder");
            }

            if (_blockedItemlIds.Contains(document.ParentFolders.FirstOrDefault()))
            {
                HandleOrphanedDocument(document, userConfiguration);
            }

            // Determine if there is a folder for this document and create the path
            var folderPath = GetPath(document, null, null, null);
            // Trims slashes from a real path, e.g. '/A/B/' becomes 'A/B', but keeps the root as
            // '/' so TryResolveDeltaDriveItem can map it to an empty folder path.
            var filePath = (!"/".Equals(folderPath)) ? folderPath?.Trim('/') : "/";

            // Shows if we should retry the file after truncating the path     
            var hasDeltaDriveItem = !TryResolveDeltaDriveItem(document, filePath, out string outputFileName, out string outputFolderPath, out string truncatedFolderPath, isRetry);

            if (hasDeltaDriveItem)
            {
                HandleOrphanedDocument(document, userConfiguration);
                // HandleOrphanedDocument has rewritten the document's parents to the orphan
                // folder, so this call builds the path again from there.
                return GetFilePath(document, userConfiguration, true);
            }

            var forceMigration = ResolveForceMigration(document, out int itemId, out string id);
            // The same setting that decided whether truncation ran picks the folder path; without
            // truncation the validated folder path is used, empty for the root.
            var folderPathOutput = _configuration.SharePointTruncateFolder ? truncatedFolderPath : outputFolderPath;
            // Stays '/' when the first parent has no stored item or that item has an empty Id.
            string parentFolderUniqueId = "/";

            if (InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(_configuration, _userId, (document.ParentFolders ?? new List<string>(0)).FirstOrDefault(), _listUniqueId, out InternalSharePointItemImport item))
            {
                parentFolderUniqueId = string.IsNullOrEmpty(item.Id) ? parentFolderUniqueId : item.Id;
            }

            return new SharePointPathManagerFileOutput
            {
                ForceMigration = forceMigration,
                ItemId = itemId,
                FolderPath = folderPathOutput,
                FileName = outputFileName,
                Id = id,
                ParentFolderUniqueId = parentFolderUniqueId,
            };
        }

        /// <summary>
        /// Only for folders. The force flag and stored ids are resolved first; GetPath then fills a
        /// case-insensitive map of ancestor paths to documents, and the longest stored path among
        /// the ancestors guides ResolvePath. When no path can be resolved it returns null, so the
        /// folder is skipped, if an orphan folder is configured, and throws if none is.
        /// </summary>
        public SharePointPathManagerFolderOutput GetFolderPath(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            if (!document.IsFolder)
            {
                throw new InvalidOperationException("Document is not a folder");
            }

            string id;
            string path;
            var forceMigration = ResolveForceMigration(document, out int itemId, out id);

            var foldersHierarchy = new Dictionary<string, InternalDocument>(StringComparer.OrdinalIgnoreCase);
            var parentFolders = new List<string>();
            var folders = new List<string>();

            path = GetPath(document, foldersHierarchy, parentFolders, folders)?.Trim('/');

            // The longest entry is taken as the closest ancestor, e.g. 'A' and 'A/B' give 'A/B';
            // with no entries it is null.
            var closestAncestorInMigration = folders.OrderByDescending(x => x.Length).FirstOrDefault();

            var pathResult = ResolvePath(path, closestAncestorInMigration, document);

            if (string.IsNullOrEmpty(_configuration.OrphanedItemsFolder) && pathResult == null)
            {
                throw new SharePointImporterException(CommonErrorMessages.ENABLED_DELTA_DRIVE_WITHOUT_ORPHAN_FOLDER);
            }

            if (pathResult == null)
            {
                // We don't want these folders because we can't attribute a path - so they should be skipped entirely
                return null;
            }

            var originalPathDocuments = new Dictionary<string, string>();

            // Each ancestor key is resolved again, longest first, and only keys whose resolved
            // form differs are recorded; the ordinal Equals means a change of letter case alone
            // also counts as different.
            foreach (var folderItem in foldersHierarchy.OrderByDescending(f => f.Key.Length))
            {
                string originalPath = folderItem.Key;
                var outputPath = ResolvePath(folderItem.Key, null, document);

                if (!originalPath.Equals(outputPath))
                {
                    originalPathDocuments.Add(folderItem.Key, outputPath);
                }
            }

            // Re-keying runs as a second pass because the dictionary cannot be changed while it is
            // enumerated; removing before adding lets a key that changed only in case be re-added
            // to the case-insensitive map.
            foreach (var item in originalPathDocuments)
            {
                if (foldersHierarchy.ContainsKey(item.Key))
                {
                    var valueHierarchy = foldersHierarchy[item.Key];
                    foldersHierarchy.Remove(item.Key);
                    // A null resolved path drops that entry from the output.
                    if (item.Value != null)
                    {
                        foldersHierarchy.Add(item.Value, valueHierarchy);
                    }
                }
            }

            // PathDocuments is rebuilt from the keys sorted by length, so shorter paths are
            // inserted first.
            return new SharePointPathManagerFolderOutput
            {
                Id = id,
                ForceMigration = forceMigration,
                Path = pathResult,
                PathDocuments = foldersHierarchy.OrderBy(x => x.Key.Length).ToDictionary(x => x.Key, x => x.Value)
            };
        }

        /// <summary>
        /// Must run before the path methods that read _folderMap. The map is kept by reference, not
        /// copied, and the list id replaces the one given to the constructor.
        /// </summary>
        public void Initialise(Dictionary<string, InternalDocument> folderMap, Guid listUniqueId)
        {
            ThrowIf.Argument.IsNull(folderMap, nameof(folderMap));

            _folderMap = folderMap;
            _listUniqueId = listUniqueId;
        }

        public bool TryGetFolderFileByOriginalLocation(InternalDocument document, out InternalSharePointItemImport item)
        {
            return InternalSharePointItemImportHelper.TryGetFolderFileByOriginalLocationOrDocumentId(_configuration, _userId, _listUniqueId, document, out item);
        }

        /// <summary>
        /// True for null, empty, or the root marker in any letter case.
        /// </summary>
        private static bool IsRootOrEmpty(string closestAncestorInMigration)
        {
            return string.IsNullOrEmpty(closestAncestorInMigration)
                    || OneDriveExtensions.Root.Equals(closestAncestorInMigration, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when a stored item exists and either records no original location or one that
        /// differs from the given one by ordinal comparison; false for a null item.
        /// </summary>
        private static bool ItemAlreadyExistsInDeltaDrive(InternalSharePointItemImport item, string originalLocation)
        {
            return item != null
                && (string.IsNullOrEmpty(item.DocumentOriginalLocation) || !originalLocation.Equals(item.DocumentOriginalLocation));
        }

        /// <summary>
        /// True only for a Teams import when the path has exactly one segment and some channel's
        /// display name matches the document path, ignoring case.
        /// </summary>
        private bool IsFileInChannelsFileInfo(string[] fileParts, string originalDocumentPath)
        {
            return _isMicrosoftTeam
                   && fileParts != null
                   && _channelsFileInfo != null
                   && fileParts.Length == 1
                   && _channelsFileInfo.Any(x => !string.IsNullOrEmpty(x.DisplayName) && x.DisplayName.Equals(originalDocumentPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the file name to use at the given path, adding underscores before the extension
        /// until the spot is free. A free, unreserved path is taken at once. If this document
        /// already has a stored item and the occupant records an original location, the stored
        /// item's file name is adopted. A path held by this same document, matched by
        /// case-insensitive original location, is kept. For example, 'Docs/report.pdf' held by
        /// another document leads to 'Docs/report_.pdf', then 'Docs/report__.pdf'. The chosen path
        /// stays reserved for the instance's life.
        /// </summary>
        private string GetFilePathWithoutConflict(string path, string originalLocation)
        {
            string validFolderPath = OneDriveExtensions.EnsureStartsWithSlash(path);

            PathHelper.GetPathParts(validFolderPath, out string onlyFolderPath, out string onlyFileName);

            var filenameBuilder = new System.Text.StringBuilder();

            filenameBuilder.Append(onlyFileName.GetFileNameWithoutExtensionSafe());

            var extensionIfExists = StringUtil.GetExtensionSafe(onlyFileName);

            // From here validFolderPath holds the whole file path without outer slashes, the form
            // passed to GetByPath and stored in _reservedIds.
            validFolderPath = validFolderPath.Trim('/');

            InternalSharePointItemImport itemWithSameItemId;

            while (true)
            {
                itemWithSameItemId = InternalSharePointItemImportHelper.GetByPath(_configuration, _userId, _listUniqueId, validFolderPath);

                if (itemWithSameItemId == null && !_reservedIds.Contains(validFolderPath))
                {
                    onlyFileName = filenameBuilder.ToString() + extensionIfExists;
                    break;
                }

                if (InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(_configuration, _userId, originalLocation, _listUniqueId, out InternalSharePointItemImport existingItem))
                {
                    if (!string.IsNullOrEmpty(itemWithSameItemId?.DocumentOriginalLocation))
                    {
                        onlyFileName = existingItem.Path.Split('/').LastOrDefault();
                        validFolderPath = onlyFolderPath + $"/{onlyFileName}";
                        validFolderPath = validFolderPath.Trim('/');
                    }
                }

                if ((itemWithSameItemId == null || originalLocation.Equals(itemWithSameItemId.DocumentOriginalLocation, StringComparison.OrdinalIgnoreCase)) && !_reservedIds.Contains(validFolderPath))
                {
                    break;
                }

                // Underscores accumulate on the base name, so the extension always stays last.
                filenameBuilder.Append('_');

                // Try a different filename
                validFolderPath = onlyFolderPath + $"/{filenameBuilder.ToString()}" + extensionIfExists;
                validFolderPath = validFolderPath.Trim('/');
            }

            _reservedIds.Add(validFolderPath);

            return onlyFileName;
        }

        /// <summary>
        /// Ids default to 0 and null, and the result is false unless delta-drive migration is
        /// enabled. GetExistingDeltaDriveItem returns an item only on a hash mismatch and then sets
        /// ForceRemigration, so a folder with a changed hash returns true through the else branch.
        /// A file flagged for remigration returns true with the stored ids when such an item
        /// exists; with none it returns false.
        /// </summary>
        private bool ResolveForceMigration(InternalDocument document, out int itemId, out string id)
        {
            itemId = 0;
            id = null;

            if (_configuration.DocumentsEnableDeltaDriveMigration)
            {
                var existingItem = GetExistingDeltaDriveItem(document);

                if (existingItem != null)
                {
                    itemId = existingItem.ListItemId;
                    id = existingItem.Id;
                }

                if (!document.IsFolder && document.ForceRemigration)
                {
                    try
                    {
                        if (existingItem != null)
                        {
                            _logger.Debug("File hash doesn't match - forcing migration to overwrite : {0} - {1}", document.OriginalLocation, document.Id);
                            itemId = existingItem.ListItemId;
                            id = existingItem.Id;
                            return true;
                        }

                        _logger.Debug("File not found in the metadata - forcing migration : {0}", document.Id);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("File not found in the metadata - forcing migration : {0} - {1} ", document.Id, ex.Message);
                    }
                }
                else
                {
                    return document.ForceRemigration;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the orphan-folder document as a folder under the root, with Id and
        /// OriginalLocation both set to the orphan folder id so it can be keyed in _folderMap like
        /// any other folder; it has no bytes and an empty ACL list.
        /// </summary>
        private InternalDocument CreateFailedTruncateInternalDocument(UserConfiguration userConfiguration)
        {
            var orphanFolderId = GetOrphanFolderId(_configuration, userConfiguration);

            var document = new InternalDocument(_configuration, _userId)
            {
                Title = GetOrphanFolderName(_configuration, userConfiguration),
                FileName = GetOrphanFolderName(_configuration, userConfiguration),
                ParentFolders = new List<string> { OneDriveExtensions.Root },
                Id = orphanFolderId,
                OriginalLocation = orphanFolderId,
                OriginalUriLocation = "/",
                FileBytes = new byte[0],
                AclList = new List<AclItem>(),
                StreamType = DocumentLocationType.Metalink,
                IsFolder = true,
                SharePointDocumentLibraryTitle = new List<SharePointDocumentLibrary>(0),
                FolderNames = new List<string>() { string.Empty }
            };

            InternalDocument.SetFolderNames(_configuration, document.FolderNames, userConfiguration);
            InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, document.ParentFolders, userConfiguration);
            return document;
        }

        /// <summary>
        /// Returns the stored item only when it has a hash that differs from the document's,
        /// marking the document for remigration as a side effect. A missing item, a missing stored
        /// hash or an equal hash give null. Any exception, such as one from a null document hash,
        /// is logged and also gives null.
        /// </summary>
        private InternalSharePointItemImport GetExistingDeltaDriveItem(InternalDocument document)
        {
            try
            {
                InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(_configuration, _userId, document.OriginalLocation, _listUniqueId, out InternalSharePointItemImport itemByOriginalLocation);
                if (!string.IsNullOrEmpty(itemByOriginalLocation?.Hash) && !document.Hash.Equals(itemByOriginalLocation.Hash))
                {
                    _logger.Debug("{2} hash doesn't match - forcing migration to overwrite : {0} - {1}", document.Id, document.FileName, document.IsFolder ? "File" : "Folder");
                    document.ForceRemigration = true;
                    return itemByOriginalLocation;
                }
            }
            catch (Exception e)
            {
                _logger.Debug("Failed to get item by Id : {0} - {1}", document.Id, e.Message);
            }

            _logger.Debug("Failed to find existing item in the delta drive by document Id - {0}", document.Id);
            return null;
        }

        /// <summary>
        /// Climbs from the document toward the root. While no stored item is found, each original
        /// location other than the root is inserted at the front of outParentFolders, so for folder
        /// C under B under A the list ends as A, B, C. Once a stored item is found, its path
        /// becomes the result and its stored parents are followed through ParentId, adding each one
        /// also present in _folderMap to outFoldersHierarchy. DiscoverOrphanedParents receives the
        /// result by reference; with no stored ancestor it starts empty.
        /// </summary>
        private string GetPathCore(
            InternalDocument document,
            Dictionary<string, InternalDocument> outFoldersHierarchy,
            List<string> outParentFolders,
            List<string> outFolders)
        {
            _logger.Debug("Getting path, started from the document : {0} ", document.Id);

            var documentId = string.Empty;
            var folderOriginalLocation = document.OriginalLocation;

            var currentParent = document;

            do
            {
                if (InternalSharePointItemImportHelper.TryGetExistingItemByOriginalLocationOrDocumentId(_configuration, _userId, currentParent.OriginalLocation, _listUniqueId, out InternalSharePointItemImport existingItem))
                {
                    documentId = existingItem.Path;

                    outFolders.Add(documentId);

                    if (!outFoldersHierarchy.ContainsKey(documentId))
                    {
                        outFoldersHierarchy.Add(documentId, currentParent);
                        _logger.Debug("Folder path : {0}, saved inside '_folderHierarchy' as a new element from the Delta Drive : {1}", documentId, currentParent.Id);
                    }

                    while (true)
                    {
                        existingItem = InternalSharePointItemImportHelper.GetBySharePointUniqueId(_configuration, _userId, existingItem.ParentId);

                        if (existingItem == null)
                        {
                            break;
                        }

                        var existingItemOriginalLocation = existingItem.DocumentOriginalLocation;
                        if (_folderMap.ContainsKey(existingItemOriginalLocation))
                        {
                            var existingItemInMemory = _folderMap[existingItemOriginalLocation];

                            // Called only for its side effect: an ancestor whose stored hash
                            // differs is marked for remigration.
                            ResolveForceMigration(existingItemInMemory, out int _, out string _);

                            // Stops at the first path already recorded, which also ends the climb
                            // if stored parent links lead back to a recorded folder.
                            if (outFoldersHierarchy.ContainsKey(existingItem.Path))
                            {
                                break;
                            }

                            outFoldersHierarchy.Add(existingItem.Path, existingItemInMemory);

                            _logger.Debug("Folder path : {0}, saved inside '_folderHierarchy' as a new parent element from the Delta Drive : {1}", existingItem.Path, existingItemInMemory.Id);
                        }
                    }

                    DiscoverOrphanedParents(outFoldersHierarchy, outParentFolders, ref documentId);

                    return documentId;
                }

                if (!OneDriveExtensions.Root.Equals(folderOriginalLocation))
                {
                    outParentFolders.Insert(0, folderOriginalLocation);
                }

                if (_folderMap.TryGetValue(folderOriginalLocation, out InternalDocument parentDocument))
                {
                    currentParent = parentDocument;
                    // The map lookup yields the current folder itself; its first parent id moves
                    // the walk one level up, and a missing or unmapped parent ends the loop.
                    var currentParentFolderId = currentParent.ParentFolders.FirstOrDefault();

                    if (!string.IsNullOrEmpty(currentParentFolderId) && _folderMap.TryGetValue(currentParentFolderId, out InternalDocument parentCurrentDocument))
                    {
                        currentParent = parentCurrentDocument;
                        // Marks the parent for remigration when its stored hash differs, as in the
                        // stored-parent climb above.
                        ResolveForceMigration(currentParent, out int _, out string _);
                        folderOriginalLocation = currentParent.OriginalLocation;
                    }
                    else
                    {
                        folderOriginalLocation = null;
                    }
                }
                else
                {
                    break;
                }
            }
            while (!string.IsNullOrEmpty(folderOriginalLocation));

            DiscoverOrphanedParents(outFoldersHierarchy, outParentFolders, ref documentId);
            return documentId;
        }

        /// <summary>
        /// Produces the validated file name and folder path, with '/' becoming an empty folder
        /// path. The full path, including the server-relative URL without its leading slash, is
        /// held to 400 characters. Returns false only when truncation is on, the path still does
        /// not fit and this is a first attempt; otherwise an over-long path throws.
        /// </summary>
        private bool TryResolveDeltaDriveItem(
            InternalDocument document,
            string path,
            out string outputFileName,
            out string outputFolderPath,
            out string truncatedFolderPath,
            bool isRetry)
        {
            // Get the adjusted path and filename - resolving invalid characters etc.
            outputFileName = _pathValidator.ValidFile(document.FileName, path);
            outputFolderPath = path.Equals("/")
                    ? string.Empty
                    : path;
            truncatedFolderPath = string.Empty;

            // Truncate path if requested by file path being greater than 400 characters
            if (_configuration.SharePointTruncateFolder)
            {
                lock (_truncateLock)
                {
                    // Get the length of the To path
                    _pathTruncator.MaxPath = 400 - _oneDriveConfig.ServerRelativeUrl.Length - 1;
                    var truncatedPath = _pathTruncator.Truncate(outputFolderPath + $"/{outputFileName}", false, null);

                    PathHelper.GetPathParts(truncatedPath, out truncatedFolderPath, out outputFileName);
                    // The conflict-free name may gain underscores after truncation, which is why
                    // the length is measured again below.
                    outputFileName = GetFilePathWithoutConflict(truncatedPath, document.OriginalLocation);

                    var fullFilePath = _oneDriveConfig.ServerRelativeUrl.TrimStart('/') + truncatedFolderPath + $"/{outputFileName}";

                    if (fullFilePath.Length > 400)
                    {
                        if (!isRetry)
                        {
                            return false;
                        }

                        _logger.Warn("Full file path '{0}' is {1} characters (exceeded the limit of {2} characters)", fullFilePath, fullFilePath.Length, 400);
                        throw new SharePointImporterException($"The file cannot be truncated because the maximum path is {fullFilePath.Length}");
                    }
                }
            }
            else
            {
                lock (_truncateLock)
                {
                    var fullFilePath = _oneDriveConfig.ServerRelativeUrl.TrimStart('/') + outputFolderPath + $"/{outputFileName}";

                    if (fullFilePath.Length > 400)
                    {
                        _logger.Warn("Full file path '{0}' is {1} characters (exceeded the limit of {2} characters)", fullFilePath, fullFilePath.Length, 400);
                        throw new SharePointImporterException($"The file cannot be truncated because the maximum path is {fullFilePath.Length} and property 'SharePointTruncateFolder' is {400}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rewrites the document in place so that its only folder is the orphan folder, by name and
        /// by id, then lets InternalDocument adjust both lists. GetFilePath calls this before
        /// GetPath, so the path is then built under the orphan folder. Both lists must already
        /// exist, as they are cleared rather than replaced.
        /// </summary>
        private void HandleOrphanedDocument(InternalDocument document, UserConfiguration userConfiguration)
        {
            document.FolderNames.Clear();
            document.ParentFolders.Clear();

            document.FolderNames.Add(GetOrphanFolderName(_configuration, userConfiguration));
            document.ParentFolders.Add(GetOrphanFolderId(_configuration, userConfiguration));

            document.FolderNames = InternalDocument.SetFolderNames(_configuration, document.FolderNames, userConfiguration);
            document.ParentFolders = InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, document.ParentFolders, userConfiguration);
        }

        /// <summary>
        /// True when the import name equals this manager's user id.
        /// </summary>
        private bool IsTeamsImport(UserConfiguration userConfiguration)
        {
            return userConfiguration.ImportName == _userId;
        }
    }
}
