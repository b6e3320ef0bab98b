using MelveVia.Grpc.Common.Models;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Prepares a batch's stored configuration before the migration service is asked to start it.
/// </summary>
public interface IConfigurationPreprocessor
{
    void PrepareMigrationProcessWebVersion(UserContext userContext, Guid configurationId, bool checkUsersOnly, bool restartFailedUsers, bool restartFailedItems);
}
