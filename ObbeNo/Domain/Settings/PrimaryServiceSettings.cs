namespace ObbeNo.Domain.Settings;

/// <summary>
/// The primary migration service's settings; its own secondary part (when it runs one) uses the
/// settings it inherits.
/// </summary>
public class PrimaryServiceSettings : SecondaryServiceSettings
{
    /// <summary>
    /// Whether items go to the busiest secondary that still has room, rather than to the least
    /// busy one.
    /// </summary>
    public bool AllocateMigrationItemsBusyFirst { get; set; }

    public bool AutoUpgradeOutdatedSecondaryServices { get; set; }

    /// <summary>
    /// How many batches may run at once; 0 sets no limit.
    /// </summary>
    public uint MaxConcurrentBatches { get; set; }

    /// <summary>
    /// The Redis server's address; empty means the database server's host.
    /// </summary>
    public string RedisLocation { get; set; }

    public bool RunSecondaryService { get; set; }
}
