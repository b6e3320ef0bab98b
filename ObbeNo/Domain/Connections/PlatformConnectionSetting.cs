using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// A stored platform connection, without its settings.
/// </summary>
public class PlatformConnectionSetting
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public PlatformConnectionType ConnectionType { get; set; }

    /// <summary>
    /// A MigrationPlatformExport value for a source, a MigrationPlatformImport value otherwise.
    /// </summary>
    public int Platform { get; set; }

    public string? Domain { get; set; }
}
