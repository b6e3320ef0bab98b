/*
 * Shortens paths and records, in two dictionaries created per configuration and user, which
 * destination each source path was given, together with the parents of both paths. Truncate runs a
 * per-segment pass and then a full pass, saves the pair and then calls ValidatePath. ValidatePath
 * generates variants until it finds one that no other source holds. The original path and folder
 * flag of each call are kept in fields that ValidatePath and later steps read.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Exceptions;
using MelveVia.Migrate.Migration.Core.Interfaces;
using System.IO;
using System.Linq;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class PathTruncator
    {
        private static readonly Logger logger = LogManager.GetLogger("PathTruncator");
        /// <summary>
        /// In TruncateIndividualSegment, Parts limits a segment to MaxPathPart - 1 characters and
        /// Full limits it to FILE_NAME_LENGTH.
        /// </summary>
        public enum TruncationType : int
        {
            Parts = 0,
            Full = 1
        }
        public const int FILE_NAME_LENGTH = 11;
        public const int FORWARD_SLASH_LENGTH = 1;
        public const int MAX_PATH_PART = 128;
        public const int TRUNCATION_SIZE = 12;
        private int _maxPath = int.MaxValue;
        private int _maxPathPart = MAX_PATH_PART;
        /// <summary>
        /// Despite the name, this dictionary is keyed by destination path and holds the source
        /// path. The next one is keyed by source path and holds the destination.
        /// </summary>
        private readonly SqliteBackedDictionary<object> sourcePathToDestinationPath;
        private readonly SqliteBackedDictionary<object> destinationPathToSourcePath;
        private string _longestExistingPath;
        private bool _isFolder;
        private string _originalPath = string.Empty;

        public PathTruncator(Configuration configuration, string userId)
        {
            sourcePathToDestinationPath = new SqliteBackedDictionary<object>(configuration, userId, "pt_src_dst_paths");
            destinationPathToSourcePath = new SqliteBackedDictionary<object>(configuration, userId, "pt_dst_src_paths");
        }

        public void Clear()
        {
            sourcePathToDestinationPath?.Clear();
            destinationPathToSourcePath?.Clear();
        }

        public void Dispose()
        {
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(sourcePathToDestinationPath, "pt_src_dst_paths");
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(destinationPathToSourcePath, "pt_dst_src_paths");
        }

        public int MaxPath
        {
            get { return _maxPath; }
            set { _maxPath = value; }
        }

        public int MaxPathPart
        {
            get { return _maxPathPart; }
            set { _maxPathPart = value; }
        }

        /// <summary>
        /// This is the public interface into the truncator.
        /// </summary>
        public string Truncate(string path, bool isFolder, string longestExistingPath = null)
        {
            _longestExistingPath = longestExistingPath;
            _isFolder = isFolder;
            _originalPath = path;

            // Parts runs before Full, so the full pass works on the result of the per-segment
            // pass.
            string truncatedPath = TruncatePath(path, 0, TruncationType.Parts);
            truncatedPath = TruncatePath(truncatedPath, 0, TruncationType.Full);

            // saves into dictionary
            SaveIfChanged(path, truncatedPath);

            // validate
            truncatedPath = ValidatePath(truncatedPath, isFolder);

            // return
            return truncatedPath;
        }

        private string ValidatePath(string truncatedPath, bool isFolder)
        {
            int attempts = 0;
            
            string existingTruncatedPath = string.Empty;
            // Finds which source, if any, already holds the truncated path as its destination.
            if (this.sourcePathToDestinationPath.ContainsKey(truncatedPath))
            {
                existingTruncatedPath = sourcePathToDestinationPath[truncatedPath]?.ToString();
            }

            // An untruncated path is returned as is; comparisons here ignore case.
            if (_originalPath.Equals(truncatedPath, StringComparison.OrdinalIgnoreCase))
            {
                return truncatedPath;
            }

            // if we have this path already as truncated, return it 
            if (_originalPath.Equals(existingTruncatedPath, StringComparison.OrdinalIgnoreCase))
            {
                return truncatedPath;
            }

            logger.Debug("Path Truncator:  Setting _originalPath: {_originalPath} to _existingTruncatedPath: {existingTruncatedPath}", _originalPath, existingTruncatedPath);

            // Each attempt builds a new variant from the previous one. After 1000 variants that
            // are all held by other sources, the method throws.
            for (; attempts < 1000; attempts++)
            {
                logger.Debug("Path truncator attempts");
                string destVariant = TruncateBothSides(truncatedPath, isFolder);

                logger.Debug("Path Truncator:  Orig destVariant path: {truncatedPath} destVariant: {destVariant}", truncatedPath, destVariant);

                // see if this already exists; a variant this source already owns is its own
                if (!sourcePathToDestinationPath.TryGetValue(destVariant, out var owner) || _originalPath.Equals(owner?.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // A variant is accepted when no source holds it yet or when the source holding
                    // it is this call's original path; the mapping is then recorded both ways with
                    // its parent paths.
                    logger.Debug("Path Truncator:  About to set _pathToSource[_Path]: qualifiedPath: {destVariant}", destVariant);
                    // does not exist, set 
                    destinationPathToSourcePath[_originalPath] = destVariant; // map so we can get back to this path

                    logger.Debug("Path Truncator:  Setting _Path: {_originalPath} to  qualifiedPath: {destVariant}", _originalPath, destVariant);
                    SaveIfChanged(_originalPath, destVariant);  // maps both ways                        

                    logger.Debug("Path Truncator returning from ValidatePath():  Path: {destVariant}", destVariant);
                    return destVariant;
                }
                else
                {
                    logger.Debug("Path Truncator:  Validated Path special: _seenPath: {truncatedPath}  qualifiedPath: {destVariant}", truncatedPath, destVariant);
                    // The variant is held by another source, so the next attempt builds on it.
                    truncatedPath = destVariant; // loop again with this path
                }
            }
            throw new PathTruncationException($"{_originalPath} remained a conflict after {attempts} validations");
        }

        private string TruncateIndividualSegment(TruncationType truncationType, string path, bool isFolder)
        {
            // With the default MaxPathPart of 128, Parts allows 127 characters, while Full allows
            // 11.
            int truncationLength = truncationType == TruncationType.Parts ? MaxPathPart - 1 : FILE_NAME_LENGTH;
            // Path.GetInvalidFileNameChars includes both slash characters, so they are removed and
            // the input is handled as a single segment.
            path = new string(path.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).Where(c => !Path.GetInvalidPathChars().Contains(c)).ToArray());
            string pathOut = isFolder ? path : path.GetFileNameWithoutExtensionSafe();
            string extension = isFolder ? string.Empty : path.GetExtensionSafe();
            // The extension budget counts one extra character for a slash. For "report.docx" with
            // limit 11, the name keeps 3 characters so that the name, "..." and the extension fit
            // the limit.
            int extensionLength = extension.Length + FORWARD_SLASH_LENGTH;
            if (path.Length > truncationLength)
            {
                // For a 200-character folder name under Parts, the extension is empty, so the name
                // is cut to 127 - 0 - 3 = 124 characters and "..." is appended, giving 127.
                if (extensionLength <= truncationLength)
                {
                    // The appended "..." is counted against the limit together with the extension.
                    pathOut = pathOut.SafelyTruncateUtf16String(Math.Max(0, truncationLength - extension.Length - "...".Length)) + "...";
                }
                else
                {
                    // When the extension plus one does not fit within the limit, the segment is
                    // kept apart from the removed characters.
                    logger.Debug("Complex handling not implemented, full path we can't truncate is: {path}", path);
                }
            }

            path = pathOut + extension;
            return path;
        }

        private void SaveIfChanged(string path, string pathOut)
        {
            // Nothing is written when the destination already has an owner, so the first source
            // mapped to a destination keeps it.
            if (!sourcePathToDestinationPath.ContainsKey(pathOut))
            {
                sourcePathToDestinationPath[pathOut] = path;  // maps both ways
                destinationPathToSourcePath[path] = pathOut;

                // Walks up both paths one level at a time. For "a/b/c" to "x/y/z" it maps "x/y" to
                // "a/b" and then "x" to "a", and stops when the source has no slash left.
                while (true)
                {
                    string firstElementIn;
                    string lastElementIn;
                    string firstElementOut;
                    string lastElementOut;
                    PathHelper.GetPathParts(path, out firstElementIn, out lastElementIn);
                    PathHelper.GetPathParts(pathOut, out firstElementOut, out lastElementOut);

                    if (lastElementIn is null)
                    {
                        break;
                    }

                    // Parent mappings are overwritten without checking for an existing owner,
                    // unlike the full path above.
                    sourcePathToDestinationPath[firstElementOut] = firstElementIn;  // maps both ways
                    destinationPathToSourcePath[firstElementIn] = firstElementOut;

                    path = firstElementIn;
                    pathOut = firstElementOut;
                }
            }
        }
    }
}
