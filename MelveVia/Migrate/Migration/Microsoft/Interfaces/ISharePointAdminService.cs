/*
 * Declares SharePoint admin checks: resolving a OneDrive config's user and site url, testing site
 * collection admin rights, and building a team site list from users.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface ISharePointAdminService
{
    IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, IOneDriveConfig oneDriveConfig);
    bool IsSiteCollectionAdministrator(string url);
    string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig);
    List<UserConfiguration> GetTeamSites(List<UserConfiguration> users, CancellationToken? cancellationToken = default);
}
