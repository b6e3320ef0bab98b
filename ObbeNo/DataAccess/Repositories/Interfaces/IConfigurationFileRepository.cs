using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IConfigurationFileRepository
{
    IEnumerable<ConfigurationFile> GetConfigurationFiles(Guid configurationId);

    /// <summary>
    /// Saves a file with its batch; with <paramref name="overwrite"/>, it replaces the batch's file
    /// of the same name.
    /// </summary>
    void Insert(ConfigurationFile file, Guid userId, bool overwrite);
}
