/*
 * Writes the PlatformConnectionFiles table for the platform connection file repository, each call
 * on its own connection.
 */
using Dapper;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class PlatformConnectionFileRepositoryPostgre
{
    public int Insert(PlatformConnectionFileEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        // RETURNING Id hands the key the database assigns to ExecuteScalar, which returns it. The
        // entry's own Id is neither sent nor set.
        return connection.ExecuteScalar<int>(@"
INSERT INTO PlatformConnectionFiles (ConnectionId, InstanceId, Name, Data)
VALUES (@ConnectionId, @InstanceId, @Name, @Data)
RETURNING Id", new { entry.ConnectionId, entry.InstanceId, entry.Name, entry.Data });
    }

    public void Update(PlatformConnectionFileEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        // Only the name and data change, so the connection and instance a file belongs to stay as
        // inserted. An unknown id updates nothing and raises no error.
        connection.Execute("UPDATE PlatformConnectionFiles SET Name = @Name, Data = @Data WHERE Id = @Id", new { entry.Id, entry.Name, entry.Data });
    }
}
