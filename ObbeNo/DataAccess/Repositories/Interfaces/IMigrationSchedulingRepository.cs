using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMigrationSchedulingRepository
{
    MigrationSchedulingEntry? Get(Guid configurationId);

    /// <summary>
    /// Every stored schedule.
    /// </summary>
    List<MigrationSchedulingEntry> GetAll();

    /// <summary>
    /// The schedules of a customer's batches; a project or configuration id, when given, narrows
    /// them down.
    /// </summary>
    List<MigrationSchedulingEntry> Get(Guid customerId, Guid? projectId, Guid? configurationId);

    /// <summary>
    /// Stores the batch's schedule, replacing the one it had.
    /// </summary>
    void Insert(MigrationSchedulingEntry entry);

    void Delete(Guid configurationId);
}
