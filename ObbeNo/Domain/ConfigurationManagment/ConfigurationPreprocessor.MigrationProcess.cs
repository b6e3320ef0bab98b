using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// The web version writes the run's migration type into the stored configuration that the
/// migration service and the worker read: only failed items in RestartFailedItems mode, the whole
/// migration otherwise. The desktop version does the same to the configuration the driver loaded
/// (a whole run, under the driver's licence key) and stores it under its batch id, the
/// application name, where the primary service reads it. The Configuration holds no setting for
/// the check-users-only and restart-failed-users modes, so they change nothing here.
/// </summary>
public partial class ConfigurationPreprocessor : IConfigurationPreprocessor
{
    private readonly IConfigurationRepository _configurationRepository;

    public ConfigurationPreprocessor(IConfigurationRepository configurationRepository)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    }

    public void PrepareMigrationProcessWebVersion(UserContext userContext, Guid configurationId, bool checkUsersOnly, bool restartFailedUsers, bool restartFailedItems)
    {
        var entry = _configurationRepository.GetById(configurationId)
                    ?? throw new InvalidOperationException($"Configuration {configurationId} not found");
        var configuration = ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId, false);
        configuration.MigrationType = restartFailedItems ? MigrationType.RunFailedItemsOnly : MigrationType.RunMigration;
        _configurationRepository.UpdateConfigurationData(configurationId, ConfigurationUtils.SerializeConfiguration(configuration, configurationId), userContext.UserId);
    }

    public void PrepareMigrationProcessDesktopVersion(Configuration configuration, string licenseKey, bool checkUsersOnly)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        var configurationId = Guid.Parse(configuration.ApplicationName);
        configuration.LicenseKey = licenseKey;
        configuration.MigrationType = MigrationType.RunMigration;
        // The desktop has no signed-in user: the change is stored with no user id.
        _configurationRepository.UpdateConfigurationData(configurationId, ConfigurationUtils.SerializeConfiguration(configuration, configurationId), Guid.Empty);
    }
}
