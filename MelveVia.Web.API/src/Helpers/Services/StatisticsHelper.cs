/*
 * Reads migration statistics and turns them into API DTOs. For an archived run, it loads one
 * filtered, sorted page of items and their totals from the archive repository. It maps them
 * through the mapping service and then attaches per-user parallel statistics to the items flagged
 * as migrating in parallel. It also checks whether current statistics exist for a configuration,
 * and it collects throttling data under a lock per configuration. That lock is shared through a
 * static dictionary across every instance of the class.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using FluentValidation;
using Microsoft.Extensions.Logging;
using MoreLinq;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API.Helpers.Services;

public partial class StatisticsHelper(
    IGrpcClientsFactory grpcClientsFactory,
    ITotalStatisticsFactory totalStatisticsFactory,
    IStatisticMigrationRepository statisticMigrationRepository,
    IMigrationProcessRepository migrationProcessRepository,
    IMappingService mappingService,
    IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository,
    Func<IThrottlingNotificationManager> throttlingNotificationManagerFactory,
    IConnectionFactory connectionFactory,
    IFeaturesConfiguration featuresConfiguration,
    ILogger<StatisticsHelper> logger) : IStatisticsHelper
{
    /// <summary>
    /// Each dependency is checked at construction, so a missing registration fails when the helper
    /// is created rather than at first use.
    /// </summary>
    private readonly ITotalStatisticsFactory _totalFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));
    private readonly IStatisticMigrationRepository _statisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
    private readonly IMigrationProcessRepository _migrationProcessRepository = migrationProcessRepository ?? throw new ArgumentNullException(nameof(migrationProcessRepository));
    private readonly IMappingService _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
    private readonly IArchiveStatisticMigrationRepository _archiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
    private readonly Func<IThrottlingNotificationManager> _throttlingNotificationManagerFactory = throttlingNotificationManagerFactory ?? throw new ArgumentNullException(nameof(throttlingNotificationManagerFactory));
    private readonly IConnectionFactory _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    private readonly IFeaturesConfiguration _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
    private readonly ILogger<StatisticsHelper> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    /// <summary>
    /// The client is built once per helper instance with the flag set to false; a null client is
    /// reported as an ArgumentNullException naming grpcClientsFactory.
    /// </summary>
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false) ?? throw new ArgumentNullException(nameof(grpcClientsFactory));

    /// <summary>
    /// The dictionary is static, so every instance and request shares it: calls for the same
    /// configuration id contend on one lock object, while different ids do not block each other.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, object> _throttleLocks = new();

    /// <summary>
    /// The live statistics of this class stand in StatisticsHelper.LiveStatistics.cs, another version (they call
    /// RPCs no service holds and read members the built types lack), left out of the build;
    /// nothing in the build asks for them.
    /// </summary>
    public Task<(TotalMigrationStatisticsDto, List<MigrationItemStatisticsDto>, VolumeCapInfoDto)> GetActualStatistics(Guid configurationId, MigrationItemsFilterDto filter)
    {
        throw new NotSupportedException("The live statistics are not in this build (StatisticsHelper.LiveStatistics.cs is another version).");
    }

    /// <summary>
    /// Returns per-user API throughput grouped by user id, plus the import and export
    /// throttled-user counts. An empty ThrottlingData (empty lookup, zero counts) comes back when
    /// the feature is off, when the lock is busy or when the query fails.
    /// </summary>
    private ThrottlingData GetThrottlingData(Guid configurationId, List<string> uniqueUserIds)
    {
        var result = new ThrottlingData();

        if (!_featuresConfiguration.FeatureThrottlingNotificationsEnabled)
        {
            return result;
        }

        // TryEnter without a timeout returns at once, so a second concurrent call for the same
        // configuration gets the empty result instead of waiting and running the same query twice.
        var lockObject = _throttleLocks.GetOrAdd(configurationId, _ => new object());
        var lockTaken = Monitor.TryEnter(lockObject);

        if (!lockTaken)
        {
            return result;
        }

        try
        {
            var throttlingNotificationManager = _throttlingNotificationManagerFactory();
            // The configuration id string becomes the application name, and the connection
            // settings are taken from the shared connection factory.
            var configuration = new Migrate.Migration.Core.Configuration // configuration is needed only for the DatabaseConnection properties
            {
                ApplicationName = configurationId.ToString(),
                SqlConnectionString = _connectionFactory.ConnectionString,
                DatabaseProvider = _connectionFactory.DatabaseProvider,
                MultiServerMigration = true,
            };
            var apiThroughputs = throttlingNotificationManager.GetAPIThrottlingsStatusForUsers(configuration, uniqueUserIds);

            // A null result is replaced by an empty sequence, so the lookup always exists;
            // indexing it with an unknown user id yields an empty group rather than throwing.
            var apiThroughputsLookup = (apiThroughputs ?? Enumerable.Empty<APIThroughputStatisticsEntity?>()).ToLookup(app => app.UserId);
            var userCounts = throttlingNotificationManager.GetThrottledUserCounts(configuration);

            var throttlingData = new ThrottlingData();
            throttlingData.ApiThroughputsLookup = apiThroughputsLookup;
            throttlingData.ExportUsersNumber = userCounts.ExportThrottledCount;
            throttlingData.ImportUsersNumber = userCounts.ImportThrottledCount;

            return throttlingData;
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so the statistics callers see zero throttled
            // users instead of a failure.
            _logger.LogError(ex, "Failed to retrieve throttling information for configuration {ConfigurationId}", configurationId);

            return result;
        }
        finally
        {
            // Monitor.Exit on a lock the thread does not hold throws SynchronizationLockException,
            // so the exit is guarded by whether entry succeeded.
            if (lockTaken)
            {
                Monitor.Exit(lockObject);
            }
        }
    }

    /// <summary>
    /// Running, Paused and Waiting count as active; every other state is treated as inactive.
    /// </summary>
    private static bool IsMigrationActive(MigrationProcessState migrationState)
    {
        return migrationState
            is MigrationProcessState.Running
            or MigrationProcessState.Paused
            or MigrationProcessState.Waiting;
    }

    /// <summary>
    /// Passes the filter's page size, page number, sort column and direction, text filter and
    /// states straight to the repository, which returns the page of items together with the
    /// archive's totals.
    /// </summary>
    public (TotalMigrationStatisticsDto, List<MigrationItemStatisticsDto>) GetStatisticsArchive(int archiveId, MigrationItemsFilterDto filter)
    {
        var archiveMigration = _archiveStatisticMigrationRepository.GetArchiveMigration(
            archiveId,
            filter.PageSize,
            filter.PageNumber,
            filter.SortColumn,
            filter.SortDirection,
            filter.Filter,
            filter.States);

        // The archive summary is stored as JSON; a payload that deserializes to null is reported
        // as a DatabaseException. The stored numeric State and StopReason are cast directly to
        // their enums.
        var summaryBytes = JsonSerializer.Deserialize<ArchiveSummaryData>(archiveMigration.Archive.SerializedArchiveSummaryData);
        if (summaryBytes == null)
        {
            throw new DatabaseException();
        }

        var migrateState = (MigrationProcessState) summaryBytes.State;
        var stopReason = (StopReason) summaryBytes.StopReason;

        var totalStats = mappingService.Map<TotalStatisticArchiveEntry, TotalMigrationStatisticsDto>(archiveMigration.TotalStatistic);
        totalStats.MigrationState = migrateState;
        totalStats.StopReason = stopReason;
        totalStats.StartTime = archiveMigration.Archive.StartDate;
        totalStats.EndTime = archiveMigration.Archive.CompletedDate;
        // Completed, Failed, Total and TotalFiltered come from the repository, while
        // MigrationItemsCount counts only the items returned by this call.
        totalStats.CompletedMigrationItemsCount = archiveMigration.Completed;
        totalStats.FailedMigrationItemsCount = archiveMigration.Failed;
        totalStats.MigrationItemsCount = archiveMigration.Items.Count;
        // GetValueOrDefault turns a missing CompletedDate into DateTime's default value before
        // StartDate is subtracted.
        totalStats.RunningTime = totalStats.EndTime.GetValueOrDefault() - totalStats.StartTime;
        totalStats.TotalMigrationItemsCount = archiveMigration.Total;
        totalStats.FilteredMigrationItemsCount = archiveMigration.TotalFiltered;

        var migrationItemStatistics = archiveMigration.Items.Select(GetMigrationItemStatistics).ToList();
        // Names of the parallel items are gathered first, so their statistics are fetched in one
        // repository call instead of one call per item.
        var filteredItemNames = migrationItemStatistics.Where(x => x.MigratingItemsInParallel).Select(x => x.ImportName).ToList();
        if (filteredItemNames.Count > 0)
        {
            var parallelStats = _archiveStatisticMigrationRepository.GetParallelStatistics(archiveId, filteredItemNames).ToLookup(x => x.UserId);

            foreach (var migrationItemStatistic in migrationItemStatistics)
            {
                if (!migrationItemStatistic.MigratingItemsInParallel)
                {
                    continue;
                }

                // The lookup is keyed by UserId and is matched against each item's ImportName. An
                // item with no matching group is logged and keeps its mapped list unchanged.
                if (parallelStats.Contains(migrationItemStatistic.ImportName))
                {
                    var stats = parallelStats[migrationItemStatistic.ImportName];
                    // Each archive entry is mapped and appended to the item's existing
                    // ParallelMigrationItemStatistics collection, which the earlier mapping must
                    // have left non-null.
                    stats.ForEach(x => migrationItemStatistic.ParallelMigrationItemStatistics.Add(_mappingService.Map<ParallelStatsArchiveEntry?, ParallelMigrationItemStatisticsDto>(x)));
                }
                else
                {
                    _logger.LogError("User {UserId} has no parallel migration item statistics", migrationItemStatistic.ImportName);
                }
            }
        }

        return (totalStats, migrationItemStatistics);
    }

    /// <summary>
    /// True only when the total statistics reader returns a record and the process repository has a
    /// latest history entry for the configuration; either one missing gives false.
    /// </summary>
    public bool IsActualStatisticGenerated(Guid configurationId)
    {
        var totalStatistics = _totalFactory.GetReader(configurationId).Get(null);
        var latestHistoryEntry = _migrationProcessRepository.GetLatestHistoryEntry(configurationId.ToString());
        return totalStatistics != null && latestHistoryEntry != null;
    }

    /// <summary>
    /// The mapped result keeps whatever MultipleSourceItemStatistics the mapping produced unless
    /// the entry has multiple-source details; in that case each detail is mapped separately and the
    /// list is replaced.
    /// </summary>
    private MigrationItemStatisticsDto GetMigrationItemStatistics(UserStatisticArchiveEntry entry)
    {
        var result = _mappingService.Map<UserStatisticArchiveEntry, MigrationItemStatisticsDto>(entry);
        if (entry.MultipleSourceAccountDetails.Any())
        {
            result.MultipleSourceItemStatistics = entry.MultipleSourceAccountDetails.Select(GetMultipleItemStatistics).ToList();
        }

        return result;
    }

    private MultipleSourceItemStatistics GetMultipleItemStatistics(UserStatisticEntry multipleItemStatistic)
    {
        return _mappingService.Map<UserStatisticEntry, MultipleSourceItemStatistics>(multipleItemStatistic);
    }

    /// <summary>
    /// The defaults of an empty lookup and zero counts stand for "no throttling information", which
    /// GetThrottlingData returns on every early exit.
    /// </summary>
    private class ThrottlingData
    {
        public ILookup<string, APIThroughputStatisticsEntity?> ApiThroughputsLookup { get; set; } = Enumerable.Empty<APIThroughputStatisticsEntity>().ToLookup(app => app.UserId);
        public int ImportUsersNumber { get; set; }
        public int ExportUsersNumber { get; set; }
    }
}
