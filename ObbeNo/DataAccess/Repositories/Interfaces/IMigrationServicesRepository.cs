using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMigrationServicesRepository
{
    IEnumerable<MigrationServiceEntry> GetAll();

    void InsertOrUpdate(string serviceId, MigrationServiceState state, string version, DateTime updatedOn);

    /// <summary>
    /// Removes the services that have not reported for more than the given number of days.
    /// </summary>
    void DeleteOutdated(int days);

    void ExecutePendingOperationsForMigrations(bool usePrimaryService, uint autostart, CancellationToken cancellationToken, Guid migrationLogicalServiceId);
}
