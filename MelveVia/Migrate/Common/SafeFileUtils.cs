using System;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// File helpers that tolerate missing paths: removing or testing a file that is not there is
    /// not an error. A failure to delete an existing file still throws, so callers can retry.
    /// </summary>
    public static class SafeFileUtils
    {
        private static readonly char[] InvalidFileNameChars =
            Path.GetInvalidFileNameChars().Union(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();

        public static bool Exists(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static void RemoveFileSafe(string path)
        {
            if (!Exists(path))
            {
                return;
            }

            // A read-only file cannot be deleted until the attribute is cleared.
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        public static void RemoveFileSafe(string[] paths)
        {
            foreach (string path in paths ?? Array.Empty<string>())
            {
                RemoveFileSafe(path);
            }
        }

        /// <summary>
        /// Moves source to destination, replacing a file already there.
        /// </summary>
        public static void MoveFileSafe(string source, string destination)
        {
            RemoveFileSafe(destination);
            File.Move(source, destination);
        }

        /// <summary>
        /// Replaces every character that Windows or the current system forbids in a file name with '_'.
        /// </summary>
        public static string EnsureSafeFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            char[] chars = fileName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(InvalidFileNameChars, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }

            return new string(chars);
        }

        /// <summary>
        /// Trims the spaces around each '/'-separated folder name, so " Projects / 2024 " becomes "Projects/2024".
        /// </summary>
        public static string SanitiseFolderNameSpaces(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return folderPath;
            }

            return string.Join("/", folderPath.Split('/').Select(part => part.Trim()));
        }
    }
}
