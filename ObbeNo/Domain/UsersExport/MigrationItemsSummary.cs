/*
 * Counts of a batch's items: all of them, and those marked to migrate.
 */
namespace ObbeNo.Domain.UsersExport;

public class MigrationItemsSummary
{
    public int TotalCount { get; set; }

    public int MigrateCount { get; set; }
}
