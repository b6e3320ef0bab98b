namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Ids of the object-cache entries the SharePoint exporters write for later readers.
    /// </summary>
    public static class ListNames
    {
        /// <summary>
        /// The source site's base address. 018's MigrationApiExportSettingsHelper loads it back under
        /// this id for SharePoint, OneDrive and Teams sources.
        /// </summary>
        public const string SharePointSiteBaseUrl = "BoxCachedConfiguration";
    }
}
