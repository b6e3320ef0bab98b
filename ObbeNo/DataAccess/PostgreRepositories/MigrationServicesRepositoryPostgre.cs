using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationServicesRepositoryPostgre : RepositoryPostgreBase, IMigrationServicesRepository
{
    public MigrationServicesRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public IEnumerable<MigrationServiceEntry> GetAll()
    {
        using var connection = OpenConnection();
        return connection.Query<MigrationServiceEntry>("SELECT ServiceId, State, Version, UpdatedOn FROM MigrationServices ORDER BY ServiceId").ToList();
    }

    public void InsertOrUpdate(string serviceId, MigrationServiceState state, string version, DateTime updatedOn)
    {
        ArgumentException.ThrowIfNullOrEmpty(serviceId);

        using var connection = OpenConnection();
        connection.Execute(@"
INSERT INTO MigrationServices (ServiceId, State, Version, UpdatedOn) VALUES (@serviceId, @state, @version, @updatedOn)
ON CONFLICT (ServiceId) DO UPDATE SET State = EXCLUDED.State, Version = EXCLUDED.Version, UpdatedOn = EXCLUDED.UpdatedOn",
            new { serviceId, state = (short)state, version, updatedOn });
    }

    public void DeleteOutdated(int days)
    {
        using var connection = OpenConnection();
        connection.Execute("DELETE FROM MigrationServices WHERE UpdatedOn < @limit", new { limit = DateTime.UtcNow.AddDays(-days) });
    }

    /// <summary>
    /// Not written: what a pending operation is, and what running one does, belongs to the
    /// secondary migration service, whose code is missing (see the README).
    /// </summary>
    public void ExecutePendingOperationsForMigrations(bool usePrimaryService, uint autostart, CancellationToken cancellationToken, Guid migrationLogicalServiceId)
    {
        throw new NotSupportedException("Pending migration operations are run by the secondary migration service.");
    }
}
