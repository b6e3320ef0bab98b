/*
 * Export checks and claims the single export slot under a lock, then starts Run on a thread-pool
 * task and returns at once; that task records Success or Failed in State and publishes it. Run
 * walks the project's batches of the requested import domain and picks the users to copy for each.
 * It then reads each user's Redis list in pages and saves every entry as a history cache entry.
 * The count of saved entries that Run returns is only logged.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using StackExchange.Redis;

namespace ObbeNo.MasterService.MigrationHistory;

/// <summary>
/// Copies the migration history that a project's batches of one import domain keep in Redis (the
/// engine's <see cref="MigrationHistoryServerManager.SendToRedis"/> pushes it there) back into
/// each batch's history store, user by user: the users named, or every user with a history in
/// Redis. One export runs at a time, and none while a migration runs; its end is published to the
/// web API.
/// </summary>
public class MigrationHistoryExporter : IMigrationHistoryExporter
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationHistoryExporter));
    /// <summary>
    /// The number of list entries read from Redis in one request; a user's list takes as many pages
    /// as it needs.
    /// </summary>
    private const int PageSize = 10000;

    private readonly IConfigurationRepository _configurationRepository;
    private readonly IEventsPublisher _eventsPublisher;
    /// <summary>
    /// Guards the check and the claim of State, so two concurrent calls cannot both start an
    /// export.
    /// </summary>
    private readonly object _gate = new();

    public MigrationHistoryExporter(IConfigurationRepository configurationRepository, IEventsPublisher eventsPublisher)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
    }

    public ExportMigrationHistoryFromRedisToSqliteState State { get; private set; }

    public void Export(ExportMigrationHistoryRequest request, bool migrationRunning)
    {
        ArgumentNullException.ThrowIfNull(request);
        lock (_gate)
        {
            // A running migration outranks a running export: when both hold, the refusal published
            // is OverallMigrationInQueueOrProgress.
            if (State == ExportMigrationHistoryFromRedisToSqliteState.InProgress || migrationRunning)
            {
                var refusal = migrationRunning
                    ? ExportMigrationHistoryFromRedisToSqliteState.OverallMigrationInQueueOrProgress
                    : ExportMigrationHistoryFromRedisToSqliteState.AlreadyRunning;
                Logger.Warn("The migration history export of {0} is refused: {1}", request.ImportDomain, refusal);
                // The refusal is published without waiting, and State keeps its value, so a
                // refused call leaves a running export's state untouched.
                _ = _eventsPublisher.PublishExportRedisMigrationHistoryCompleted(refusal);
                return;
            }

            // Claiming the slot inside the lock is what makes a later call see InProgress and be
            // refused until the task sets Success or Failed.
            State = ExportMigrationHistoryFromRedisToSqliteState.InProgress;
        }

        // The caller gets no task to wait on; the export's end is known only from State and the
        // published event.
        _ = Task.Run(() =>
        {
            try
            {
                var count = Run(request);
                Logger.Info("Exported {0} migration history items of {1}", count, request.ImportDomain);
                State = ExportMigrationHistoryFromRedisToSqliteState.Success;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "The migration history export of {0} failed", request.ImportDomain);
                State = ExportMigrationHistoryFromRedisToSqliteState.Failed;
            }

            return _eventsPublisher.PublishExportRedisMigrationHistoryCompleted(State);
        });
    }

    private int Run(ExportMigrationHistoryRequest request)
    {
        var count = 0;
        // Each stored configuration of the project is deserialized, and only those whose
        // ImportDomain matches the request's, ignoring case, are exported.
        var batches = _configurationRepository.GetConfigurationsByProjectId(request.ProjectId ?? Guid.Empty, false)
            .Select(entry => ConfigurationUtils.DeserializeConfiguration(entry.Configuration, entry.Id, false))
            .Where(c => string.Equals(c.ImportDomain, request.ImportDomain, StringComparison.OrdinalIgnoreCase));
        foreach (var configuration in batches)
        {
            BatchFolders.Create(configuration);
            var connection = RedisConnectionHelper.GetCachedConnection(configuration, nameof(MigrationHistoryExporter));
            var database = connection.GetDatabase(RedisDatabase.MigrationHistory);
            var prefix = configuration.ApplicationName + ":";
            // With user ids in the request, only those users are read. Otherwise the ids come from
            // every server's keys that start with the batch's ApplicationName and a colon, with
            // that prefix cut off and duplicates dropped. For ApplicationName "Batch1", the key
            // "Batch1:u7" gives user "u7".
            var users = request.IdItems is { Count: > 0 }
                ? request.IdItems
                : connection.GetServers().SelectMany(s => s.Keys((int)RedisDatabase.MigrationHistory, prefix + "*")).Select(k => ((string)k!)[prefix.Length..]).Distinct().ToList();
            foreach (var userId in users)
            {
                var key = MigrationHistoryHelper.GetKey(configuration, userId);
                RedisValue[] page;
                long offset = 0;
                do
                {
                    // ListRange's end index is inclusive, so offset 0 reads entries 0 to 9999.
                    page = database.ListRange(key, offset, offset + PageSize - 1);
                    foreach (var value in page)
                    {
                        var item = MigrationHistoryHelper.ConvertToMigrationHistory(value, userId);
                        new MigrationHistoryCache(configuration, userId, item.Id) { Hash = item.Hash }.Save(true);
                        count++;
                    }

                    // The loop continues while a page is full. A list of 25000 entries is read as
                    // 10000, 10000 and 5000, and a list of exactly 20000 ends on a third, empty
                    // read.
                    offset += page.Length;
                }
                while (page.Length == PageSize);
            }
        }

        return count;
    }
}
