using System;

using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public abstract class PathValidator : IDisposable
    {
        /// <summary>
        /// Stands in for an empty path segment.
        /// </summary>
        public const string EmptySegmentPlaceholder = "_";
        private readonly SqliteBackedDictionary<object> sourcePathToDestinationPath;
        private readonly SqliteBackedDictionary<object> destinationPathToSourcePath;
        protected bool _isFolder;
        private string existingPath;

        /// <summary>
        /// Subclasses map one path segment to a name acceptable at the destination.
        /// </summary>
        public abstract string ValidateItem(string item);

        protected PathValidator(Configuration configuration, string userId)
        {
            sourcePathToDestinationPath = new SqliteBackedDictionary<object>(configuration, userId, "pv_src_dst_paths")
            {
                CacheSize = 0 // * seeing odd behavior, decided to turn off cache for testing because it wasn't obviously helping in limited testing provided.
            };

            destinationPathToSourcePath = new SqliteBackedDictionary<object>(configuration, userId, "pv_dst_src_paths")
            {
                CacheSize = 0 // * seeing odd behavior, decided to turn off cache for testing because it wasn't obviously helping in limited testing provided.
            };
        }

        private static readonly Logger logger = LogManager.GetLogger("PathValidator");

        public string ValidatePath(string pathToValidate, bool isFolder)
        {
            this._isFolder = isFolder;
            // Looks up a known mapping first, then validates only the last segment; parent
            // segments use their stored mapping when one exists, else are taken as they are.
            string pathOut = ValidateItemIfNeededAndReturnMapping(pathToValidate);
            while (sourcePathToDestinationPath.ContainsKey(pathOut) && sourcePathToDestinationPath[pathOut]?.ToString() != pathToValidate)
                pathOut = AppendSuffixToLastElement(pathOut, isFolder);
            SaveIfChanged(pathToValidate, pathOut);
            return pathOut;
        }

        public void PathExistsInDestination(string existingPath)
        {
            this.existingPath = existingPath;
        }

        private string ValidateItemIfNeededAndReturnMapping(string path)
        {
            // The map is keyed by source path despite its name, matching what SaveIfChanged
            // writes.
            if(destinationPathToSourcePath.ContainsKey(path))
                return destinationPathToSourcePath[path]?.ToString();

            PathHelper.GetPathParts(path, out var parentPath, out var lastElement);
            
            if (lastElement is not null)
                return ValidateItemIfNeededAndReturnMapping(path, lastElement, parentPath);
            
            // A path with no slash is returned unchanged without calling ValidateItem.
            return path;
        }
        
        private string ValidateItemIfNeededAndReturnMapping(string path, string lastElement, string parentPath)
        {
            //last element gets validated regardless
            string validatedLastElement = ValidateItem(lastElement);
            // A path like "name/x" uses its parent's stored mapping when one exists, while "/x"
            // becomes "/" plus the validated name because the parent is empty.
            if (!string.IsNullOrEmpty(parentPath) && destinationPathToSourcePath.ContainsKey(parentPath))
                parentPath = destinationPathToSourcePath[parentPath]?.ToString();
            path = $"{parentPath}/{validatedLastElement}";
            return path;
        }

        private string AppendSuffixToLastElement(string path, bool isFolder)
        {
            PathHelper.GetPathParts(path, out var parentPath, out var lastElement);
            string justName = isFolder ? lastElement : lastElement.GetFileNameWithoutExtensionSafe();
            string justExtension = isFolder ? string.Empty : lastElement.GetExtensionSafe();
            // Produces "parent/name_ext" with the dot of the extension replaced by an underscore;
            // "a/b.txt" becomes "a/b_txt".
            return $"{parentPath}/{justName}_{justExtension}";
        }

        private void SaveIfChanged(string path, string pathOut)
        {
            // ValidatePath has already moved a later source off a destination that another
            // source owns, so a destination found here is already this source's own.
            if (!sourcePathToDestinationPath.ContainsKey(pathOut))
            {
                sourcePathToDestinationPath[pathOut] = path; // maps both ways
                destinationPathToSourcePath[path] = pathOut;

                // Records each ancestor in both maps, walking up one slash at a time until the
                // source path has none left.
                while (true)
                {
                    PathHelper.GetPathParts(path, out var firstElementIn, out var lastElementIn);
                    PathHelper.GetPathParts(pathOut, out var firstElementOut, out var lastElementOut);

                    if (lastElementIn is null)
                        break;

                    sourcePathToDestinationPath[firstElementOut] = firstElementIn; // maps both ways
                    destinationPathToSourcePath[firstElementIn] = firstElementOut;

                    path = firstElementIn;
                    pathOut = firstElementOut;
                }
            }
        }

        public virtual void Dispose()
        {
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(sourcePathToDestinationPath, "pv_src_dst_paths");
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(destinationPathToSourcePath, "pv_dst_src_paths");
        }
    }
}
