using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Web.API.DTO;

/// <summary>
/// Represents a connection with the count of connected projects
/// </summary>
public class ConnectionWithProjectCountDto
{
    /// <summary>
    /// The connection id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The platform id.
    /// </summary>
    public int PlatformId { get; set; }

    /// <summary>
    /// The storage platform the connection is derived from (i.e. 'Amazon Storage').
    /// </summary>
    public string PlatformName { get; set; }

    /// <summary>
    /// The description of the storage platform the connection is derived from.
    /// </summary>
    public string PlatformDescription { get; set; }

    /// <summary>
    /// The domain (tenant) the connection relates to (i.e. 'contoso.com').
    /// </summary>
    public string Domain { get; set; }

    /// <summary>
    /// The name is used to uniquely refer to a connection when retrieving assets from
    /// data warehouses.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///  Specifies whether the connection is to a source or destination platform.
    /// </summary>
    public PlatformProjectConnectionType ConnectionType { get; set; }

    /// <summary>
    /// The connection status.
    /// </summary>
    public PlatformConnectionStatus TestStatus { get; set; }

    /// <summary>
    /// The date when the connection was created.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// The number of projects that are configured with one or more migration jobs against the connection.
    /// </summary>
    /// <remarks>
    /// This is used to describe how many projects are referencing a connection rather than enumerate a list.
    /// </remarks>
    public int NumberOfConnectedProjects { get; set; }
}
