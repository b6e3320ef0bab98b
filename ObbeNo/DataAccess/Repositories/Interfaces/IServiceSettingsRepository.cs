namespace ObbeNo.DataAccess.Repositories.Interfaces;

/// <summary>
/// The migration services' settings, one JSON document a name (the primary's, the secondaries'
/// defaults, and one a secondary machine that has its own).
/// </summary>
public interface IServiceSettingsRepository
{
    /// <summary>
    /// The stored JSON; null when none is stored under the name.
    /// </summary>
    string? Get(string name);

    void InsertOrUpdate(string name, string settings);

    /// <summary>
    /// Deletes every document whose name starts with the prefix.
    /// </summary>
    void DeleteByPrefix(string prefix);
}
