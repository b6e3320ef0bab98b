using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.MigrationProcess.Controllers;
using MelveVia.Migrate.Migration.MigrationProcess.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Domain.UsersExport;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.SlaveService;

/// <summary>
/// The half of the secondary service that builds with the engine: a migration's process
/// controller, over its configuration as the web API stores it, with the batch's items, written to
/// the batch's configuration file and loaded by the engine.
/// </summary>
public partial class SecondaryMigrationService
{
    partial void CreateProcessController(string migrationId, ref IProcessController controller)
    {
        var configurationEntry = ConfigurationFileWriter.GetConfiguration(_configurationRepository, migrationId, out _);
        var customerId = ConfigurationFileWriter.GetCustomerId(_projectRepository, configurationEntry);
        var startUtc = DateTime.UtcNow;
        var path = ConfigurationFileWriter.Write(_storageLocationManager, customerId, configurationEntry, startUtc);

        var configuration = new Configuration();
        configuration.Load(path, true, true, DebugLevel.Information.ToString());
        // The batch's items, which the web API keeps beside its configuration, as the engine's
        // users (those the configuration does not hold already): the process controller and each
        // item's worker find their item in the file.
        configuration.UserConfigurations.AddRange(_migrationItemRepository.GetByConfigurationId(configurationEntry.Id)
            .Where(i => !configuration.UserConfigurations.Any(u => string.Equals(u.ImportName, i.ImportName, StringComparison.OrdinalIgnoreCase)))
            .Select(UserManager.ToUserConfiguration).ToList());
        configuration.Save(path);
        configuration = new Configuration();
        configuration.Load(path, true, true, DebugLevel.Information.ToString());
        ConfigurationFileWriter.WriteFiles(_configurationFileRepository, configuration, configurationEntry.Id);
        if (configuration.MultiServerMigration && configuration.MigrationHistoryLocation == DatabasePlatform.Sqlite)
        {
            _historyToSend[migrationId] = configuration;
        }

        controller = new ProcessController(_featuresConfiguration, configuration, _serviceProvider.GetRequiredService<IStatisticsManager>(),
            false, false, path, _serviceConfig, (ids, complete, _, code) => OnItemsUpdated(migrationId, ids, complete, code), _archiveRepository)
        {
            CustomerId = customerId,
            ConfigurationName = configurationEntry.Name,
            MigrationStartDate = startUtc
        };
    }
}
