/*
 * Builds a LogProvider over the folders that LogProvider.GetFolders picks for the requested log
 * types, and narrows the files to one user only for user-trace requests.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.ResultsProvider;

public class LogProviderFactory : ILogProviderFactory
{
    public ILogProvider CreateLogProvider(IStorageLocationManager locationManager, LogType type, string applicationName, Guid customerId = new Guid(),
        string configurationId = null, string configurationName = null, string exportUserName = null, bool parallelMigrationMode = false,
        ParallelMigrationType parallelMigrationType = ParallelMigrationType.All)
    {
        ArgumentNullException.ThrowIfNull(locationManager);
        // Without the UserTrace flag, for LogType.All, or with no user name, the pattern is null,
        // which LogProvider reads as "*".
        return new LogProvider(LogProvider.GetFolders(locationManager, type, applicationName, customerId, configurationId),
            type.HasFlag(LogType.UserTrace) && type != LogType.All ? LogProvider.GetUserFilePattern(exportUserName, parallelMigrationMode, parallelMigrationType) : null);
    }
}
