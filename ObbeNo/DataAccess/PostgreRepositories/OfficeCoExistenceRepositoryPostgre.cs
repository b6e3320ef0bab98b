/*
 * Reads and upserts rows of the OfficeCoExistence table by their string id, each call on a
 * connection of its own.
 */
using Dapper;
using ObbeNo.DataAccess.Models.OfficeCoExistence;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class OfficeCoExistenceRepositoryPostgre : RepositoryPostgreBase, IOfficeCoExistenceRepository
{
    public OfficeCoExistenceRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public OfficeCoExistenceEntry? GetById(string id)
    {
        using var connection = OpenConnection();
        // QuerySingleOrDefault returns null when no row has the id.
        return connection.QuerySingleOrDefault<OfficeCoExistenceEntry>("SELECT * FROM OfficeCoExistence WHERE Id = @id", new { id });
    }

    public void Save(OfficeCoExistenceEntry entry)
    {
        using var connection = OpenConnection();
        // ON CONFLICT makes Save an upsert: a new id inserts a row, and an existing one has its
        // status and completion time overwritten. Status is stored as the enum's integer value.
        connection.Execute(@"INSERT INTO OfficeCoExistence (Id, Status, CompletedOn) VALUES (@Id, @Status, @CompletedOn)
ON CONFLICT (Id) DO UPDATE SET Status = EXCLUDED.Status, CompletedOn = EXCLUDED.CompletedOn",
            new { entry.Id, Status = (int)entry.Status, entry.CompletedOn });
    }
}
