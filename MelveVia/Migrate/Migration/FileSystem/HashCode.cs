using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// The hash a file or folder is recorded with in the migration history, so that a delta run
    /// sees which items changed since they were migrated.
    /// </summary>
    internal static class HashCode
    {
        /// <summary>
        /// SHA-1 (hex) of the item's full name, length (files only) and last write time (UTC
        /// ticks): a changed file gives another hash without its content being read. The
        /// configuration is not read.
        /// </summary>
        public static string HashFileInfo(FileSystemInfo info, Configuration configuration)
        {
            var length = info is FileInfo file ? file.Length : 0;
            return StringUtil.SHA1(info.FullName + "|" + length + "|" + info.LastWriteTimeUtc.Ticks);
        }
    }
}
