namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the Stats object.
/// </summary>
public class StatsDto
{
    /// <summary>
    ///     Gets or sets the RangeCounts.
    /// </summary>
    public List<RangeCountDto> RangeCounts { get; set; } = new List<RangeCountDto>();

    /// <summary>
    ///     Gets or sets the SourcePlatforms.
    /// </summary>
    public List<PortalStatsPlatformDto> SourcePlatforms { get; set; } = new List<PortalStatsPlatformDto>();

    /// <summary>
    ///     Gets or sets the DestinationPlatforms.
    /// </summary>
    public List<PortalStatsPlatformDto> DestinationPlatforms { get; set; } = new List<PortalStatsPlatformDto>();

    /// <summary>
    ///     Gets or sets the RawData.
    /// </summary>
    public List<RawDataDto> RawData { get; set; } = new List<RawDataDto>();

    /// <summary>
    ///     Gets or sets the FirstMigration.
    /// </summary>
    public long FirstMigration { get; set; }

    /// <summary>
    ///     Gets or sets the LastMigration.
    /// </summary>
    public long LastMigration { get; set; }

    /// <summary>
    ///     Gets or sets the Updated.
    /// </summary>
    public long Updated { get; set; }

    /// <summary>
    /// Gets or sets the client address statistics.
    /// </summary>
    public List<AddressDto> Addresses { get; set; } = new List<AddressDto>();

    /// <summary>
    /// Gets or sets the total count, irrespective of date filtering.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// Gets or sets the total Migration Count, irrespective of date filtering.
    /// </summary>
    public int TotalMigrationCount { get; set; }

    /// <summary>
    /// Gets or sets the days interval.
    /// </summary>
    public int Days { get; set; }
}
