namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IMigrationProcessInternalRepository
{
    /// <summary>
    /// Removes the migration processes' internal records, which hold data encrypted under the
    /// previous encryption version.
    /// </summary>
    void Cleanup();
}
