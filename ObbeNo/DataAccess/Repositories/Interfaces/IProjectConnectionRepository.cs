using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IProjectConnectionRepository
{
    IEnumerable<ProjectConnectionEntry> GetProjectConnectionsByProjectId(Guid projectId);

    /// <summary>
    /// The customer's projects with their connection pairs, by project name; a filter left null
    /// does not filter.
    /// </summary>
    IEnumerable<ProjectConnectionSummaryEntry> GetProjectConnectionSummaries(Guid customerId, bool? isIncomplete = null, bool? isArchived = null);

    /// <summary>
    /// A project's connection pairs with their batches, one row a batch (see
    /// <see cref="ProjectConnectionOverviewEntry"/>); empty when the project is not the customer's.
    /// </summary>
    IEnumerable<ProjectConnectionOverviewEntry> GetProjectConnectionOverviewData(Guid projectId, Guid customerId);

    /// <summary>
    /// The project with its first connection pair; null when there is no such project.
    /// </summary>
    IncompleteProjectConnectionEntry? GetIncompleteProjectConnections(Guid projectId);

    /// <summary>
    /// The domain of the project's destination connection; null when it has none.
    /// </summary>
    string? GetProjectDomainFromDestConnection(Guid projectId);

    /// <summary>
    /// Stores the pair and sets its new id on <paramref name="entry"/>.
    /// </summary>
    void Insert(ProjectConnectionEntry entry);

    void Update(ProjectConnectionEntry entry);

    void Delete(int id);
}
