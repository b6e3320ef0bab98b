using ObbeNo.DataAccess.Models.MigrationReadiness;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMigrationReadinessRepository
{
    MigrationReadinessEntry? Get(Guid configurationId);

    /// <summary>
    /// The tests of the batch's readiness scan, in the order they ran.
    /// </summary>
    IEnumerable<MigrationReadinessTestEntry> GetProgress(Guid configurationId);

    /// <summary>
    /// Records a new scan of the batch, replacing its previous one and that one's tests.
    /// </summary>
    void Insert(MigrationReadinessEntry entry);

    /// <summary>
    /// Writes the scan's state, keeping its tests.
    /// </summary>
    void Update(MigrationReadinessEntry entry);

    /// <summary>
    /// Adds a test of the batch's scan; its id is set.
    /// </summary>
    void AddTest(MigrationReadinessTestEntry test);

    /// <summary>
    /// Whether a readiness scan of another batch is pending or in progress.
    /// </summary>
    bool IsOtherRunning(Guid configurationId);
}
