using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IPlatformConnectionFileRepository
{
    /// <summary>
    /// Adds the file and returns its id.
    /// </summary>
    int Insert(PlatformConnectionFileEntry entry);

    /// <summary>
    /// Replaces the file's name and data.
    /// </summary>
    void Update(PlatformConnectionFileEntry entry);
}
