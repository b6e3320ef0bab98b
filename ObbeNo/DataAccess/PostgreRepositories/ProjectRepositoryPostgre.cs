/*
 * Reads and writes Projects rows, which are keyed by a guid the caller supplies, not one the
 * database generates. Each call opens its own connection, and lists are materialized before it
 * closes.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ProjectRepositoryPostgre : RepositoryPostgreBase, IProjectRepository
{
    public ProjectRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public ProjectEntry? GetById(Guid id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ProjectEntry>("SELECT * FROM Projects WHERE Id = @id", new { id });
    }

    public IEnumerable<ProjectEntry> GetProjectsByCustomerId(Guid customerId)
    {
        using var connection = OpenConnection();
        return connection.Query<ProjectEntry>("SELECT * FROM Projects WHERE CustomerId = @customerId ORDER BY Domain", new { customerId }).ToList();
    }

    public IEnumerable<ProjectEntry> GetProjectsByCustomerIdWithConfigurations(Guid customerId)
    {
        using var connection = OpenConnection();
        // EXISTS keeps only projects with at least one configuration, and lists each one once
        // however many configurations it has.
        return connection.Query<ProjectEntry>(@"
SELECT p.* FROM Projects p
WHERE p.CustomerId = @customerId AND EXISTS (SELECT 1 FROM Configurations c WHERE c.ProjectId = p.Id)
ORDER BY p.Domain", new { customerId }).ToList();
    }

    public ProjectLicenseEntry? GetLicense(Guid projectId)
    {
        using var connection = OpenConnection();
        // A project without a license key yields null, just like a missing project.
        return connection.QuerySingleOrDefault<ProjectLicenseEntry>(
            "SELECT Id AS ProjectId, LicenseKey FROM Projects WHERE Id = @projectId AND LicenseKey IS NOT NULL", new { projectId });
    }

    public void Insert(ProjectEntry project)
    {
        ArgumentNullException.ThrowIfNull(project);

        using var connection = OpenConnection();
        // The caller must set Id; no id is generated here.
        connection.Execute(@"
INSERT INTO Projects (Id, CustomerId, Domain, CreatedOn, CreatedBy, IsArchived, IncompleteConnections, MarkedForDeletion, LicenseKey, EstimatedTimeInSeconds)
VALUES (@Id, @CustomerId, @Domain, @CreatedOn, @CreatedBy, @IsArchived, @IncompleteConnections, @MarkedForDeletion, @LicenseKey, @EstimatedTimeInSeconds)", project);
    }

    public void Update(ProjectEntry project)
    {
        ArgumentNullException.ThrowIfNull(project);

        using var connection = OpenConnection();
        // CustomerId, CreatedOn and CreatedBy are left as inserted.
        connection.Execute(@"
UPDATE Projects SET Domain = @Domain, IsArchived = @IsArchived, IncompleteConnections = @IncompleteConnections,
    MarkedForDeletion = @MarkedForDeletion, LicenseKey = @LicenseKey, EstimatedTimeInSeconds = @EstimatedTimeInSeconds
WHERE Id = @Id", project);
    }

    public void Delete(Guid id)
    {
        using var connection = OpenConnection();
        connection.Execute("DELETE FROM Projects WHERE Id = @id", new { id });
    }

    public void SetEstimate(Guid projectId, long estimatedTimeInSeconds)
    {
        using var connection = OpenConnection();
        // Changes only the estimate. An unknown id updates no row.
        connection.Execute("UPDATE Projects SET EstimatedTimeInSeconds = @estimatedTimeInSeconds WHERE Id = @projectId", new { projectId, estimatedTimeInSeconds });
    }
}
