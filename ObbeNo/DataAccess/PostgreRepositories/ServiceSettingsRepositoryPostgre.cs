/*
 * Keeps named settings strings in ServiceSettings, one row per name; each write stamps UpdatedOn
 * with the database's own time.
 */
using Dapper;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ServiceSettingsRepositoryPostgre : RepositoryPostgreBase, IServiceSettingsRepository
{
    public ServiceSettingsRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public string? Get(string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);

        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<string>("SELECT Settings FROM ServiceSettings WHERE Name = @name", new { name });
    }

    public void InsertOrUpdate(string name, string settings)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        ArgumentNullException.ThrowIfNull(settings);

        using var connection = OpenConnection();
        // Upserts on Name: an existing row has its settings and timestamp overwritten.
        connection.Execute(@"
INSERT INTO ServiceSettings (Name, Settings, UpdatedOn) VALUES (@name, @settings, now())
ON CONFLICT (Name) DO UPDATE SET Settings = EXCLUDED.Settings, UpdatedOn = EXCLUDED.UpdatedOn", new { name, settings });
    }

    public void DeleteByPrefix(string prefix)
    {
        ArgumentException.ThrowIfNullOrEmpty(prefix);

        using var connection = OpenConnection();
        // starts_with compares literally, so % or _ in the prefix are not wildcards as they would
        // be with LIKE. An empty prefix is rejected above; with starts_with it would match every
        // row.
        connection.Execute("DELETE FROM ServiceSettings WHERE starts_with(Name, @prefix)", new { prefix });
    }
}
