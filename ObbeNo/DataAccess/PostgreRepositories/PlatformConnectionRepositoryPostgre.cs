/*
 * Reads and deletes a customer's platform connections and counts the projects that use each one.
 * Both counting queries embed the shared ProjectCountSql subquery, which expects the outer
 * PlatformConnections table to be aliased as c.
 */
using Dapper;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class PlatformConnectionRepositoryPostgre : RepositoryPostgreBase, IPlatformConnectionRepository
{
    /// <summary>
    /// Counts distinct projects, so a project counts once even if it uses the connection as both
    /// source and destination or in several pairs. It refers to c.Id, so it works only inside a
    /// query that aliases PlatformConnections as c.
    /// </summary>
    private const string ProjectCountSql =
        "(SELECT COUNT(DISTINCT pc.ProjectId) FROM ProjectConnections pc WHERE pc.SourceConnectionId = c.Id OR pc.DestinationConnectionId = c.Id)";

    public PlatformConnectionRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public PlatformConnectionEntry? GetById(int id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<PlatformConnectionEntry>("SELECT * FROM PlatformConnections WHERE Id = @id", new { id });
    }

    public IEnumerable<PlatformConnectionEntry> GetByCustomerId(Guid customerId)
    {
        using var connection = OpenConnection();
        // ToList runs the query while the connection is still open; the connection is disposed
        // when the method returns.
        return connection.Query<PlatformConnectionEntry>("SELECT * FROM PlatformConnections WHERE CustomerId = @customerId ORDER BY Id", new { customerId }).ToList();
    }

    public IEnumerable<PlatformConnectionWithProjectCountEntry> GetSummaryWithProjectCountByCustomerId(Guid customerId, PlatformProjectConnectionType? connectionType)
    {
        // A project's source connections are Source connections and its destination ones are
        // Destination connections.
        PlatformConnectionType? type = connectionType switch
        {
            PlatformProjectConnectionType.Source => PlatformConnectionType.Source,
            PlatformProjectConnectionType.Destination => PlatformConnectionType.Destination,
            _ => null
        };

        // When type is null, the test @type::int IS NULL turns off the type filter; the cast lets
        // PostgreSQL type a parameter sent as null. For example, Destination keeps only
        // Destination connections, while a null connectionType lists all of the customer's
        // connections.
        using var connection = OpenConnection();
        return connection.Query<PlatformConnectionWithProjectCountEntry>($@"
SELECT c.*, {ProjectCountSql} AS NumberOfConnectedProjects
FROM PlatformConnections c
WHERE c.CustomerId = @customerId AND (@type::int IS NULL OR c.ConnectionType = @type)
ORDER BY c.Name", new { customerId, type = (int?)type }).ToList();
    }

    public int GetNumberOfConnectedProjectsByConnectionId(int connectionId)
    {
        using var connection = OpenConnection();
        // An unknown connection id yields no row, so ExecuteScalar<int> returns 0.
        return connection.ExecuteScalar<int>($"SELECT {ProjectCountSql} FROM PlatformConnections c WHERE c.Id = @connectionId", new { connectionId });
    }

    public void Delete(int id)
    {
        using var connection = OpenConnection();
        connection.Execute("DELETE FROM PlatformConnections WHERE Id = @id", new { id });
    }
}
