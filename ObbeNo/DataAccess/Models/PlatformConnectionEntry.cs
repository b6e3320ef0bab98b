using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A customer's connection to a source or destination platform. <see cref="Platform"/> holds a
/// MigrationPlatformExport value for a source and a MigrationPlatformImport value otherwise.
/// </summary>
public class PlatformConnectionEntry
{
    public int Id { get; set; }

    public Guid CustomerId { get; set; }

    public string Name { get; set; }

    public string? Domain { get; set; }

    public int Platform { get; set; }

    public PlatformConnectionType ConnectionType { get; set; }

    public PlatformConnectionStatus TestStatus { get; set; }

    public DateTime CreatedOn { get; set; }
}
