/*
 * Stores named files attached to a configuration and lists them in insertion order. An insert can
 * first remove same-named files of that configuration, inside one transaction.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ConfigurationFileRepositoryPostgre : RepositoryPostgreBase, IConfigurationFileRepository
{
    public ConfigurationFileRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public IEnumerable<ConfigurationFile> GetConfigurationFiles(Guid configurationId)
    {
        using var connection = OpenConnection();
        // Ordering by Id returns the files in the order they were inserted.
        return connection.Query<ConfigurationFile>(
            "SELECT * FROM ConfigurationFiles WHERE ConfigurationId = @configurationId ORDER BY Id", new { configurationId }).ToList();
    }

    /// <summary>
    /// The caller's object is stamped with creator and time, and gets its new Id from RETURNING.
    /// When overwrite is set, files of the same configuration and name are deleted first. The
    /// delete and the insert commit together, so a failed insert leaves the old file in place
    /// because the transaction is disposed uncommitted.
    /// </summary>
    public void Insert(ConfigurationFile file, Guid userId, bool overwrite)
    {
        ArgumentNullException.ThrowIfNull(file);

        file.CreatedBy = userId;
        file.CreatedOn = DateTime.UtcNow;
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        if (overwrite)
        {
            connection.Execute("DELETE FROM ConfigurationFiles WHERE ConfigurationId = @ConfigurationId AND Name = @Name", file, transaction);
        }

        file.Id = connection.ExecuteScalar<int>(@"
INSERT INTO ConfigurationFiles (ConfigurationId, Name, Data, CreatedOn, CreatedBy) VALUES (@ConfigurationId, @Name, @Data, @CreatedOn, @CreatedBy)
RETURNING Id", file, transaction);
        transaction.Commit();
    }
}
