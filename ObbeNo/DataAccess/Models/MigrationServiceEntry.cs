using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The last reported state of the migration service on one machine.
/// </summary>
public class MigrationServiceEntry
{
    /// <summary>
    /// The machine name.
    /// </summary>
    public string ServiceId { get; set; }

    public MigrationServiceState State { get; set; }

    public string? Version { get; set; }

    public DateTime UpdatedOn { get; set; }
}
