using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Prepares a batch's stored configuration before the migration service is asked to start it:
/// from the web API (by the batch's id) or from the multi-server driver (the loaded configuration).
/// </summary>
public interface IConfigurationPreprocessor
{
    void PrepareMigrationProcessWebVersion(UserContext userContext, Guid configurationId, bool checkUsersOnly, bool restartFailedUsers, bool restartFailedItems);

    void PrepareMigrationProcessDesktopVersion(Configuration configuration, string licenseKey, bool checkUsersOnly);
}
