using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The few fields of a migration item that a migration run is queued with.
/// </summary>
public class MigrationItemRef
{
    public int Id { get; set; }

    public Guid ConfigurationId { get; set; }

    public string? ExportName { get; set; }

    public UserType ExportType { get; set; }

    public string? ImportName { get; set; }

    public UserType ImportType { get; set; }
}
