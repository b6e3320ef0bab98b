using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IPlatformConnectionRepository
{
    /// <summary>
    /// Adds the connection with its encrypted settings and returns its id.
    /// </summary>
    int Insert(PlatformConnectionEntry entry, string settings);

    /// <summary>
    /// Saves the connection's name, domain, platform and test status, and its encrypted settings.
    /// </summary>
    void Update(PlatformConnectionEntry entry, string settings);

    /// <summary>
    /// The connection's encrypted settings; null when there is no such connection.
    /// </summary>
    string? GetSettings(int id);
}
