namespace MelveVia.Migrate.Migration.Core;

// The half of MultipleParentDuplicateItemResolver that holds the path a
// document is grouped under and the write-back of a group's resolved targets.
public abstract partial class MultipleParentDuplicateItemResolver
{
    /// <summary>
    /// The path of a document within its single expanded parent: "/" + folder path + "/" + title,
    /// with the first folder name in ordinal order (the one UpdateFolderPathLocation also reads).
    /// A document without folder names sits at the root.
    /// </summary>
    private static string GetFolderPath(List<string> folderNames, string title)
    {
        string folder = folderNames?.Where(c => c != null).OrderBy(c => c, StringComparer.Ordinal).FirstOrDefault() ?? string.Empty;
        folder = folder.Trim().Trim('/');
        string name = title?.Trim() ?? string.Empty;
        return folder.Length == 0 ? "/" + name : "/" + folder + "/" + name;
    }

    /// <summary>
    /// Writes one resolved target back to the folder map. Targets arrive in priority order, so
    /// the first document to claim a path keeps it and is written to the map: a later document of
    /// the same group with the same path is not written again, its entry stays as it was.
    /// </summary>
    private void UpdateFolderMap(string currentFolderPath, InternalDocument document)
    {
        if (document == null || string.IsNullOrEmpty(currentFolderPath))
        {
            return;
        }

        string key = GetDocumentOriginalLocation(document);
        if (_pathWisePriorityFolderChest.TryGetValue(currentFolderPath, out string holder)
            && !string.Equals(holder, key, StringComparison.OrdinalIgnoreCase))
        {
            Logger.Debug("{Path} is held by {Holder}; {DocumentId} is left as it was", currentFolderPath, holder, document.Id);
            return;
        }

        _pathWisePriorityFolderChest[currentFolderPath] = key;
        _foldermap[key] = document;
        Logger.Debug("{DocumentId} holds {Path}", document.Id, currentFolderPath);
    }
}

/// <summary>
/// Ids shared by the document folder maps.
/// </summary>
public static class DocumentConstants
{
    /// <summary>
    /// The parent id of the items at the top of an exported drive (InternalDocument.ROOT_FOLDER).
    /// </summary>
    public const string SharePointRootId = InternalDocument.ROOT_FOLDER;
}
