/*
 * Builds the live statistics view of one configuration: the totals, one page of per-item
 * statistics and the volume cap usage. The process state comes from the primary migration service
 * client, and the counts come from the totals factory's readers. Items migrating in parallel get
 * their parallel sub-statistics from a second read of the same page, filtered by their names. A
 * separate method turns two throttling states into a message for the user.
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

public partial class StatisticsHelper
{
    public async Task<(TotalMigrationStatisticsDto, List<MigrationItemStatisticsDto>, VolumeCapInfoDto)> GetActualStatistics(Guid configurationId, MigrationItemsFilterDto filter)
    {
        // The live process state and stop reason overwrite the corresponding fields of the stored
        // totals, and the active flag is derived from that state.
        var (migrationState, stopReason) = await _primaryMigrationServiceClient.GetCurrentMigrationState();

        var totalStatisic = mappingService.Map<TotalStatistics?, TotalMigrationStatisticsDto>(_totalFactory.GetReader(configurationId).Get(null));
        // One page of item statistics, read with the filter's size, number, text filter, sort and
        // states.
        var migrationItemsStatistic = mappingService.Map<IEnumerable<UserStatistics?>, List<MigrationItemStatisticsDto>>(_totalFactory.GetItemsReader(configurationId).Top(filter.PageSize, filter.PageNumber, true, true, filter.Filter, filter.SortColumn, filter.SortDirection, filter.States));
        totalStatisic.MigrationState = (MigrationProcessState) migrationState;
        totalStatisic.StopReason = (StopReason) stopReason;
        totalStatisic.MigrationActive = IsMigrationActive((MigrationProcessState) migrationState);

        var filteredItemNames = migrationItemsStatistic
            .Where(x => x.MigratingItemsInParallel)
            .Select(x => x.ImportName)
            .ToList();

        // The second read is made only when the page holds at least one parallel item.
        if (filteredItemNames.Count != 0)
        {
            // The second read repeats the page query, restricted to the parallel items' names, and
            // is indexed by import name.
            var parallelStats = mappingService.Map<IEnumerable<UserStatistics?>, List<MigrationItemStatisticsDto>>(_totalFactory.GetItemsReader(configurationId).Top(filter.PageSize, filter.PageNumber, true, true, filter.Filter, filter.SortColumn, filter.SortDirection, filter.States, filteredItemNames)).ToLookup(x => x.ImportName);
            foreach (var migrationItemStatistic in migrationItemsStatistic)
            {
                if (!migrationItemStatistic.MigratingItemsInParallel)
                {
                    continue;
                }

                // A missing name gives an empty group, not an exception. Only sub-statistics with
                // the item's own parallel migration type are added.
                var stats = parallelStats[migrationItemStatistic.ImportName];
                foreach (var stat in stats.SelectMany(x => x.ParallelMigrationItemStatistics).Where(x => x.ParallelMigrationType == migrationItemStatistic.ParallelMigrationType))
                {
                    migrationItemStatistic.ParallelMigrationItemStatistics.Add(stat);
                }
            }
        }

        // Throttling data
        var historyEntries = migrationProcessRepository.GetLatestMigrationProcessHistoryEntries(configurationId.ToString(), 20);
        var records = mappingService.Map<IEnumerable<MigrationProcessHistoryEntry?>, IEnumerable<MigrationPerformanceHistoryRecordDto>>(historyEntries);

        MigrationPerformanceHistoryRecordDto currentTelemetry = new MigrationPerformanceHistoryRecordDto();
        if (!totalStatisic.MigrationActive)
        {
            currentTelemetry = records.FirstOrDefault()!;
        }

        // VolumeCap data
        var volumeCapInfo = new VolumeCapInfoDto();

        // With the feature off, or with no volume cap support returned, the default
        // VolumeCapInfoDto is returned.
        if (_featuresConfiguration.FeatureGlobalDataVolumeCapEnabled)
        {
            var volumeCapSupport = _primaryMigrationServiceClient.GetVolumeCapSupport();

            if (volumeCapSupport is { Enabled: true })
            {
                volumeCapInfo.Threshold = volumeCapSupport.LimitInBytes;
                volumeCapInfo.DataVolume = totalStatisic.TotalMigratedSizeInBytes;
                // Truncated to whole percent. For example, 999 bytes of 1000 gives 99, and a
                // threshold of 0 gives 0 instead of a division by zero.
                volumeCapInfo.PercentsUsed = volumeCapInfo.Threshold > 0 ? (int)((volumeCapInfo.DataVolume / (double)volumeCapInfo.Threshold) * 100) : 0;
            }
            else if (volumeCapSupport is { Enabled: false })
            {
                // When the cap is disabled, the migrated volume is still reported, with no
                // threshold and 0 percent.
                volumeCapInfo = new VolumeCapInfoDto
                {
                    Threshold = 0,
                    DataVolume = totalStatisic.TotalMigratedSizeInBytes,
                    PercentsUsed = 0,
                };
            }
        }

        return (totalStatisic, migrationItemsStatistic, volumeCapInfo);
    }

    /// <summary>
    /// Both states throttled gives the daily limit message, only the user gives ThrottledOut, only
    /// the source account gives ThrottledOutOtherUser, and neither gives an empty string. The
    /// combined case is checked first because it would otherwise match the user case.
    /// </summary>
    private static string GetNotificationMessage(APIThroughputState userState, APIThroughputState sourceAccountState)
    {
        var userThrottled = userState == APIThroughputState.ThrottledOut;
        var sourceAccountThrottled = sourceAccountState == APIThroughputState.ThrottledOut;

        if (userThrottled && sourceAccountThrottled)
        {
            return "Reached daily export limit. Should be reset soon.";
        }

        if (userThrottled)
        {
            return Constants.ThrottledOut;
        }

        if (sourceAccountThrottled)
        {
            return Constants.ThrottledOutOtherUser;
        }

        return string.Empty;
    }
}
