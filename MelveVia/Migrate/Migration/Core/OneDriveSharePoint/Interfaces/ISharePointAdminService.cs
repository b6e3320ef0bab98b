/*
 * Declares admin checks for OneDrive and SharePoint: resolving a user's config and OneDrive URL,
 * checking collection admin rights, and listing team sites for a set of users.
 */
using System.Threading;
using static MelveVia.Migrate.Migration.Core.OneDriveGroupCollection;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

using System.Collections.Generic;

public interface ISharePointAdminService
{
    /// <summary>
    /// Returns an IOneDriveConfig rather than void, so callers keep the value it returns.
    /// </summary>
    IOneDriveConfig CheckEmailIsUserId(bool isSitesMigration, IOneDriveConfig oneDriveConfig);
    bool IsSiteCollectionAdministrator(string url);
    string GetOneDriveSiteUrl(IOneDriveConfig oneDriveConfig);
    /// <summary>
    /// The optional cancellation token is nullable and defaults to null.
    /// </summary>
    List<UserConfiguration> GetTeamSites(List<UserConfiguration> users, CancellationToken? cancellationToken = default);
}
