using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.Storage.Export
{
    public static class SyntheticFolderHelper
    {
        /// <summary>
        /// Inserts the synthetic suffix before the last extension of the final path segment,
        /// otherwise appends it. A dot at the first position of the name, as in a hidden file, is
        /// not treated as an extension. Null or empty input is returned unchanged.
        /// </summary>
        public static string BuildSyntheticFolderId(string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
                return fileId;
                
            // Find last path separator (handle both Unix and Windows)
            int lastSlashIndex = Math.Max(fileId.LastIndexOf('/'), fileId.LastIndexOf('\\'));
            
            // Find last extension (after last path separator)
            int lastDotIndex = fileId.LastIndexOf('.');
            
            // If we found a dot after the first character of the file name, it's a file with extension
            if (lastDotIndex > 0 && lastDotIndex > lastSlashIndex + 1)
            {
                string baseNameWithPath = fileId.Substring(0, lastDotIndex);
                string extension = fileId.Substring(lastDotIndex);
                return $"{baseNameWithPath}{StringCipher.Decipher("j9IgSYCkENWEb3sgE+D9qA==")}{extension}";
            }
            
            // No extension, just append the suffix
            return $"{fileId}{StringCipher.Decipher("j9IgSYCkENWEb3sgE+D9qA==")}";
        }
        
        /// <summary>
        /// Builds a synthetic folder title by inserting the synthetic suffix before the file extension.
        /// </summary>
        public static string BuildSyntheticFolderTitle(string fileName)
        {
            return BuildSyntheticFolderId(fileName);
        }
    }
}
