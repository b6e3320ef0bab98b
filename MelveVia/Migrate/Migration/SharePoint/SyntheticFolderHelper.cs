using System;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Helper for generating synthetic folder IDs for SharePoint synthetic folders.
    /// </summary>
    public static class SyntheticFolderHelper
    {
        /// <summary>
        /// Builds a synthetic folder ID from a file ID by inserting the unicode fullwidth
        /// full stop (U+FF0E) before the last dot of the file name. If the file name has
        /// no usable extension dot, appends the unicode marker to the end of the id.
        /// </summary>
        /// <param name="fileId">Original file ID from the database.</param>
        /// <returns>Synthetic folder ID that can't collide with real files.</returns>
        public static string BuildSyntheticFolderId(string fileId)
        {
            // Null and empty ids are returned as they are.
            if (string.IsNullOrEmpty(fileId))
            {
                return fileId;
            }

            var lastDot = fileId.LastIndexOf('.');
            var fileNameStart = Math.Max(fileId.LastIndexOf('/'), fileId.LastIndexOf('\\')) + 1;

            // The dot must sit inside the file name, not be its first character, and not be its
            // last character. For example, "a/b.txt" becomes "a/b" + U+FF0E + ".txt", while
            // "a/.cfg" and "a/b." only get the marker appended.
            if (lastDot > 0 && lastDot > fileNameStart && lastDot < fileId.Length - 1)
            {
                var prefix = fileId.Substring(0, lastDot);
                var suffix = fileId.Substring(lastDot);

                // U+FF0E Fullwidth full stop
                var scapedDot = '\uFF0E';

                return prefix + scapedDot + suffix;
            }

            // fallback: append the unicode char
            var scapedDotFallback = '\uFF0E';
            return fileId + scapedDotFallback;
        }
    }
}
