namespace MelveVia.Migrate.Migration.Dropbox.Common
{
    /// <summary>
    /// Names shared by the Dropbox services.
    /// </summary>
    public static class Constants
    {
        /// <summary>The logger of the Dropbox export, the one the user exporter writes to.</summary>
        public const string EXPORT_DROPBOX_LOGGER_NAME = "DropboxExport";
    }
}
