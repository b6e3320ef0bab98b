/*
 * Pairs a site's URL with its title, both plain mutable strings.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class SitePropertiesCsom
    {
        public string Url { get; set; }
        public string Title { get; set; }
    }
}
