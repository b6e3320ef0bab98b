namespace ObbeNo.DataAccess.DbManager.Interfaces;

/// <summary>
/// Keeps the schema of the tables that hold the domains' migration data up to date.
/// </summary>
public interface IDomainSqlDbManager
{
    void EnsureAllDatabasesUpToDate(bool force);
}
