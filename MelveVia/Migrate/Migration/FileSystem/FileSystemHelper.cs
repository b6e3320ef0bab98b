namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// The coarse role levels the scan and export give an NTFS allow rule: 1 for reading, 2 for
    /// writing or modifying, 3 for control or ownership.
    /// </summary>
    public enum InternalBinaryPerms
    {
        Read = 1,
        Write = 2,
        Owner = 3
    }

    public static class FileSystemHelper
    {
        /// <summary>
        /// The sharing role a level maps to at the target: reader, writer or owner.
        /// </summary>
        public static string MapPermissionLevel(InternalBinaryPerms level)
        {
            return level switch
            {
                InternalBinaryPerms.Owner => "owner",
                InternalBinaryPerms.Write => "writer",
                _ => "reader"
            };
        }
    }
}
