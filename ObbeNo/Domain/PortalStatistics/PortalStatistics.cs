/*
 * Shapes the JSON statistics that PortalStatisticsFetcher reads with Newtonsoft.Json, so property
 * names here must match the response's field names. Every object, list and string starts non-null,
 * so a field absent from the response leaves an empty value rather than null. An explicit null in
 * the JSON still replaces the default.
 */
namespace ObbeNo.Domain.PortalStatistics;

/// <summary>
/// What the vendor's portal knows of a licence's domain: the domain's figures and its migrations
/// over time (dates in Unix milliseconds).
/// </summary>
public class PortalStatistics
{
    /// <summary>
    /// Starts non-null so callers can read DomainInfo fields even when the response omits the
    /// object.
    /// </summary>
    public DomainInfo DomainInfo { get; set; } = new();

    /// <summary>
    /// Starts non-null for the same reason, so the lists inside Stats can be enumerated without a
    /// check.
    /// </summary>
    public Stats Stats { get; set; } = new();
}

public class DomainInfo
{
    /// <summary>
    /// The averages and percentages are doubles as sent, with no rounding or range applied here.
    /// </summary>
    public double AverageItemsSec { get; set; }
    public double AverageKbSec { get; set; }
    public int Count { get; set; }
    public int CountGoogle { get; set; }
    public int CountGoogleVault { get; set; }
    public int CountOffice365 { get; set; }
    public int CountDropbox { get; set; }
    public int CountExchangeOnlineArchive { get; set; }
    public int CountAzureStorage { get; set; }
    public int CountAmazonStorage { get; set; }
    public int CountGoogleCloudStorage { get; set; }
    public int CountAzureStorageSource { get; set; }
    public int CountAmazonStorageSource { get; set; }
    public int CountGoogleCloudStorageSource { get; set; }
    public string Country { get; set; } = string.Empty;
    /// <summary>
    /// Inside DomainInfo the name Guid means this string property, so System.Guid must be written
    /// in full within the class.
    /// </summary>
    public string Guid { get; set; } = string.Empty;
    public long Created { get; set; }
    /// <summary>
    /// Here the platform types are a list; RawData carries the same names as a single string.
    /// </summary>
    public List<string> DestinationTypes { get; set; } = new();
    public string FriendlyName { get; set; } = string.Empty;
    public double ItemSuccessPercentage { get; set; }
    public long LastMigration { get; set; }
    public int MaxCount { get; set; }
    public string Name { get; set; } = string.Empty;
    public double PercentageCompletion { get; set; }
    public List<string> SourceTypes { get; set; } = new();
    public long UniqueTotalItems { get; set; }
    public long UniqueTotalKb { get; set; }
    public long CapSize { get; set; }
    public bool CapEnabled { get; set; }
    public bool CapOverride { get; set; }
    public long Expires { get; set; }
    public bool Unlimited { get; set; }
    public bool Archive { get; set; }
    public bool Backup { get; set; }
    public bool ProgressStatsEnabled { get; set; }
}

/// <summary>
/// Holds the figures over time: RangeCounts splits the period into windows, and SourcePlatforms and
/// DestinationPlatforms give counts per platform name.
/// </summary>
public class Stats
{
    public List<RangeCount> RangeCounts { get; set; } = new();
    public List<PortalStatsPlatform> SourcePlatforms { get; set; } = new();
    public List<PortalStatsPlatform> DestinationPlatforms { get; set; } = new();
    public List<RawData> RawData { get; set; } = new();
    public long FirstMigration { get; set; }
    public long LastMigration { get; set; }
    public long Updated { get; set; }
    public List<Address> Addresses { get; set; } = new();
    public int TotalCount { get; set; }
    public int TotalMigrationCount { get; set; }
    public int Days { get; set; }
}

public class RangeCount
{
    public int Count { get; set; }
    public int GoCount { get; set; }
    /// <summary>
    /// Each window runs from StartDate to EndDate, both in the same millisecond form as the other
    /// dates.
    /// </summary>
    public long StartDate { get; set; }
    public long EndDate { get; set; }
}

public class PortalStatsPlatform
{
    /// <summary>
    /// The platform name is the tracker's text, not a SourcePlatform or DestinationPlatform value.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public int Count { get; set; }
}

public class RawData
{
    public int Count { get; set; }
    public string Domain { get; set; } = string.Empty;
    public string Reseller { get; set; } = string.Empty;
    /// <summary>
    /// Unlike DomainInfo, these types arrive as one string per row and are kept unsplit.
    /// </summary>
    public string SourceTypes { get; set; } = string.Empty;
    public string DestinationTypes { get; set; } = string.Empty;
    public int GoCount { get; set; }
}

public class Address
{
    /// <summary>
    /// Location is free text, and LatLong is kept as given alongside the numeric Latitude and
    /// Longitude.
    /// </summary>
    public string Location { get; set; } = string.Empty;
    public string IsoCountry { get; set; } = string.Empty;
    public string LatLong { get; set; } = string.Empty;
    /// <summary>
    /// The collection expression gives an empty list, the same as new() elsewhere.
    /// </summary>
    public List<string> Domains { get; set; } = [];
    public int Count { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
