namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The one row through which the programs find each other: the machine that runs the primary
/// migration service, and the web API's base URL.
/// </summary>
public class MasterRegistryEntry
{
    /// <summary>
    /// The machine name of the primary migration service.
    /// </summary>
    public string? MasterEndpoint { get; set; }

    /// <summary>
    /// The web API's base URL, which the migration service calls back.
    /// </summary>
    public string? PrimaryServiceUrl { get; set; }

    public DateTime Timestamp { get; set; }
}
