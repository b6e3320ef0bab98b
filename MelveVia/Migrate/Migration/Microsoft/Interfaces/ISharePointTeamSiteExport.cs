/*
 * Describes an exported SharePoint team site with four settable strings, including its name and
 * URLs.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface ISharePointTeamSiteExport
    {
        string UserImportName { get; set; }
        string ServerRelativeUrl { get; set; }
        string SiteUrl { get; set; }
        string Name { get; set; }
    }
}
