namespace ObbeNo.Domain.UsersExport;

/// <summary>
/// The migration items (users) of a batch.
/// </summary>
public interface IUserManager
{
    /// <summary>
    /// How many items the batch holds and how many of them are marked to migrate.
    /// </summary>
    MigrationItemsSummary GetSummaryInfo(Guid configurationId);
}
