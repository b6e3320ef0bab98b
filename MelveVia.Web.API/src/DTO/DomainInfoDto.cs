/*
 * Holds per-domain statistics as a flat property bag: throughput averages, per-platform counts,
 * timestamps, item totals, cap settings and feature flags. Strings and lists start empty, so a
 * freshly built instance never hands out null for them. Numbers start at zero and flags at false.
 */
using System.Collections.Generic;

namespace MelveVia.Web.API.DTO;

public class DomainInfoDto
{
    public double AverageItemsSec { get; set; }

    public double AverageKbSec { get; set; }

    public int Count { get; set; }

    public int CountGoogle { get; set; }

    public int CountGoogleVault { get; set; }

    /// <summary>
    /// The per-platform counters below are separate ints, and nothing here checks that they add up
    /// to Count.
    /// </summary>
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

    public string Guid { get; set; } = string.Empty;

    /// <summary>
    /// Created, LastMigration and Expires are plain long values, and this class fixes no unit or
    /// epoch for them.
    /// </summary>
    public long Created { get; set; }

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
