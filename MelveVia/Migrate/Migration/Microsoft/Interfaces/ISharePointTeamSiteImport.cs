/*
 * Exposes a SharePoint team site's name and subsite URL as read-only strings.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface ISharePointTeamSiteImport
    {
        string SubSiteUrl { get; }
        string Name { get; }
    }
}
