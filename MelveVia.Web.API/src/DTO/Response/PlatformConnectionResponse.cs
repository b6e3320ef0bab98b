/*
 * Returns one saved platform connection, generic over its settings type so each connection kind
 * can carry its own settings shape.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.DTO.Response;

public class PlatformConnectionResponse<TConnectionSettings> where TConnectionSettings : IConnectionSettingsDto
{
    /// <summary>
    /// Required members must be set in the object initializer, or the code does not compile.
    /// </summary>
    public required int Id { get; set; }
    public required string Name { get; set; }
    public required PlatformConnectionType ConnectionType { get; set; }
    public required TConnectionSettings Settings { get; set; }
    /// <summary>
    /// Defaults to an empty list when not assigned.
    /// </summary>
    public IReadOnlyList<string> SetSecrets { get; set; } = [];
}
