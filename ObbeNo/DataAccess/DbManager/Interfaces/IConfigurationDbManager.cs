namespace ObbeNo.DataAccess.DbManager.Interfaces;

/// <summary>
/// Keeps the main database's schema up to date.
/// </summary>
public interface IConfigurationDbManager
{
    /// <summary>
    /// Creates or updates the schema when it is older than the code's (always with
    /// <paramref name="force"/>).
    /// </summary>
    void EnsureAllDatabasesUpToDate(bool force);

    /// <summary>
    /// Forgets the newest recorded schema version, so the next update applies it again.
    /// </summary>
    void RevertToPreviousVersion();
}
