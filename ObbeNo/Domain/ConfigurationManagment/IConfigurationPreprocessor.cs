using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Prepares a batch's configuration before its run starts: from the web API (by the batch's id,
/// with the run's mode) or from the desktop drivers (the loaded configuration and its licence key).
/// </summary>
public interface IConfigurationPreprocessor
{
    void PrepareMigrationProcessWebVersion(UserContext userContext, Guid configurationId, bool checkUsersOnly, bool restartFailedUsers, bool restartFailedItems);

    void PrepareMigrationProcessDesktopVersion(Configuration configuration, string licenseKey, bool checkUsersOnly);
}
