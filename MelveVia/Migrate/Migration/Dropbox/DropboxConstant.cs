namespace MelveVia.Migrate.Migration.Dropbox
{
    /// <summary>
    /// Constant database in Dropbox
    /// </summary>
    public class DropboxConstant
    {
        // The tag indicate the folder entity
        public const string DROPBOX_TAG_FOLDER = "folder";

        // The tag indicate the file entity
        public const string DROPBOX_TAG_FILE = "file";

        // The tag indicate the user team admin
        public const string TEAM_ADMIN = "team_admin";

        // Home URI of Dropbox
        public const string DROPBOX_HOME = "https://www.dropbox.com/home";

        // Template for displaying elapsed time as formatted text
        public const string DROPBOX_BATCH_TIME_TEMPLATE = @"Time elapsed: {0:hh\:mm\:ss}";
        /// <summary>
        /// The Global prefix makes the named mutex visible across all sessions on the machine, so
        /// every process sharing the user and group cache serializes on it.
        /// </summary>
        public const string DROPBOX_USER_GROUP_CACHE_MUTEX = "Global\\CTS-DropboxUserGroupCacheMutex";

        /// <summary>
        /// Template name and field used to tag migrated items with their source reference; changing
        /// either breaks matching against items already tagged.
        /// </summary>
        public const string CLOUDMIGRATOR_TEMPLATE_NAME = "CloudMigrator";
        public const string CLOUDMIGRATOR_TEMPLATE_FIELD = "UniqueSourceRef";
        public const string PROPERTY_VERSION = "CloudMigratorVersion";
        public const string FILE_HASH = "FileHash";

        //Wait batch time
        public const int BATCH_WAIT_TIME = 10 * 1000;

        public const string CONTEXT_KEY_REQUEST_NAME = "RequestType";
        public const string CONTEXT_KEY_FOLDER_BATCH = "FolderBatch";
    }
}
