/*
 * Declares two lookups: one returns user configurations for the given parameters and can be
 * cancelled, and the other works on one user's email.
 */
using System.Threading;
using MelveVia.Migrate.Migration.Google.DomainUsers;

namespace MelveVia.Migrate.Migration.Google;

using System.Collections.Generic;

public interface IGoogleDirectoryUserLookupService
{
    List<MelveVia.Migrate.Migration.Core.UserConfiguration> GetUserList(
        CancellationToken token,
        UsersLookupServiceParameters parameters);
}

public interface IUserDriveChecker
{
    /// <summary>
    /// Returns the full Drive status, while the two bool checks below each answer a single question
    /// about Drive access or external sharing.
    /// </summary>
    MelveVia.Migrate.Migration.Core.InternalDriveUserStatus GetUserDriveStatus(string userEmail);
    bool ValidateUserHasDriveEnabled(string userEmail);
    bool ValidateUserIsAllowedToShareExternally(string userEmail);
}
