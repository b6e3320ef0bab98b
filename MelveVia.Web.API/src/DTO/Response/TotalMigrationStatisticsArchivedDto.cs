using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Web.API.DTO.Response;

/// <summary>
///     Represents the TotalMigrationStatisticsArchived object.
/// </summary>
public class TotalMigrationStatisticsArchivedDto
{
    /// <summary>
    ///     Gets or sets the MigrationState.
    /// </summary>
    public MigrationProcessState MigrationState { get; set; }

    /// <summary>
    ///     Gets or sets the StartTime.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    ///     Gets or sets the StopReason.
    /// </summary>
    public StopReason StopReason { get; set; }

    /// <summary>
    ///     Gets or sets the EndTime.
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    ///     Gets or sets the MigrationItemsCount.
    /// </summary>
    public int MigrationItemsCount { get; set; }

    /// <summary>
    ///     Gets or sets the CompletedMigrationItemsCount.
    /// </summary>
    public int CompletedMigrationItemsCount { get; set; }

    /// <summary>
    ///     Gets or sets the FailedMigrationItemsCount.
    /// </summary>
    public int FailedMigrationItemsCount { get; set; }

    /// <summary>
    ///     Gets or sets the TotalSizeExportedInBytes.
    /// </summary>
    public long TotalSizeExportedInBytes { get; set; }

    /// <summary>
    ///     Gets or sets the TotalSizeImportedInBytes.
    /// </summary>
    public long TotalSizeImportedInBytes { get; set; }

    /// <summary>
    ///     Gets or sets the ExportSuccessPercentage.
    /// </summary>
    public double ExportSuccessPercentage { get; set; }

    /// <summary>
    ///     Gets or sets the ExportFailurePercentage.
    /// </summary>
    public double ExportFailurePercentage { get; set; }

    /// <summary>
    ///     Gets or sets the ImportSuccessPercentage.
    /// </summary>
    public double ImportSuccessPercentage { get; set; }

    /// <summary>
    ///     Gets or sets the ImportFailurePercentage.
    /// </summary>
    public double ImportFailurePercentage { get; set; }

    /// <summary>
    ///     Gets or sets the TotalExportSuccess.
    /// </summary>
    public long TotalExportSuccess { get; set; }

    /// <summary>
    ///     Gets or sets the TotalExportFailure.
    /// </summary>
    public long TotalExportFailure { get; set; }

    /// <summary>
    ///     Gets or sets the TotalImportSuccess.
    /// </summary>
    public long TotalImportSuccess { get; set; }

    /// <summary>
    ///     Gets or sets the TotalImportFailure.
    /// </summary>
    public long TotalImportFailure { get; set; }

    /// <summary>
    ///     Gets or sets the ItemTypeStatistics.
    /// </summary>
    public ItemTypeStatisticsDto ItemTypeStatistics { get; set; } = new ItemTypeStatisticsDto();
}
