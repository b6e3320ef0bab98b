namespace ObbeNo.DataAccess.DbManager.Interfaces;

/// <summary>
/// Keeps the schema of the domain statistics tables up to date.
/// </summary>
public interface IDomainStatisticsSqlDbManager
{
    /// <summary>
    /// Creates or updates the schema; a failure is thrown only with <paramref name="throwOnError"/>.
    /// </summary>
    void EnsureDbUpToDate(bool force, bool throwOnError);
}
