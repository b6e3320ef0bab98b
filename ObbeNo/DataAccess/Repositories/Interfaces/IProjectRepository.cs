using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IProjectRepository
{
    ProjectEntry? GetById(Guid id);

    IEnumerable<ProjectEntry> GetProjectsByCustomerId(Guid customerId);

    /// <summary>
    /// The customer's projects that have at least one batch configuration.
    /// </summary>
    IEnumerable<ProjectEntry> GetProjectsByCustomerIdWithConfigurations(Guid customerId);

    /// <summary>
    /// The project's licence; null when the project has none.
    /// </summary>
    ProjectLicenseEntry? GetLicense(Guid projectId);

    void Insert(ProjectEntry project);

    void Update(ProjectEntry project);

    void SetEstimate(Guid projectId, long estimatedTimeInSeconds);

    /// <summary>
    /// Deletes the project with its connections and batches.
    /// </summary>
    void Delete(Guid id);
}
