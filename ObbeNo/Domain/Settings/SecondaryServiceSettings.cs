namespace ObbeNo.Domain.Settings;

/// <summary>
/// The settings of a secondary migration service: the defaults every secondary uses, or one
/// machine's own.
/// </summary>
public class SecondaryServiceSettings
{
    /// <summary>
    /// How many worker processes the secondary runs at once.
    /// </summary>
    public uint MaxMigrationProcessesPerService { get; set; }

    public bool ValidateSslCerts { get; set; }
}
