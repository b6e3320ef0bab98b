/*
 * Holds the source type and item type chosen for a migration API export. Both are fixed when the
 * object is built, and the site URL can still be assigned afterwards.
 */
namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public class MigrationApiExportSettings
    {
        private readonly string apiSourceType;
        private readonly string itemType;
        private string siteUrl;

        public MigrationApiExportSettings(string apiSourceType, string itemType)
        {
            this.apiSourceType = apiSourceType;
            this.itemType = itemType;
        }

        public string ApiSourceType { get => apiSourceType; }
        public string ItemType { get => itemType; }
        public string SiteUrl { get => siteUrl; set => siteUrl = value; }
    }
}
