namespace MelveVia.Migrate.Migration.Dropbox
{
    /// <summary>
    /// The Dropbox platform as the migration knows it: its key.
    /// </summary>
    public static class DropboxMigrationProvider
    {
        public const string Key = "Dropbox";
    }
}
