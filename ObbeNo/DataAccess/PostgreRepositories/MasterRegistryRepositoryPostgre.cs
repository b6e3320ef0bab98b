/*
 * Keeps a single row, Id 1, in MasterRegistry. Get reads that row, or returns null if it has never
 * been written, and Update creates or merges it in one upsert.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MasterRegistryRepositoryPostgre : RepositoryPostgreBase, IMasterRegistryRepository
{
    public MasterRegistryRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public MasterRegistryEntry? Get()
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<MasterRegistryEntry>("SELECT MasterEndpoint, PrimaryServiceUrl, Timestamp FROM MasterRegistry WHERE Id = 1");
    }

    public void Update(MasterRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var connection = OpenConnection();
        // On conflict, a null MasterEndpoint or PrimaryServiceUrl keeps the stored value, while
        // Timestamp is always replaced; for example, an entry with only a new Timestamp refreshes
        // it and leaves both addresses as they were.
        connection.Execute(@"
INSERT INTO MasterRegistry (Id, MasterEndpoint, PrimaryServiceUrl, Timestamp)
VALUES (1, @MasterEndpoint, @PrimaryServiceUrl, @Timestamp)
ON CONFLICT (Id) DO UPDATE SET
    MasterEndpoint = COALESCE(EXCLUDED.MasterEndpoint, MasterRegistry.MasterEndpoint),
    PrimaryServiceUrl = COALESCE(EXCLUDED.PrimaryServiceUrl, MasterRegistry.PrimaryServiceUrl),
    Timestamp = EXCLUDED.Timestamp", entry);
    }
}
