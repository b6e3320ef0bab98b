/*
 * Turns the contents of a Google Takeout export (folder paths, zip entries or bucket manifest
 * items) into InternalDocument records for one user, saves each through Save and records the
 * outcome in the user's statistics. ProcessFolders runs for an archive to create a folder document
 * per new path and fill the shared path-to-id map. The ProcessDocument overloads then filter each
 * file and skip it when migration history says it is unchanged. Otherwise they build a file
 * document whose parent id comes from that map or, failing that, from the same
 * path-plus-import-name rule used for folders. _document is overwritten by every build call.
 */
using System.Collections.Concurrent;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;


namespace MelveVia.Migrate.Migration.Google.Takeout;

public class GoogleTakeoutDocumentExporter : ItemExporterBase, IGoogleTakeoutDocumentExporter
{
    private readonly IDestinationFolderProcessor _destinationFolderProcessor;

    /// <summary>
    /// Maps folder paths, ignoring case, to folder ids, seeded with / as root. ProcessFolders may
    /// swap in the caller's map and adds each newly saved folder, and GetFolderId and
    /// GetParentFolderId read it, so documents handled after their folders resolve to the same ids.
    /// </summary>
    private Dictionary<string, string> _folderIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "/", "root" } };
    private static readonly Logger Log = LogManager.GetLogger("GoogleTakeoutDocumentExporter");


    /// <summary>
    /// The destination folder processor is optional; when it is null, both build methods skip
    /// destination path handling.
    /// </summary>
    public GoogleTakeoutDocumentExporter(Configuration configuration, UserConfiguration userConfiguration, string messageId, MessageType messageType, IDestinationFolderProcessor destinationFolderProcessor = null)
        : base(configuration, userConfiguration.ImportName)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
        ThrowIf.Argument.IsNull(messageId, nameof(messageId));

        _messageId = messageId;
        _messageType = messageType;
        _user = userConfiguration;
        _userId = _user.ImportName;

        _destinationFolderProcessor = destinationFolderProcessor;
    }

    /// <summary>
    /// Creates and saves a folder document for each path not yet mapped and returns the map.
    /// Example: Docs/Reports/ for import name u1 is trimmed to Docs/Reports, gets id
    /// Docs/Reports_folderu1 unless already mapped, folder name Reports and parent path Docs.
    /// </summary>
    public Dictionary<string, string> ProcessFolders(IUserStatistics statistics, IEnumerable<string> directories,
        IImportMonitor importMonitor, DateTime zipDateTime, InternalDocument topLevelFolder, Dictionary<string, string> previouslyProcessedFolderIds)
    {
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));
        ThrowIf.Argument.IsNull(directories, nameof(directories));

        // An empty input returns a new empty map rather than the accumulated one.
        if (directories.Count() == 0)
        {
            Log.Info("No folders to process for this archive");
            return new Dictionary<string, string>();
        }

        // A non-empty map from an earlier archive replaces the field by reference, so folders
        // added below also land in the caller's dictionary and are not recreated next time.
        if (previouslyProcessedFolderIds != null && previouslyProcessedFolderIds.Any())
        {
            _folderIds = previouslyProcessedFolderIds;
        }

        // Ids of folders saved in this call, reported to the import monitor after the loop.
        var appendFolders = new HashSet<string>();
        foreach (var folderPath in directories)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                continue;
            }

            var cleanedFolderPath = TrimTrailingSeparator(folderPath);
            var pathParts = SplitPath(cleanedFolderPath, "/");
            // Used only for the log lines in this loop.
            var parentFolder = topLevelFolder == null ? pathParts.Item2 ?? "" : string.Join("/", topLevelFolder.FileName) + "/" + pathParts.Item2;
            Log.Debug("Processing path for folders: {FolderPath}", parentFolder);

            // The folder's id is a mapped id if one exists, else the derived one; its SHA-1 is
            // passed as the folder's hash for migration history.
            var thisHash = GetFolderId(cleanedFolderPath.TrimEnd('/'));
            var shortId = StringUtil.SHA1(thisHash);

            // The lookup uses the path exactly as given, and that same raw path is the key added
            // on success.
            if (_folderIds.ContainsKey(folderPath))
            {
                Log.Debug("Already processed path: {FileInfoFullName}", parentFolder);
            }
            else if (ProcessFolder(statistics, thisHash, pathParts.Item1, pathParts.Item2, shortId, zipDateTime,
                         zipDateTime, false, topLevelFolder))
            {
                appendFolders.Add(thisHash);
                _folderIds.Add(folderPath, thisHash);
            }
        }

        if (appendFolders.Count == 0)
        {
            Log.Info("No new folders to processes for this archive");
            return _folderIds;
        }

        // Each new folder id is checked in first, then ProcessStoredIds runs once for the whole
        // batch; both are skipped when no monitor is given.
        foreach (var folder in appendFolders)
        {
            importMonitor?.CheckImport(folder, 0, statistics, MessageType.GoogleUserDriveFolders, null);
        }

        importMonitor?.ProcessStoredIds(statistics, MessageType.GoogleUserDriveFolders, null);

        Log.Warn("Paths For user {}", _userId);
        foreach (var path in _folderIds)
        {
            Log.Warn("Paths For path {path}", path);
        }

        Log.Warn("Total of {numOfPaths} Paths For user {}", _folderIds.Count(), _userId);

        return _folderIds;
    }

    /// <summary>
    /// Turns a zip entry's CRC into a SHA-1 hash string for migration history. Odd-length decimal
    /// text gets a leading zero, e.g. 12345 becomes 012345, so StringToByteArray always receives an
    /// even number of characters.
    /// </summary>
    private string GetHashFromCrc(long crc)
    {
        using (var sha1 = SHA1.Create())
        {
            var hashText = crc.ToString();
            var evenHash = hashText.Length % 2 == 0
                ? StringUtil.ByteArrayToString(sha1.ComputeHash(StringUtil.StringToByteArray(hashText)))
                : StringUtil.ByteArrayToString(sha1.ComputeHash(StringUtil.StringToByteArray("0" + hashText)));
            return evenHash;
        }
    }

    /// <summary>
    /// Removes trailing platform separators (/ on Unix, \ on Windows); ProcessFolders trims /
    /// separately when building the id.
    /// </summary>
    private string TrimTrailingSeparator(string folderPath)
    {
        if (folderPath.EndsWith(Path.DirectorySeparatorChar))
        {
            folderPath = folderPath.TrimEnd(Path.DirectorySeparatorChar);
        }

        return folderPath;
    }

    /// <summary>
    /// Builds and saves one folder document, returning true only when Save succeeds. The incoming
    /// forceRemigration value is replaced by IsAlreadyMigrated's result before use.
    /// </summary>
    public bool ProcessFolder(IUserStatistics statistics, string id, string folderName, string parents, string thisHash,
        DateTime creationTimeUtc, DateTime lastWriteTime, bool forceRemigration, InternalDocument topLevelFolder)
    {
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));
        ThrowIf.Argument.IsNull(id, nameof(id));
        ThrowIf.Argument.IsNull(folderName, nameof(folderName));

        var alreadyProcessed = IsAlreadyMigrated(id, 0, thisHash, statistics, out forceRemigration);
        if (alreadyProcessed)
        {
            Log.Debug("Item with id '{MessageId}' has already been migrated, skipping", _messageId);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, _messageId, _user.ImportName,
                MessageType.GoogleUserDriveFolders, true, true, "Already Migrated");

            return false;
        }

        // Folders carry no zip index, size or force flag here, and BuildDocument leaves their MIME
        // type and stream location empty.
        BuildDocument(id, folderName, true, thisHash, creationTimeUtc, lastWriteTime, parents, 0, topLevelFolder, 0, false);
        var isSaved = Save();
        if (isSaved)
        {
            Log.Trace("Saved file system document: {Document}", _document);
            ItemResult.SaveDocumentExportResult(_configuration, statistics, id, _userId,
                "Folder " + folderName + " exported", null, 200, null, true);
        }

        return isSaved;
    }

    /// <summary>
    /// Exports one zip entry as a file document. Steps run in this order: CRC hash, cleaned name,
    /// document filter, parent check, migration history, build and save. Any rejection returns
    /// false without saving.
    /// </summary>
    public bool ProcessDocument(IUserStatistics statistics, string id, ZipFile zipFile, ZipEntry entry, InternalDocument topLevelFolder)
    {
        ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
        ThrowIf.Argument.IsNull(entry, nameof(entry));
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));

        var hash = GetHashFromCrc(entry.Crc);
        var fileName = GoogleTakeoutHelper.CleanTakeoutDriveFilename(entry.Name);
        fileName = GoogleTakeoutHelper.CleanTakeoutMailFilename(fileName);
        // This MIME type only feeds the filter; BuildDocument is called without one and keeps its
        // default.
        var mimeType = StringUtil.GetMimeTypeFromExtension(StringUtil.GetExtensionSafe(fileName));
        // The entry's zip timestamp stands in for both the creation and the modification date.
        var documentFilter = DocumentFilter.GetDocumentToFilter(id, _user.ImportName, true, fileName, entry.DateTime,
            entry.DateTime, mimeType);

        if (!DocumentFilter.CheckDocumentRules(_configuration, documentFilter))
        {
            Log.Debug("Document is filtered out of migration {id}", id);
            return false;
        }

        // E.g. Docs/Reports/q1.pdf splits into name q1.pdf and parent path Docs/Reports, while a
        // bare q1.pdf gives an empty parent path.
        var destination = SplitPath(fileName, "/");
        Log.Debug("Resolved usable parent path to: {ParentFolder} for folder {FileInfoFullName}", destination.Item2, destination.Item1);

        // Not including top level folder, and this document does not have a parent folder
        if (!_configuration.DocumentsTopLevelFolder && destination.Item2 == null)
        {
            return false;
        }

        var alreadyProcessed = IsAlreadyMigrated(id, entry.Size, hash, statistics, out var forceRemigration);
        if (alreadyProcessed)
        {
            return false;
        }

        // The zip entry index is stored as text in the stream location, marking where in the
        // archive the content sits.
        BuildDocument(id, destination.Item1, false, hash, entry.DateTime, entry.DateTime, destination.Item2,
            entry.ZipFileIndex, topLevelFolder, entry.Size, forceRemigration);

        var isSaved = Save();
        if (isSaved)
        {
            Log.Trace("Saved file system document: {Document}", _document);
            ItemResult.SaveDocumentExportResult(_configuration, statistics, id, _userId,
                "Document " + fileName + " exported", null, 200, null, false);
        }

        return isSaved;
    }


    /// <summary>
    /// Exports one bucket manifest item the same way as the zip overload, but it takes the
    /// manifest's content hash and size, uses the current UTC time for both dates and stores the
    /// manifest file name as the stream location.
    /// </summary>
    public bool ProcessDocument(IUserStatistics statistics, string id, GoogleTakeoutUserBucketFilesManifestItem item, InternalDocument topLevelFolder)
    {
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));
        ThrowIf.Argument.IsNull(item, nameof(item));


        var hash = item.ContentHash;
        var fileName = GoogleTakeoutHelper.CleanTakeoutDriveFilename(item.LocalFileName);
        // The value from CleanAllPaths on the raw local name is the one used from here on.
        fileName = GoogleTakeoutHelper.CleanAllPaths(item.LocalFileName, '\\');

        var mimeType = StringUtil.GetMimeTypeFromExtension(StringUtil.GetExtensionSafe(fileName));

        // %2F is a URL-encoded slash, so a source URL ending in it names a path prefix listed as
        // an object rather than an actual file.
        if (item.SourceURL.EndsWith("%2F"))
        {
            Log.Debug("Do not want this doc as it is presented from the bucket, as a file but it's just part of the path for the user {id}", id);
            return false;
        }

        var documentFilter = DocumentFilter.GetDocumentToFilter(id, _user.ImportName, true, fileName, DateTime.UtcNow,
            DateTime.UtcNow, mimeType);

        if (!DocumentFilter.CheckDocumentRules(_configuration, documentFilter))
        {
            Log.Debug("Document is filtered out of migration {id}", id);
            return false;
        }

        var destination = SplitPath(fileName, "/");
        Log.Debug("Resolved usable parent path to: {ParentFolder} for folder {FileInfoFullName}", destination.Item2, destination.Item1);

        // Not including top level folder, and this document does not have a parent folder
        if (!_configuration.DocumentsTopLevelFolder && destination.Item2 == null)
        {
            return false;
        }

        // A missing size counts as 0 for the history comparison and for the stored file size.
        var alreadyProcessed = IsAlreadyMigrated(id, item.Size ?? 0, hash, statistics, out var forceRemigration);
        if (alreadyProcessed)
        {
            return false;
        }

        BuildBucketDocument(id, fileName, hash, DateTime.UtcNow, DateTime.UtcNow, destination.Item2, topLevelFolder, item.FileName,
            forceRemigration, item.Size.GetValueOrDefault());

        var isSaved = Save();
        if (isSaved)
        {
            Log.Trace("Saved file system document: {Document}", _document);
            ItemResult.SaveDocumentExportResult(_configuration, statistics, id, _userId,
                "Document " + fileName + " exported", null, 200, null, false);
        }

        return isSaved;
    }


    /// <summary>
    /// Replaces _document with a new file or folder document, then resolves its parent, folder
    /// names, destination handling and owner. Folders get an empty MIME type and stream location.
    /// Files get the given MIME type or application/vnd.google-apps.file, plus the zip index as
    /// text. acl, when given, becomes the document's byte content.
    /// </summary>
    private void BuildDocument(string id,
        string name, bool isFolder, string hash, DateTime creationTimeUtc,
        DateTime lastWriteTime, string parentFolders,
        long zipFileIndex, InternalDocument topLevelFolder, long fileSize, bool forceRemigration, byte[] acl = null, string mimeTypeToUse = null, string extension = null)
    {
        _document = new InternalDocument(_configuration, _user.ImportName)
        {
            Id = id,
            Title = name,
            IsFolder = isFolder,
            MimeType = isFolder ? string.Empty : mimeTypeToUse ?? "application/vnd.google-apps.file",
            Hash = hash,
            FileName = name,
            Extension = extension ?? "",
            FileSize = fileSize,
            OriginalLocation = id,
            IsGoogleDocument = false,
            StreamType = DocumentLocationType.GoogleTakeouts,
            StreamLocation = isFolder ? "" : zipFileIndex.ToString(),
            LastModified = lastWriteTime,
            Created = creationTimeUtc,
            FileBytes = acl ?? new byte[] { },
            ForceRemigration = forceRemigration,
        };

        // This must run after _document is assigned, because for an empty path with no top-level
        // folder GetParentFolderId writes an empty ParentFolders list onto it.
        var parentFolder = GetParentFolderId(parentFolders, topLevelFolder);

        // An empty id leaves ParentFolders as the constructor or that call left it.
        if (!string.IsNullOrEmpty(parentFolder))
        {
            _document.ParentFolders = new List<string>() {
                parentFolder
            };
        }

        InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, _user);
        // Folder names come from the raw parent path, e.g. Docs/Reports, not from the resolved id.
        _document.FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string>() { parentFolders }, _user);

        _destinationFolderProcessor?.ProcessFolderPath(_document.StreamType, !_document.IsFolder);
        _destinationFolderProcessor?.SetParentFolder(_document);

        // When the ACL holds an owner entry, its user becomes the owner email; if the migrating
        // user is to own items instead, the email is cleared and that entry is demoted to writer.
        var owner = _document.AclList.FirstOrDefault(x => x.Role.Equals("owner"));
        if (owner != null)
        {
            _document.OwnerEmail = owner.User;

            if (_configuration.DocumentsSetMigratingUserAsOwner)
            {
                _document.OwnerEmail = string.Empty;
                owner.Role = "writer";
            }
        }
    }

    /// <summary>
    /// Follows the same steps as BuildDocument for a bucket file: always a file, default MIME type,
    /// a null hash stored as empty text, and the manifest file name as the stream location.
    /// </summary>
    private void BuildBucketDocument(string id,
        string name, string hash, DateTime creationTimeUtc,
        DateTime lastWriteTime, string parentFolders, InternalDocument topLevelFolder, string zipFileIndex, bool forceRemigration, long fileSize)
    {
        _document = new InternalDocument(_configuration, _user.ImportName)
        {
            Id = id,
            Title = name,
            IsFolder = false,
            MimeType = "application/vnd.google-apps.file",
            Hash = hash ?? "",
            FileName = name,
            Extension = "",
            FileSize = fileSize,
            OriginalLocation = id,
            IsGoogleDocument = false,
            StreamType = DocumentLocationType.GoogleTakeouts,
            StreamLocation = zipFileIndex,
            LastModified = lastWriteTime,
            Created = creationTimeUtc,
            FileBytes = new byte[] { },
            ForceRemigration = forceRemigration
        };

        var parentFolder = GetParentFolderId(parentFolders, topLevelFolder);

        if (!string.IsNullOrEmpty(parentFolder))
        {
            _document.ParentFolders = new List<string>() { parentFolder };
        }

        InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, _user);
        _document.FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string>() { parentFolders }, _user);

        _destinationFolderProcessor?.ProcessFolderPath(_document.StreamType, !_document.IsFolder);
        _destinationFolderProcessor?.SetParentFolder(_document);

        var owner = _document.AclList.FirstOrDefault(acl => acl.Role.Equals("owner"));
        if (owner != null)
        {
            _document.OwnerEmail = owner.User;

            if (_configuration.DocumentsSetMigratingUserAsOwner)
            {
                _document.OwnerEmail = string.Empty;
                owner.Role = "writer";
            }
        }
    }

    /// <summary>
    /// Returns true when the item should be skipped, recording an already-migrated result under the
    /// drive message type. The decision rests only on FileUtils.ForceRemigration, given the hash
    /// last stored in migration history and the current hash and size. That answer is also handed
    /// back through forceRemigration.
    /// </summary>
    private bool IsAlreadyMigrated(string id, long fileSize, string hash, IUserStatistics statistics, out bool forceRemigration)
    {
        var migrationHistoryResult =
            DIProvider.Resolve<IMigrationHistoryWorkerManager>()
                .HadHistoryResult(_configuration, _user.ImportName, id, out var lastMigratedHash);

        forceRemigration = FileUtils.ForceRemigration(_configuration, id, lastMigratedHash, hash, fileSize);

        if (!forceRemigration)
        {
            Log.Debug("Item with id '{Id}' has already been migrated, skipping", id);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _user.ImportName,
                MessageType.GoogleUserDrive, true, true, "Already Migrated");

            return true;
        }

        Log.Debug("File '{Id}' has been modified based on hash: {ThisHash}/{LastMigratedHash}", id, hash, lastMigratedHash);
        return false;
    }


    /// <summary>
    /// Splits a path into its last segment and the segments before it, re-joined with /. Example:
    /// a/b/c.txt gives (c.txt, a/b). A path with a single segment, or none once empty entries are
    /// removed, comes back unchanged with an empty parent.
    /// </summary>
    private Tuple<string, string> SplitPath(string fileName, string divider)
    {
        var folders = SplitDirectoryTree(fileName, divider);

        if (folders.Length > 1)
        {
            var parents = folders.Take(folders.Length - 1);
            return new Tuple<string, string>(folders[folders.Length - 1],
                string.Join("/", parents));
        }

        return new Tuple<string, string>(fileName, string.Empty);
    }

    /// <summary>
    /// Returns the mapped id for a path, else derives one, e.g. Docs/Reports for import name u1
    /// gives Docs/Reports_folderu1; GetParentFolderId uses the same rule, so files and their
    /// folders agree.
    /// </summary>
    private string GetFolderId(string folderPath)
    {
        if (_folderIds.ContainsKey(folderPath))
        {
            Log.Trace("Found existing folder for {folderPath}, folderId is {folderId}", folderPath, _folderIds[folderPath]);
            return _folderIds[folderPath];
        }


        return folderPath + "_folder" + _user.ImportName;
    }

    /// <summary>
    /// Resolves a parent id in this order: mapped id, then the top-level folder's id for an empty
    /// path, then the derived id. With an empty path and no top-level folder it returns empty text
    /// and sets _document's ParentFolders to an empty list, so _document must already exist.
    /// </summary>
    private string GetParentFolderId(string folderPath, InternalDocument topLevelFolder)
    {
        if (_folderIds.ContainsKey(folderPath))
        {
            Log.Trace("Found existing folder for {folderPath}, folderId is {folderId}", folderPath, _folderIds[folderPath]);
            return _folderIds[folderPath];
        }

        // Check for a root folder and use the topLevelFolder to get the parent folder.

        if (topLevelFolder != null && string.IsNullOrEmpty(folderPath))
        {
            Log.Trace("This is a root folder and so its parent should be the topLevelFolder {topLevelFolderId}", topLevelFolder.Id);
            return topLevelFolder.Id;
        }

        var parentFolder = string.Empty;

        if (!string.IsNullOrEmpty(folderPath))
        {
            parentFolder = folderPath + "_folder" + _user.ImportName;
        }
        else
        {
            _document.ParentFolders = new List<string>(0);
        }

        return parentFolder;
    }

    /// <summary>
    /// Empty input yields no segments, and input without the divider yields itself. Otherwise empty
    /// entries are dropped, so leading, trailing or doubled dividers add no blank segments.
    /// </summary>
    private string[] SplitDirectoryTree(string directoryTreeString, string dividerString)
    {
        if (string.IsNullOrEmpty(directoryTreeString))
        {
            return new string[] { };
        }

        if (!directoryTreeString.Contains(dividerString))
        {
            return new string[] { directoryTreeString };
        }

        return directoryTreeString.Split(dividerString, StringSplitOptions.RemoveEmptyEntries);
    }
}
