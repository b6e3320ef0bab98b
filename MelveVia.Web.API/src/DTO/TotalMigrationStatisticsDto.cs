/*
 * Holds the figures for a whole migration run: state, item counts, byte totals, success and
 * failure counts and percentages, timing, per-type and performance statistics, link parser figures
 * and throttling counts. It has only plain properties, so nothing checks that the counts and
 * percentages agree.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.TotalStats;

namespace MelveVia.Web.API.DTO;

public class TotalMigrationStatisticsDto
{
    /// <summary>
    /// JsonStringEnumConverter makes System.Text.Json write and read this enum by member name
    /// instead of by number. StopReason below is handled the same way.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))] public MigrationProcessState MigrationState { get; set; }
    public int MigrationItemsCount { get; set; }
    public DateTime StartTime { get; set; }
    public long RunningMigrationItemsCount { get; set; }
    public int CompletedMigrationItemsCount { get; set; }
    public int FailedMigrationItemsCount { get; set; }
    public long TotalSizeExportedInBytes { get; set; }
    public long TotalSizeImportedInBytes { get; set; }
    public double ExportSuccessPercentage { get; set; }
    public double ExportFailurePercentage { get; set; }
    public double ImportSuccessPercentage { get; set; }
    public double ImportFailurePercentage { get; set; }
    public long TotalExportSuccess { get; set; }
    public long TotalExportFailure { get; set; }
    public long TotalImportSuccess { get; set; }
    public long TotalImportFailure { get; set; }
    /// <summary>
    /// This is set here, as LinkParserStats is, so both are non-null on a new instance.
    /// MigrationPerformanceStatistics and MigrationPerformanceHistory have no initializer and start
    /// as null.
    /// </summary>
    public ItemTypeStatisticsDto ItemTypeStatistics { get; set; } = new();
    public TimeSpan RunningTime { get; set; }
    public int TotalMigrationItemsCount { get; set; }
    public int FilteredMigrationItemsCount { get; set; }
    public MigrationPerformanceStatisticsDto MigrationPerformanceStatistics { get; set; }
    public List<MigrationPerformanceHistoryRecordDto> MigrationPerformanceHistory { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))] public StopReason? StopReason { get; set; }
    /// <summary>
    /// Null until an end time is assigned. StopReason is nullable in the same way.
    /// </summary>
    public DateTime? EndTime { get; set; }
    public int RunningMigrationItemsInParallelCount { get; set; }
    public int ActiveMigrationWorkersCount { get; set; }
    public LinkParserStatistics LinkParserStats { get; set; } = new();
    public int ImportProcessesThrottledCount { get; set; }
    public int ExportProcessesThrottledCount { get; set; }
}
