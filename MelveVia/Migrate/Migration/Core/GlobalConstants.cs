namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Names shared by every process of a migration.
    /// </summary>
    public static class GlobalConstants
    {
        /// <summary>
        /// Prefix of the mutex that guards one user's entries in the central store; the
        /// application name and the user follow it.
        /// </summary>
        public const string CENTRAL_STORE_MIGRATION_MAP_MUTEX = "CentralStoreMigrationMap_";

        /// <summary>
        /// The drive's root item: the id and the path of the folder a backup restore puts its
        /// folders under.
        /// </summary>
        public const string RootFolderDriveItemId = "root";
        public const string BackupRestoreRootFolderPath = "/";
    }
}
