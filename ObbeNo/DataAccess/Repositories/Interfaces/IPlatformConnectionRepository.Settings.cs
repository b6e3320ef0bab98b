using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IPlatformConnectionRepository
{
    /// <summary>
    /// Adds the connection with its encrypted settings and the name of their model, and returns
    /// its id.
    /// </summary>
    int Insert(PlatformConnectionEntry entry, string settings, string settingsType);

    /// <summary>
    /// Saves the connection's name, domain, platform and test status, and its encrypted settings.
    /// </summary>
    void Update(PlatformConnectionEntry entry, string settings);

    /// <summary>
    /// The connection's encrypted settings; null when there is no such connection.
    /// </summary>
    string? GetSettings(int id);

    /// <summary>
    /// The name of the model the connection's settings are stored as; null when there is no such
    /// connection.
    /// </summary>
    string? GetSettingsType(int id);
}
