/*
 * Keeps at most one schedule row per configuration. Insert upserts by ConfigurationId and Delete
 * removes the row. The getters read one configuration, all rows, or the rows within a customer's
 * scope. ScheduleType is written as its int value.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationSchedulingRepositoryPostgre : RepositoryPostgreBase, IMigrationSchedulingRepository
{
    public MigrationSchedulingRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public MigrationSchedulingEntry? Get(Guid configurationId)
    {
        using var connection = OpenConnection();
        // Null when the configuration has no schedule.
        return connection.QuerySingleOrDefault<MigrationSchedulingEntry>(
            "SELECT ConfigurationId, ScheduleType, Data FROM MigrationSchedulings WHERE ConfigurationId = @configurationId", new { configurationId });
    }

    public List<MigrationSchedulingEntry> GetAll()
    {
        using var connection = OpenConnection();
        return connection.Query<MigrationSchedulingEntry>("SELECT ConfigurationId, ScheduleType, Data FROM MigrationSchedulings ORDER BY ConfigurationId").ToList();
    }

    public List<MigrationSchedulingEntry> Get(Guid customerId, Guid? projectId, Guid? configurationId)
    {
        using var connection = OpenConnection();
        // Joins through Configurations and Projects to reach the customer; a null projectId or
        // configurationId drops that condition, so only customerId is required, and the casts give
        // Postgres a type for null parameters.
        return connection.Query<MigrationSchedulingEntry>(@"
SELECT s.ConfigurationId, s.ScheduleType, s.Data
FROM MigrationSchedulings s
JOIN Configurations c ON c.Id = s.ConfigurationId
JOIN Projects p ON p.Id = c.ProjectId
WHERE p.CustomerId = @customerId
  AND (@projectId::uuid IS NULL OR p.Id = @projectId)
  AND (@configurationId::uuid IS NULL OR c.Id = @configurationId)
ORDER BY s.ConfigurationId", new { customerId, projectId, configurationId }).ToList();
    }

    public void Insert(MigrationSchedulingEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var connection = OpenConnection();
        // A second Insert for the same configuration replaces its type and data instead of
        // failing.
        connection.Execute(@"
INSERT INTO MigrationSchedulings (ConfigurationId, ScheduleType, Data) VALUES (@ConfigurationId, @ScheduleType, @Data)
ON CONFLICT (ConfigurationId) DO UPDATE SET ScheduleType = EXCLUDED.ScheduleType, Data = EXCLUDED.Data",
            new { entry.ConfigurationId, ScheduleType = (int)entry.ScheduleType, entry.Data });
    }

    public void Delete(Guid configurationId)
    {
        using var connection = OpenConnection();
        // Deleting the schedule of a configuration that has none changes nothing.
        connection.Execute("DELETE FROM MigrationSchedulings WHERE ConfigurationId = @configurationId", new { configurationId });
    }
}
