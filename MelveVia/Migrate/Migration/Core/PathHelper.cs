using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class PathHelper
    {
        /// <summary>
        /// Splits the path at its last forward slash; without a slash the whole path is the first part and the last part is null
        /// </summary>
        public static void GetPathParts(string path, 
            out string firstPart, 
            out string lastPart)
        {
            int idxOfLastForwardSlash = path.LastIndexOf('/');
            if(idxOfLastForwardSlash != -1)
            {
                // For "a/b/c" this gives "a/b" and "c". For "/a" it gives "" and "a", so the first
                // part is empty, not null.
                firstPart = path.Substring(0,  idxOfLastForwardSlash);
                lastPart = path.Substring(idxOfLastForwardSlash + 1);
            }
            else
            {
                firstPart = path;
                lastPart = null;
            }
        }

        public static void GetParentPathTrimmed(string path, out string parent)
        {
            path = path?.Trim('/');            
            // The null case also covers a null input path. For "/a/b/c/" trimming gives "a/b/c"
            // and the parent is "a/b"; for "a" the parent is empty.
            if (path?.LastIndexOf('/') is -1 or null)
            {
                parent = string.Empty;
            }
            else
            {
                parent = path.Substring(0, path.LastIndexOf('/'));
            }            
        }

        /// <summary>
        /// Counts separators after normalizing to one leading slash and no trailing slash;
        /// "dir/sub/" becomes "/dir/sub" with depth 2.
        /// </summary>
        public static int GetFolderDepth(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return 0;
            }

            if (path.Equals("/"))
            {
                return 0;
            }

            // Trim trailing "/" so ex: "/dir/" becomes "/dir"
            path = path.TrimEnd('/');

            // Add leading "/" if not exist so ex: "dir" becomes "/dir"
            path = (!path.StartsWith("/") ? "/" + path : path);

            int depth = 0;
            int index = 0;
            while ((index = path.IndexOf('/', index)) != -1)
            {
                // Stepping past the found slash prevents IndexOf from matching the same position
                // forever.
                ++index; // Adjust will find the next separator
                ++depth;
            }
            return depth;
        }

        public static string[] GetPathSegments(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // Returns one empty segment rather than an empty array, so callers can always read
                // element zero.
                return new[] { String.Empty };
            }

            if (!path.Contains("/"))
            {
                return new[] { path };
            }

            // Split the path by delimiter, removing any empty entries
            return path.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
