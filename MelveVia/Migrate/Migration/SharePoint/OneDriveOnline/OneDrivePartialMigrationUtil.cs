/*
 * Creates folder documents for a partial-migration import from the folder path stored on each
 * non-original document, then points those documents at the new folders. Original entries are
 * loaded first, and the first one whose parent list holds the root marker "\\" stands for the
 * existing location. Modified entries are split into folder/parent-path pairs and collected into
 * one dictionary keyed by full path. Folders are linked to their parents through that dictionary
 * and saved. A second pass over the modified entries then sets each document's parent to the
 * matching folder. The dictionary must be complete before linking starts, because parents are
 * found only by key lookup.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.OneDriveOnline
{
    /// <summary>
    /// Utility class for OneDrive partial migration folder structure operations.
    /// </summary>
    public static class OneDrivePartialMigrationUtil
    {
        private static readonly Logger logger = LogManager.GetLogger("MelveVia.Migrate.Migration.SharePoint.OneDrive.PartialMigrationUtil");

        /// <summary>
        /// Builds and saves internal documents for folders in the original document's location path
        /// that don't exist in the internal database. This ensures all folder paths are represented
        /// in the migration database for partial migration scenarios.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="importName">The import name.</param>
        /// <param name="dbAccess">The database access.</param>
        public static void BuildAndSaveFolderStructure(
            Configuration configuration,
            string importName,
            IDbAccess dbAccess)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));

            // A non-partial configuration is reported and left alone; the database is not read or
            // written.
            if (!configuration.IsPartialMigration)
            {
                logger.Warn("Configuration should be partial migration: {0}", typeof(OneDrivePartialMigrationUtil).FullName);
                return;
            }

            var originalDocuments = new Dictionary<string, InternalDocument>();
            var importIds = dbAccess.GetEntries(new Dictionary<string, object>
            {
                { TableEntry.TAG_IMPORT, importName },
                { TableEntry.TAG_ORIGINAL, true }
            }, false).Select(p => p.Id);
            foreach (var importId in importIds)
            {
                var internalDoc = new InternalDocument(configuration, importName, dbAccess);
                if (internalDoc.Load(importId))
                {
                    // Entries are keyed by document Id, so a repeated Id keeps the last loaded
                    // entry.
                    originalDocuments[internalDoc.Id] = internalDoc;
                }
            }
            // Dictionary order decides which match is taken when several originals sit at the
            // root.
            var originalSharePointLocation = originalDocuments?.FirstOrDefault(p => p.Value.ParentFolders != null && p.Value.ParentFolders.Contains("\\")).Value;
            if (originalSharePointLocation != null)
            {
                logger.Trace("Original SP location exists: {0}", originalSharePointLocation.FileName);
            }

            var modifiedDocIds = new Dictionary<string, string>();
            var statusFilter = new Dictionary<string, object>
            {
                { TableEntry.TAG_IMPORT, importName },
                { TableEntry.TAG_ORIGINAL, false }
            };
            // This sequence is enumerated again in the second pass below.
            var modifiedImportIds = dbAccess.GetEntries(statusFilter, false).Select(p => p.Id);
            var foldersToCreate = new Dictionary<string, InternalDocument>();
            foreach (var modifiedImportId in modifiedImportIds)
            {
                var internalDoc = new InternalDocument(configuration, importName, dbAccess);
                if (!internalDoc.Load(modifiedImportId))
                {
                    logger.Warn("Document file could not be loaded: {id}", modifiedImportId);
                    continue;
                }

                if (internalDoc.ParentFolders == null || !internalDoc.ParentFolders.Any() ||
                    internalDoc.FolderNames == null || !internalDoc.FolderNames.Any())
                {
                    // make sure we process only documents with a valid folder hierarchy
                    continue;
                }

                // Only the first FolderNames entry is treated as the document's folder path.
                var exportFileName = internalDoc.FolderNames.First();
                logger.Trace("Processing path: {id} - {location}", internalDoc.Id, exportFileName);
                // For "A\B\C" the result is ("C","A\B"), ("B","A"), ("A",""), from the deepest
                // folder up to the top.
                var locationPathComponents = SplitFolderPath(exportFileName);
                if (locationPathComponents.Count <= 0)
                {
                    continue;
                }

                foreach (var (folderName, folderPath) in locationPathComponents)
                {
                    var newInternalDocument = new InternalDocument(configuration, importName, dbAccess)
                    {
                        FileBytes = []
                    };

                    var parentFolderId = folderPath;
                    var impName = string.Empty;
                    newInternalDocument.Id = Guid.NewGuid().ToString();
                    newInternalDocument.IsFolder = true;
                    // A top-level folder is keyed by its bare name and has no FolderNames. A
                    // nested folder is keyed by parent path + '\' + name, and its FolderNames
                    // holds the parent path, which is exactly its parent's key.
                    if (string.IsNullOrEmpty(parentFolderId))
                    {
                        impName = folderName ?? string.Empty;
                    }
                    else
                    {
                        impName = folderPath + '\\' + folderName;
                        newInternalDocument.FolderNames = new List<string> { folderPath };
                    }
                    // The first folder created for a path wins. Later duplicates, and their fresh
                    // Guids, are dropped. Key matching is case-sensitive.
                    if (foldersToCreate.ContainsKey(impName))
                    {
                        logger.Trace("Folder already exists in folders to create: {0}", impName);
                        continue;
                    }
                    newInternalDocument.FileName = folderName;
                    newInternalDocument.OriginalLocation = impName;

                    // Folder with the same location will have the same id as document (in order for doc to get updated later in this method)
                    if (originalSharePointLocation != null && IsSameLocation(newInternalDocument.OriginalLocation, originalSharePointLocation.FileName))
                    {
                        // Children of this path get the original document's Id as their parent,
                        // because the original entry itself is stored under the key.
                        foldersToCreate[impName] = originalSharePointLocation;
                    }
                    else
                    {
                        foldersToCreate[impName] = newInternalDocument;
                        logger.Trace("Adding folder {folderName} to folders to create: {impName}", newInternalDocument.FileName, impName);
                    }
                }
            }
            {
                // Ids were fixed when each folder was created, so folders can be linked in any
                // order. Only the values' properties change here, so enumerating the dictionary
                // stays valid.
                foreach (var doc in foldersToCreate)
                {
                    // A parent is resolved through its full-path key, so "A\B" becomes the parent
                    // of "A\B\C". The parent's Id is stored.
                    if (doc.Value.FolderNames != null && doc.Value.FolderNames.Any() &&
                        foldersToCreate.TryGetValue(doc.Value.FolderNames.First(), out var parentFolder))
                    {
                        doc.Value.ParentFolders = [parentFolder.Id];
                        logger.Trace("{docName}: updated with parent {parentFolder}", doc.Value.FileName, parentFolder.OriginalLocation);
                    }
                    // An empty parent list gets the same root marker that was used when choosing
                    // the original location.
                    if (doc.Value.ParentFolders?.Count == 0)
                    {
                        // if no parent folder, add to root
                        doc.Value.ParentFolders = ["\\"];
                        logger.Trace("{docName}: no parent folder found, added to {parentFolder}", doc.Value.FileName, "\\");
                    }
                    // The original location entry is already in the database and is not saved
                    // again. Only the newly created folders are written.
                    if (doc.Value.Id != originalSharePointLocation?.Id && doc.Value.Save(true))
                    {
                        logger.Trace("Internal document added for folder '{folderName}': {path}", doc.Value.FileName, doc.Value.OriginalLocation);
                    }
                }

                // A document whose first FolderNames entry is "A\B" gets the Id of the folder
                // keyed "A\B", which is folder B inside A. Documents whose path matches no key
                // keep their existing ParentFolders.
                foreach (var modifiedImportId in modifiedImportIds)
                {
                    var internalDoc = new InternalDocument(configuration, importName, dbAccess);
                    if (!internalDoc.Load(modifiedImportId))
                    {
                        logger.Warn("Document file could not be loaded: {id}", modifiedImportId);
                        continue;
                    }
                    if (internalDoc.FolderNames != null && internalDoc.FolderNames.Any() &&
                        foldersToCreate.TryGetValue(internalDoc.FolderNames.First(), out var folderDocument))
                    {
                        // update parent folder id for the document to be the id of the newly created folder
                        internalDoc.ParentFolders = [folderDocument.Id];
                        if (internalDoc.Save(true))
                        {
                            logger.Trace("Parent folder added for document '{folderName}': {folderId} - {path}", internalDoc.FileName, folderDocument.Id, folderDocument.OriginalLocation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty input gives an empty list. Empty segments from repeated or leading
        /// backslashes are dropped, so "\A\\B" splits like "A\B".
        /// </summary>
        internal static List<(string folderName, string folderPath)> SplitFolderPath(string location)
        {
            var result = new List<(string folderName, string folderPath)>();
            if (!string.IsNullOrEmpty(location))
            {
                var folders = location.Split('\\', StringSplitOptions.RemoveEmptyEntries).ToList();
                do
                {
                    // Folder names are trimmed, but the parent path on the next line is joined
                    // from the untrimmed segments.
                    var name = folders.Last()?.Trim();
                    folders.RemoveAt(folders.Count - 1); // Remove the last item

                    result.Add((name, string.Join("\\", folders)));
                }
                while (folders.Count > 0);
            }
            return result;
        }

        /// <summary>
        /// Determines whether two location paths are equal, ignoring case.
        /// </summary>
        internal static bool IsSameLocation(string componsedPath, string locationPath)
        {
            // Comparison uses the invariant culture and ignores case, so "Docs\Reports" matches
            // "docs\reports".
            return string.Compare(componsedPath, locationPath, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
