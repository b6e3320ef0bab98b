/*
 * Holds the site urls, list title and user identity that a OneDrive or team site connection uses.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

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
