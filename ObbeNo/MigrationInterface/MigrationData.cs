namespace ObbeNo.MigrationInterface;

/// <summary>
/// The end-of-run report a desktop or single-server run sends to the telemetry endpoint
/// ("/v1/completed"): the licence, the version, the elapsed seconds and the imported totals. The
/// serializer writes its properties in camelCase.
/// </summary>
public class MigrationData
{
    public string DomainId { get; set; }

    public string Version { get; set; }

    /// <summary>
    /// Whole seconds.
    /// </summary>
    public long ElapsedTime { get; set; }

    /// <summary>
    /// Bytes imported.
    /// </summary>
    public long TotalSize { get; set; }

    public int TotalAppointments { get; set; }

    public int TotalContacts { get; set; }

    public int TotalEmail { get; set; }

    public int TotalGroups { get; set; }

    public long TotalItems { get; set; }

    public long TotalItemsFailure { get; set; }

    public string PlatformArchitecture { get; set; }

    public string SourcePlatform { get; set; }

    public string DestinationPlatform { get; set; }

    public int ServerCount { get; set; }

    public bool Online { get; set; }
}
