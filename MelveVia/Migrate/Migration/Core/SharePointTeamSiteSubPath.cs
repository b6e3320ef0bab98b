/*
 * Two choices of SharePoint site sub path: Teams or Sites.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum SharePointTeamSiteSubPath
    {
        Teams,
        Sites
    }
}
