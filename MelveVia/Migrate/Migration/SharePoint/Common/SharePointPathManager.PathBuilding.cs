using MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// The path building half: the destination path of a document from its parents, and the
    /// validated, truncated form of a path.
    /// </summary>
    public partial class SharePointPathManager
    {
        /// <summary>
        /// The path of a folder, or of a file's folder: the stored path of the nearest ancestor
        /// already migrated, followed by the names of the parents still to be created. The folders
        /// on the way go into foldersHierarchy by path; "/" stands for the library's root.
        /// </summary>
        private string GetPath(
            InternalDocument document,
            Dictionary<string, InternalDocument> foldersHierarchy,
            List<string> parentFolders,
            List<string> folders)
        {
            foldersHierarchy ??= new Dictionary<string, InternalDocument>(StringComparer.OrdinalIgnoreCase);
            parentFolders ??= new List<string>();
            folders ??= new List<string>();

            var start = document;
            if (!document.IsFolder)
            {
                var parentId = document.ParentFolders?.FirstOrDefault();
                if (string.IsNullOrEmpty(parentId) || OneDriveExtensions.Root.Equals(parentId) ||
                    !_folderMap.TryGetValue(parentId, out start))
                {
                    return "/";
                }
            }

            var path = GetPathCore(start, foldersHierarchy, parentFolders, folders);
            return string.IsNullOrEmpty(path) ? "/" : path;
        }

        /// <summary>
        /// Appends the names of the parents to create (root first) to the path of the nearest
        /// migrated ancestor, recording each folder under its path. A parent that is not in the
        /// folder map breaks the chain: it is blocked, so that its children go to the orphan folder,
        /// and the path built so far is dropped.
        /// </summary>
        private void DiscoverOrphanedParents(
            Dictionary<string, InternalDocument> outFoldersHierarchy,
            List<string> outParentFolders,
            ref string documentId)
        {
            foreach (var parentLocation in outParentFolders)
            {
                if (!_folderMap.TryGetValue(parentLocation, out var parentFolder))
                {
                    _logger.Debug("Parent folder {0} is not known, its items are orphaned", parentLocation);
                    _blockedItemlIds.Add(parentLocation);
                    documentId = string.Empty;
                    return;
                }

                var parentPath = string.IsNullOrEmpty(documentId) || "/".Equals(documentId)
                    ? parentFolder.FileName
                    : $"{documentId.TrimEnd('/')}/{parentFolder.FileName}";
                documentId = parentPath;

                if (!outFoldersHierarchy.ContainsKey(parentPath))
                {
                    outFoldersHierarchy.Add(parentPath, parentFolder);
                }
            }
        }

        /// <summary>
        /// Validates and truncates each folder of the path below the nearest migrated ancestor,
        /// whose stored path is already valid. Gives null for a path that cannot be attributed
        /// (empty, below no known ancestor).
        /// </summary>
        private string ResolvePath(string path, string closestAncestorInMigration, InternalDocument document)
        {
            if (string.IsNullOrEmpty(path) || "/".Equals(path))
            {
                return IsRootOrEmpty(closestAncestorInMigration) && document.IsFolder ? null : path;
            }

            var segments = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var resolved = string.Empty;
            var pathSoFar = string.Empty;
            var ancestor = IsRootOrEmpty(closestAncestorInMigration) ? string.Empty : closestAncestorInMigration.Trim('/');

            foreach (var segment in segments)
            {
                pathSoFar = string.IsNullOrEmpty(pathSoFar) ? segment : $"{pathSoFar}/{segment}";

                // The migrated ancestor keeps its stored name; below it every folder is checked.
                if (!string.IsNullOrEmpty(ancestor) &&
                    (ancestor.Equals(pathSoFar, StringComparison.OrdinalIgnoreCase) ||
                     ancestor.StartsWith(pathSoFar + "/", StringComparison.OrdinalIgnoreCase)))
                {
                    resolved = pathSoFar;
                    continue;
                }

                var validPath = _pathValidator.ValidPath(string.IsNullOrEmpty(resolved) ? segment : $"{resolved}/{segment}");
                resolved = _pathTruncator.Truncate(validPath.Replace('\\', '/').Trim('/'), true, null).Trim('/');
            }

            return resolved;
        }
    }
}
