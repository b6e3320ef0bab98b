namespace ObbeNo.MigrationInterface.Grpc;

/// <summary>
/// The migration service's own settings, the "ServiceConfig" section of its appsettings.json. The
/// installer utilities write RunPrimaryService, RunSecondaryService and MaxUsersPerNode there.
/// </summary>
public class ServiceConfig
{
    /// <summary>
    /// Whether this machine runs the primary service (30061). The worker turns it off when another
    /// primary is alive, so this instance runs only its secondary part.
    /// </summary>
    public bool RunPrimaryService { get; set; }

    /// <summary>
    /// The installer's choice; the primary's default for its own secondary part.
    /// </summary>
    public bool RunSecondaryService { get; set; }

    /// <summary>
    /// The installer's choice; the default number of worker processes a secondary runs at once.
    /// </summary>
    public int MaxUsersPerNode { get; set; } = 20;

    public int DelayBetweenStartAttemptsMilliseconds { get; set; } = 10000;

    public int MaxStartAttempts { get; set; } = 5;

    /// <summary>
    /// Minutes between two reports of the database's idle connections.
    /// </summary>
    public int TrackPostgreIdleConnectionsInterval { get; set; } = 15;

    public int RamMetricsLoggingIntervalSeconds { get; set; } = 60;

    public int RedisMetricsLoggingIntervalSeconds { get; set; } = 60;
}
