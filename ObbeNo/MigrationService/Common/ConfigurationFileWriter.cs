using MelveVia.Grpc.Common.Interfaces;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.MigrationService.Common;

/// <summary>
/// Writes a batch's configuration, as the web API stores it, to the file the engine loads: under
/// the customer's project folder for the batch (its application name is the batch id), named by
/// the time of the run.
/// </summary>
public static class ConfigurationFileWriter
{
    /// <summary>
    /// The batch, or an ArgumentException naming the id when no batch has it.
    /// </summary>
    public static ConfigurationEntry GetConfiguration(IConfigurationRepository configurationRepository, string migrationId, out Guid configurationId)
    {
        if (!Guid.TryParse(migrationId, out configurationId))
        {
            throw new ArgumentException($"'{migrationId}' is not a migration id.", nameof(migrationId));
        }

        return configurationRepository.GetById(configurationId)
               ?? throw new ArgumentException($"Migration {migrationId} was not found.", nameof(migrationId));
    }

    public static Guid GetCustomerId(IProjectRepository projectRepository, ConfigurationEntry configuration) =>
        projectRepository.GetById(configuration.ProjectId)?.CustomerId
        ?? throw new ArgumentException($"The project of migration {configuration.Id} was not found.");

    public static string Write(IStorageLocationManager storageLocationManager, Guid customerId, ConfigurationEntry configuration, DateTime runUtc)
    {
        if (string.IsNullOrEmpty(configuration.Configuration))
        {
            throw new InvalidOperationException($"Migration {configuration.Id} has no configuration.");
        }

        var path = storageLocationManager.GetConfigurationFilePath(customerId, configuration.Id.ToString(), runUtc);
        File.WriteAllText(path, configuration.Configuration);
        return path;
    }
}
