/*
 * Rebuilds a folder map so that each document has one parent and a slash-separated folder path,
 * then passes groups of same-named siblings to a subclass to choose targets. ProcessToDictionary
 * is the entry point and runs three steps in order. First, a recursive walk from the root id
 * rewrites each reached document's parent, folder name and location and records it by Id. Second,
 * those records are merged back into the map. Third, entries that share a first parent and trimmed
 * title are grouped. The map instance passed in is mutated in place and returned.
 */
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.Constants;

namespace MelveVia.Migrate.Migration.Core;

public abstract partial class MultipleParentDuplicateItemResolver
{
    private readonly Dictionary<string, string> _pathWisePriorityFolderChest = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Filled by CombinePathWithParentFolder during the walk and keyed by document Id with the
    /// default comparer, so a later visit of the same Id replaces the earlier record.
    /// </summary>
    private readonly Dictionary<string, InternalDocument> _multiFolderMapDocuments = [];
    /// <summary>
    /// This is the caller's dictionary, not a copy. All steps mutate it, and ProcessToDictionary
    /// returns it.
    /// </summary>
    protected Dictionary<string, InternalDocument> _foldermap;
    protected Configuration _configuration;

    protected MultipleParentDuplicateItemResolver(Dictionary<string, InternalDocument> foldermap,
        Configuration configuration)
    {
        ThrowIf.Argument.IsNull(foldermap, nameof(foldermap));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        _foldermap = foldermap;
        _configuration = configuration;
    }


    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(nameof(MultipleParentDuplicateItemResolver));

    /// <summary>
    /// Walks depth-first. Each entry whose ParentFolders contains parentId is appended to ids, and
    /// then its own dictionary key is used as the next parent id.
    /// </summary>
    public static void GetFoldersRecursive(string parentId, Dictionary<string, InternalDocument> foldermap,
        List<InternalDocument> ids)
    {
        foreach (var doc in foldermap.Where(c => c.Value.ParentFolders.Contains(parentId)))
        {
            ids.Add(doc.Value);
            GetFoldersRecursive(doc.Key, foldermap, ids);
        }
    }

    /// <summary>
    /// The order matters: duplicate grouping reads the FolderNames and ParentFolders that the walk
    /// and merge have just rewritten.
    /// </summary>
    public Dictionary<string, InternalDocument> ProcessToDictionary()
    {
        InitializeAndReprocessFolderMaps();
        MapPathBasedOnDuplicates();
        LogStateOfAllDocuments();

        return _foldermap;
    }

    private void LogStateOfAllDocuments()
    {
        if (Logger.IsDebugEnabled && _foldermap?.Count > 0)
        {
            Logger.Debug("Count of _multiFolderMapDocuments {Count}", _foldermap.Count);
            // Batches bound the size of each debug entry. For example, with 12000 entries, batches
            // start at 0, 5000 and 10000, and the loop stops once skip reaches 15000.
            var batchSize = 5000;
            var skip = 0;
            do
            {
                Logger.Debug(string.Join(Constants.NewLineConstant, _foldermap.Skip(skip).Take(batchSize).Select(c => $"{c.Value} ")));
                skip += batchSize;
            }
            while (skip <= _foldermap.Count);
            Logger.Debug("NumberOfGroups {Count}", _foldermap.Count);
        }
    }

    /// <summary>
    /// A child is found by matching the parent's resolved location, not its map key. Each recursion
    /// passes the document's location as the next parent id and its combined path as the next
    /// parent name.
    /// </summary>
    public void ProcessFolderMap(string parentFolderId, string parentFolderName)
    {
        // The matches are materialised first, because CombinePathWithParentFolder reassigns
        // ParentFolders on these same documents while the loop runs.
        var documents = _foldermap.Select(c => c.Value).Where(c => c.ParentFolders.Contains(parentFolderId)).ToList();
        foreach (var document in documents)
        {
            var generatedId = GetDocumentOriginalLocation(document);
            foreach (var parentFolder in document.ParentFolders.Where(c => c == parentFolderId))
            {
                var parentFolderPath = CombinePathWithParentFolder(parentFolder, parentFolderName, document);
                ProcessFolderMap(generatedId, parentFolderPath);
            }
        }
    }

    /// <summary>
    /// For cloud storage exports, a non-empty CloudStorageOriginalLocation wins. Otherwise
    /// OriginalLocation is used, and it may itself be null.
    /// </summary>
    private string GetDocumentOriginalLocation(InternalDocument c)
    {
        var generatedId = c.OriginalLocation;
        if (_configuration.IsCloudStorageExport() && !string.IsNullOrEmpty(c.CloudStorageOriginalLocation))
            generatedId = c.CloudStorageOriginalLocation;
        return generatedId;
    }

    private void MapPathBasedOnDuplicates()
    {
        try
        {
            // A null Title adds nothing to the key, so such entries group by parent alone. Groups
            // with one member are discarded by Skip(1).Any().
            var groupedMultipleParentDocuments = _foldermap.GroupBy(c => c.Value.ParentFolders.FirstOrDefault() + c.Value.Title?.Trim(), StringComparer.OrdinalIgnoreCase)
                .Where(c => c.Skip(1).Any()).ToDictionary(c => c.Key, c => c);

            Logger.Debug("groupedMultipleParentDocuments initialized {Count}", groupedMultipleParentDocuments.Count);
            // Groups are handled shortest key first, so the order in which UpdateFolderMap runs
            // does not depend on the dictionary's order.
            foreach (var groupedMultipleParentDocument in groupedMultipleParentDocuments.OrderBy(c => c.Key.Length))
            {
                Logger.Debug("groupedMultipleParentDocument {Key}", groupedMultipleParentDocument.Key);
                // Shorter paths come first, then older Created values, then Id compared ordinally.
                // This gives the subclass the same ordering on every run.
                var pathInternalDocuments = groupedMultipleParentDocument.Value.Select(c =>
                    new PathInternalDocument(GetFolderPath(c.Value.FolderNames, c.Value.Title), c.Value)
                ).OrderBy(c => c.Path.Length).ThenBy(c => c.Document.Created).ThenBy(c => c.Document.Id, StringComparer.Ordinal).ToList();

                var recursiveFilteredMapDestinationFilteredWithDocuments = MapDestinationToSourceIfExists(pathInternalDocuments);

                foreach (var validTarget in recursiveFilteredMapDestinationFilteredWithDocuments)
                {
                    var currentFolderPath = validTarget.Path?.Trim();
                    UpdateFolderMap(currentFolderPath, validTarget.Document);
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.Warn("Error while mapping folder path {Error}", ex.Message);
            throw;
        }
    }

    public abstract List<PathInternalDocument> MapDestinationToSourceIfExists(
        List<PathInternalDocument> duplicatePathsDocuments);

    /// <summary>
    /// The walk starts at the root id with an empty parent name, so top-level paths carry no
    /// leading folder.
    /// </summary>
    private void InitializeAndReprocessFolderMaps()
    {
        ProcessFolderMap(DocumentConstants.SharePointRootId, string.Empty);
        Logger.Debug("Count of _multiFolderMapDocuments {Count}", _multiFolderMapDocuments.Count);

        if (_configuration.IsCloudStorageExport())
        {
            // For cloud exports the old keys are dropped. Only documents reached by the walk are
            // put back, keyed by their resolved location.
            _foldermap.Clear();
        }

        UpdateFolderMapBasedOnUniqueDocumentIds();
        Logger.Debug("Count of _multiFolderMapDocuments updated {Count}", _foldermap.Count);

        foreach (var multiFolderMapDocument in _multiFolderMapDocuments)
        {
            var key = GetDocumentOriginalLocation(multiFolderMapDocument.Value);
            // An existing key is kept, so the deepest-path choice made just before is never
            // overwritten here.
            if (!_foldermap.ContainsKey(key))
            {
                _foldermap[key] = multiFolderMapDocument.Value;
                Logger.Debug("Added {DocumentId} to _foldermap", key);
            }
        }
    }


    private void UpdateFolderMapBasedOnUniqueDocumentIds()
    {
        try
        {
            // The grouping is case-insensitive while the source dictionary is case-sensitive. A
            // group therefore holds several records only when their Ids differ in letter case.
            var duplicateItems = _multiFolderMapDocuments.GroupBy(c => c.Value.Id, StringComparer.OrdinalIgnoreCase)
                .Where(c => c.Any())
                .ToDictionary(c => c.Key, c => c);
            Logger.Debug("Fixing duplicate items");
            foreach (var duplicate in duplicateItems)
            {
                try
                {
                    Logger.Debug("duplicate {Key}", duplicate.Value.Key);
                    // Picks the record whose first folder name has the most '/' segments. For
                    // example, "A/B" (2) beats "A" (1). On a tie, the first in enumeration order
                    // is kept.
                    var finestPath =
                        duplicate.Value.OrderByDescending(c => c.Value.FolderNames.FirstOrDefault().Split('/', StringSplitOptions.None).Count()).FirstOrDefault();
                    _foldermap[finestPath.Value.OriginalLocation] = finestPath.Value;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.Warn(ex, "Error while updating folder map based on unique document ids {Error}", ex.Message);
            throw;
        }

        Logger.Debug($"Fixing duplicate items done");
    }



    /// <summary>
    /// Joins parent path and title with one slash and strips any leading slashes. For example,
    /// "A/B" with "c.txt" gives "A/B/c.txt", and an empty parent with "Docs" gives "Docs".
    /// FolderNames is set to the containing folder, not to this combined path.
    /// </summary>
    private string CombinePathWithParentFolder(string parentFolder, string parentFolderName, InternalDocument document)
    {
        var parentPath = parentFolderName;
        if (!string.IsNullOrEmpty(parentPath))
        {
            parentPath += "/";
        }

        parentPath += document.Title;
        if (!parentPath.StartsWith('/'))
            parentPath = '/' + parentPath;

        parentPath = parentPath.TrimStart('/');
        document.OriginalLocation = GetDocumentOriginalLocation(document);
        document.FolderNames = [parentFolderName];
        document.ParentFolders = [parentFolder];
        _multiFolderMapDocuments[document.Id] = document;
        return parentPath;
    }


    /// <summary>
    /// Replaces the first whole-segment match of targetOdPath inside the alphabetically first
    /// folder name. If nothing matches, FolderNames is left unchanged.
    /// </summary>
    private List<string> UpdateFolderPathLocation(string targetOdPath, InternalDocument validTarget, string replaceWith)
    {
        try
        {
            string targetPath = validTarget.FolderNames.OrderBy(c => c).FirstOrDefault();
            targetPath = targetPath != null && !targetPath.StartsWith('/') ? "/" + targetPath : targetPath;
            targetOdPath = targetOdPath != null && !targetOdPath.StartsWith('/') ? "/" + targetOdPath : targetOdPath;
            var pathIndex = targetPath.IndexOf(targetOdPath);
            // A match counts only if the next character is '/' or the end of the string. For
            // example, in "/Shared/Docs2/Docs", the search for "/Docs" skips index 7 (followed by
            // '2') and accepts index 13. Replacing that match with "/Archive" yields
            // "Shared/Docs2/Archive".
            while (pathIndex != -1 && !targetOdPath.EndsWith('/') && pathIndex + targetOdPath.Length < targetPath.Length && targetPath[pathIndex + targetOdPath.Length] != '/')
                pathIndex = targetPath.IndexOf(targetOdPath, pathIndex + 1);
            if (pathIndex != -1)
            {
                var path = (targetPath.Substring(0, pathIndex) + replaceWith + targetPath.Substring(pathIndex + targetOdPath.Length)).Trim().TrimStart('/');
                Logger.Debug("Resolved {TargetPath} for {DocumentId}", targetOdPath, validTarget.Id);
                validTarget.FolderNames.Clear();
                validTarget.FolderNames.Add(path);
                Logger.Debug("Resolved {TargetPath} with {Path} for {DocumentId}", targetOdPath, path, validTarget.Id);
            }
        }
        catch (System.Exception ex)
        {
            Logger.Warn("Error while updating folder path location {Error}", ex.Message);
            throw;
        }

        // Returns the same list instance held by validTarget, whether or not it was changed.
        return validTarget.FolderNames;
    }

}
