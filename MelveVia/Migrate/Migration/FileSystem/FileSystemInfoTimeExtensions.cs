using System.IO;

namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// The dates the document filter rules compare, read from the file system entry.
    /// </summary>
    internal static class FileSystemInfoTimeExtensions
    {
        public static System.DateTime GetCreationTimeUtc(this FileSystemInfo info)
        {
            return info.CreationTimeUtc;
        }

        /// <summary>
        /// The last time the entry was written, which the rules take as its modified date.
        /// </summary>
        public static System.DateTime GetChangeTimeUtc(this FileSystemInfo info)
        {
            return info.LastWriteTimeUtc;
        }
    }
}
