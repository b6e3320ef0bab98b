using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IPlatformConnectionRepository
{
    PlatformConnectionEntry? GetById(int id);

    IEnumerable<PlatformConnectionEntry> GetByCustomerId(Guid customerId);

    /// <summary>
    /// The customer's connections with their project counts; with a connection type, only the
    /// source or only the destination connections.
    /// </summary>
    IEnumerable<PlatformConnectionWithProjectCountEntry> GetSummaryWithProjectCountByCustomerId(Guid customerId, PlatformProjectConnectionType? connectionType);

    /// <summary>
    /// The number of projects that use the connection as their source or destination.
    /// </summary>
    int GetNumberOfConnectedProjectsByConnectionId(int connectionId);

    void Delete(int id);
}
