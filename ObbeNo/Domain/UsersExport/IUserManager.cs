namespace ObbeNo.Domain.UsersExport;

/// <summary>
/// The migration items (users) of a batch.
/// </summary>
public interface IUserManager
{
    /// <summary>
    /// How many items the batch holds and how many of them are marked to migrate.
    /// </summary>
    MigrationItemsSummaryInfo GetSummaryInfo(Guid configurationId);
}

public class MigrationItemsSummaryInfo
{
    public int TotalCount { get; set; }

    public int MigrateCount { get; set; }
}
