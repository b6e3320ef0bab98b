/*
 * Describes one OneDrive or team site target: its authentication and server-relative URLs, list
 * title, and the user's SharePoint id, email and domain.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IOneDriveConfig
    {
        bool IsTeamSite { get; }
        string AuthenticateUrl { get; set; }
        string ServerRelativeUrl { get; set; }
        string SharePointUserId { get; }
        string UserEmail { get; }
        string DomainName { get; }
        string ListTitle { get; set; }
    }
}
