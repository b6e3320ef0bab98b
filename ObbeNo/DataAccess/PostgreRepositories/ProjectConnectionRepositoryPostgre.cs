/*
 * Reads and writes the pairs that link a project to one source and one destination platform
 * connection. The summary query returns flattened project and pair rows, and Dapper's
 * multi-mapping regroups them into one entry per project. The overview and incomplete-project
 * queries return flat rows joined across projects, pairs, connections and configurations. Where a
 * single pair stands for a project, the pair with the lowest id is used.
 */
using Dapper;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ProjectConnectionRepositoryPostgre : RepositoryPostgreBase, IProjectConnectionRepository
{
    public ProjectConnectionRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public IEnumerable<ProjectConnectionEntry> GetProjectConnectionsByProjectId(Guid projectId)
    {
        using var connection = OpenConnection();
        return connection.Query<ProjectConnectionEntry>("SELECT * FROM ProjectConnections WHERE ProjectId = @projectId ORDER BY Id", new { projectId }).ToList();
    }

    public IEnumerable<ProjectConnectionSummaryEntry> GetProjectConnectionSummaries(Guid customerId, bool? isIncomplete = null, bool? isArchived = null)
    {
        // The LEFT JOINs keep projects that have no pairs; such a project yields one row whose
        // source and destination columns are all NULL. The null casts make each boolean filter
        // optional. Ordering by domain and then by project id keeps each project's rows next to
        // each other, and the grouping below relies on this.
        const string sql = @"
SELECT p.Id AS ProjectId, p.Domain AS ProjectName, p.IsArchived, p.IncompleteConnections,
       s.Id, s.Domain, s.Name, s.Platform AS PlatformId, s.TestStatus,
       d.Id, d.Domain, d.Name, d.Platform AS PlatformId, d.TestStatus
FROM Projects p
LEFT JOIN ProjectConnections pc ON pc.ProjectId = p.Id
LEFT JOIN PlatformConnections s ON s.Id = pc.SourceConnectionId
LEFT JOIN PlatformConnections d ON d.Id = pc.DestinationConnectionId
WHERE p.CustomerId = @customerId
  AND (@isIncomplete::boolean IS NULL OR p.IncompleteConnections = @isIncomplete)
  AND (@isArchived::boolean IS NULL OR p.IsArchived = @isArchived)
ORDER BY p.Domain, p.Id, pc.Id";

        var projects = new List<ProjectConnectionSummaryEntry>();
        using var connection = OpenConnection();
        // splitOn "Id,Id" starts the source connection at s.Id and the destination at d.Id.
        // Because rows arrive grouped by project, comparing with the last entry added is enough: a
        // new ProjectId starts an entry and the same ProjectId adds to it. Two projects with the
        // same domain stay separate because p.Id is in the ORDER BY.
        connection.Query<ProjectConnectionSummaryEntry, ConnectionSummaryEntry, ConnectionSummaryEntry, ProjectConnectionSummaryEntry>(sql,
            (project, source, destination) =>
            {
                var current = projects.LastOrDefault();
                if (current == null || current.ProjectId != project.ProjectId)
                {
                    current = project;
                    projects.Add(current);
                }

                // A project without pairs has both parts null after the split, so it is listed
                // with an empty Connections list.
                if (source != null || destination != null)
                {
                    current.Connections.Add(new ProjectConnectionPairEntry { SourceConnection = source, DestinationConnection = destination });
                }

                return current;
            },
            new { customerId, isIncomplete, isArchived },
            splitOn: "Id,Id");
        // Returns the list built inside the callback. Query's own result, which holds one element
        // per row, is discarded.
        return projects;
    }

    public IEnumerable<ProjectConnectionOverviewEntry> GetProjectConnectionOverviewData(Guid projectId, Guid customerId)
    {
        // The inner joins drop projects without pairs. Each pair appears once for every matching
        // configuration that is not a domain-scan environment, or once with COALESCE defaults for
        // the id, phase and batch type when it has none. The latest process state comes from the
        // newest MigrationProcessHistory row, matched on the configuration id as text.
        const string sql = @"
SELECT p.Id AS ProjectId, p.Domain AS ProjectName, p.LicenseKey,
       s.Id AS SourceConnectionId, s.Name AS SourceName, s.Domain AS SourceDomain, s.Platform AS SourcePlatformId,
       d.Id AS DestinationConnectionId, d.Name AS DestinationName, d.Domain AS DestinationDomain, d.Platform AS DestinationPlatformId,
       COALESCE(c.Id, '00000000-0000-0000-0000-000000000000') AS ConfigurationId, c.Name AS BatchName, c.CreatedOn,
       COALESCE(c.MigrationPhase, 0) AS MigrationPhase, COALESCE(c.MigrationItemsBatchType, 0) AS MainBatchType, c.Tags,
       (SELECT h.State FROM MigrationProcessHistory h WHERE h.ConfigurationId = c.Id::text ORDER BY h.Timestamp DESC LIMIT 1) AS ConnectionBatchLatestMigrationProcessState
FROM Projects p
JOIN ProjectConnections pc ON pc.ProjectId = p.Id
JOIN PlatformConnections s ON s.Id = pc.SourceConnectionId
JOIN PlatformConnections d ON d.Id = pc.DestinationConnectionId
LEFT JOIN Configurations c ON c.ProjectId = p.Id AND c.SourceConnectionId = s.Id AND c.DestinationConnectionId = d.Id AND NOT c.DomainScanEnvironment
WHERE p.Id = @projectId AND p.CustomerId = @customerId
ORDER BY s.Id, c.Name";

        using var connection = OpenConnection();
        return connection.Query<ProjectConnectionOverviewEntry>(sql, new { projectId, customerId }).ToList();
    }

    public IncompleteProjectConnectionEntry? GetIncompleteProjectConnections(Guid projectId)
    {
        // Only the project's first pair, by lowest id, is joined. A project with no pairs still
        // yields one row with null connection fields and test statuses of 0, and an unknown
        // project id gives null.
        const string sql = @"
SELECT p.Id AS ProjectId, p.Domain AS ProjectName, p.LicenseKey,
       s.Id AS SourceConnectionId, s.Name AS SourceConnectionName, s.Domain AS SourceConnectionDomain, s.Platform AS SourceConnectionPlatformId,
       COALESCE(s.TestStatus, 0) AS SourceConnectionTestStatus, s.CreatedOn AS SourceConnectionCreatedOn,
       d.Id AS DestinationConnectionId, d.Name AS DestinationConnectionName, d.Domain AS DestinationConnectionDomain, d.Platform AS DestinationConnectionPlatformId,
       COALESCE(d.TestStatus, 0) AS DestinationConnectionTestStatus, d.CreatedOn AS DestinationConnectionCreatedOn
FROM Projects p
LEFT JOIN ProjectConnections pc ON pc.Id = (SELECT MIN(x.Id) FROM ProjectConnections x WHERE x.ProjectId = p.Id)
LEFT JOIN PlatformConnections s ON s.Id = pc.SourceConnectionId
LEFT JOIN PlatformConnections d ON d.Id = pc.DestinationConnectionId
WHERE p.Id = @projectId";

        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<IncompleteProjectConnectionEntry>(sql, new { projectId });
    }

    public string? GetProjectDomainFromDestConnection(Guid projectId)
    {
        using var connection = OpenConnection();
        // The destination domain of the project's first pair, or null when the project has none.
        return connection.QueryFirstOrDefault<string>(@"
SELECT d.Domain FROM ProjectConnections pc JOIN PlatformConnections d ON d.Id = pc.DestinationConnectionId
WHERE pc.ProjectId = @projectId ORDER BY pc.Id", new { projectId });
    }

    public void Insert(ProjectConnectionEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var connection = OpenConnection();
        // Writes the key from RETURNING Id back into the entry, so callers read the new id from
        // the object they passed.
        entry.Id = connection.ExecuteScalar<int>(@"
INSERT INTO ProjectConnections (ProjectId, SourceConnectionId, DestinationConnectionId, CreatedOn, CreatedBy)
VALUES (@ProjectId, @SourceConnectionId, @DestinationConnectionId, @CreatedOn, @CreatedBy) RETURNING Id", entry);
    }

    public void Update(ProjectConnectionEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var connection = OpenConnection();
        // ProjectId and CreatedBy are not updated, so a pair cannot move to another project.
        connection.Execute(@"
UPDATE ProjectConnections SET SourceConnectionId = @SourceConnectionId, DestinationConnectionId = @DestinationConnectionId, CreatedOn = @CreatedOn
WHERE Id = @Id", entry);
    }

    public void Delete(int id)
    {
        using var connection = OpenConnection();
        connection.Execute("DELETE FROM ProjectConnections WHERE Id = @id", new { id });
    }
}
