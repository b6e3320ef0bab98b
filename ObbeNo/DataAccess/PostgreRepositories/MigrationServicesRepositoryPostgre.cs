using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Models;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.MigrationInterface;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationServicesRepositoryPostgre : RepositoryPostgreBase, IMigrationServicesRepository
{
    /// <summary>
    /// The time between two passes of the pending-operations loop.
    /// </summary>
    public static readonly TimeSpan PendingOperationsInterval = TimeSpan.FromSeconds(15);

    private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationServicesRepositoryPostgre));

    private readonly IReadOnlyList<ISecondaryService> _secondaryServices;

    public MigrationServicesRepositoryPostgre(IConnectionFactory connectionFactory)
        : this(connectionFactory, Array.Empty<ISecondaryService>())
    {
    }

    /// <summary>
    /// In the migration service, with its secondary part, whose pending operations the loop runs.
    /// </summary>
    public MigrationServicesRepositoryPostgre(IConnectionFactory connectionFactory, IEnumerable<ISecondaryService> secondaryServices)
        : base(connectionFactory)
    {
        _secondaryServices = (secondaryServices ?? throw new ArgumentNullException(nameof(secondaryServices))).ToList();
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
    /// The secondary service's loop, until cancelled: each pass runs the secondary's pending
    /// operations (its report to the primary: the items it runs, the most it may run
    /// (<paramref name="autostart"/>), whether it shares its process with the primary, and its
    /// session, <paramref name="migrationLogicalServiceId"/>). A failed pass is logged and the loop
    /// goes on.
    /// </summary>
    public void ExecutePendingOperationsForMigrations(bool usePrimaryService, uint autostart, CancellationToken cancellationToken, Guid migrationLogicalServiceId)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            foreach (var secondaryService in _secondaryServices)
            {
                try
                {
                    secondaryService.ExecutePendingOperations(usePrimaryService, autostart, migrationLogicalServiceId);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Pending operations of the secondary service failed");
                }
            }

            cancellationToken.WaitHandle.WaitOne(PendingOperationsInterval);
        }
    }
}
