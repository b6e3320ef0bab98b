using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Core
{
    // The half of PathTruncator that holds the segment walk behind Truncate and the variant maker
    // behind ValidatePath.
    public partial class PathTruncator
    {
        private static readonly Regex VariantCounter = new Regex(@"^(.*)~(\d+)$", RegexOptions.Compiled);

        /// <summary>
        /// Parts passes every segment from startIndex on through TruncateIndividualSegment, so each
        /// keeps under MaxPathPart. Full leaves the path alone while it fits MaxPath; otherwise it
        /// cuts segments to FILE_NAME_LENGTH one at a time from startIndex on, parents first, and
        /// stops as soon as the path fits. Only the last segment of a file path keeps its extension.
        /// </summary>
        private string TruncatePath(string path, int startIndex, TruncationType truncationType)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (truncationType == TruncationType.Full && path.Length <= MaxPath)
            {
                return path;
            }

            string[] segments = path.Split('/');
            int last = segments.Length - 1;
            for (int i = Math.Max(0, startIndex); i <= last; i++)
            {
                if (segments[i].Length == 0)
                {
                    continue;
                }

                bool segmentIsFolder = i < last || _isFolder;
                segments[i] = TruncateIndividualSegment(truncationType, segments[i], segmentIsFolder);

                if (truncationType == TruncationType.Full && string.Join("/", segments).Length <= MaxPath)
                {
                    break;
                }
            }

            string result = string.Join("/", segments);
            if (truncationType == TruncationType.Full && result.Length > MaxPath)
            {
                logger.Warn("Path Truncator: {path} is still {length} long after truncating every segment (limit {max})",
                    path, result.Length, MaxPath);
            }
            return result;
        }

        /// <summary>
        /// Makes the next variant of a conflicting path by numbering its last segment: "name" gives
        /// "name~1", "name~1" gives "name~2", and so on; a file keeps its extension after the number.
        /// A name of TRUNCATION_SIZE characters or more is cut so the numbered name is no longer than
        /// before, keeping the variant inside the limits the path was truncated to.
        /// </summary>
        private string TruncateBothSides(string path, bool isFolder)
        {
            PathHelper.GetPathParts(path, out string parent, out string leaf);
            if (leaf is null)
            {
                leaf = path;
                parent = null;
            }

            string extension = isFolder ? string.Empty : Path.GetExtension(leaf);
            string name = leaf.Substring(0, leaf.Length - extension.Length);

            string stem = name;
            int counter = 1;
            Match match = VariantCounter.Match(name);
            if (match.Success)
            {
                stem = match.Groups[1].Value;
                counter = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) + 1;
            }

            string suffix = "~" + counter.ToString(CultureInfo.InvariantCulture);
            if (name.Length >= TRUNCATION_SIZE && stem.Length + suffix.Length > name.Length)
            {
                stem = stem.Substring(0, Math.Max(1, name.Length - suffix.Length));
            }

            string variant = stem + suffix + extension;
            return parent is null ? variant : parent + "/" + variant;
        }
    }
}
