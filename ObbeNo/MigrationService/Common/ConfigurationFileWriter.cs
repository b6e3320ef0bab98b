using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Migration.Core;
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

    /// <summary>
    /// The batch's files (ConfigurationFiles, each named after the setting that holds its path, such
    /// as an uploaded key) into the batch's file store under that path, where the engine reads them
    /// (CertificateHelper.GetFileData).
    /// </summary>
    public static void WriteFiles(IConfigurationFileRepository configurationFileRepository, Configuration configuration, Guid configurationId)
    {
        var files = configurationFileRepository.GetConfigurationFiles(configurationId)
            .Select(f => (Path: typeof(Configuration).GetProperty(f.Name)?.GetValue(configuration) as string, f.Data))
            .Where(f => !string.IsNullOrEmpty(f.Path) && f.Data != null)
            .ToList();
        // A batch without files leaves its store unopened (a batch's store may wait for its database).
        if (files.Count == 0)
        {
            return;
        }

        // No cache (no user id), so each file is written at once; the store is not disposed, which would delete it.
        var store = new GenericSqliteBackedDictionary<InternalBinaryFileData, List<byte>>(configuration, CertificateHelper.FILE_DATA, false);
        foreach (var (path, data) in files)
        {
            store[path!] = data.ToList();
        }
    }
}
