/*
 * Reads and deletes the files stored for platform connections; the other half of this partial
 * class writes them.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class PlatformConnectionFileRepositoryPostgre : RepositoryPostgreBase, IPlatformConnectionFileRepository
{
    public PlatformConnectionFileRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public PlatformConnectionFileEntry? GetConnectionFileByConnectionId(int connectionId, string instanceId)
    {
        using var connection = OpenConnection();
        // A connection and instance may hold several files. ORDER BY Id with QueryFirstOrDefault
        // picks the oldest one, and gives null when there is none.
        return connection.QueryFirstOrDefault<PlatformConnectionFileEntry>(
            "SELECT * FROM PlatformConnectionFiles WHERE ConnectionId = @connectionId AND InstanceId = @instanceId ORDER BY Id",
            new { connectionId, instanceId });
    }

    public void Delete(int id)
    {
        using var connection = OpenConnection();
        // Deleting an unknown id affects no rows and raises no error.
        connection.Execute("DELETE FROM PlatformConnectionFiles WHERE Id = @id", new { id });
    }
}
