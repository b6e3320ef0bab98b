/*
 * Writes platform connection rows together with their Settings string, and reads Settings and
 * SettingsType back by id. SettingsType is written only on insert, so it keeps its first value for
 * the life of the row.
 */
using Dapper;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class PlatformConnectionRepositoryPostgre
{
    public int Insert(PlatformConnectionEntry entry, string settings, string settingsType)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        // ConnectionType and TestStatus go in as their enum integer values. RETURNING Id gives the
        // new row's key as the method's result; the entry's Id is not set.
        return connection.ExecuteScalar<int>(@"
INSERT INTO PlatformConnections (CustomerId, Name, Domain, Platform, ConnectionType, TestStatus, CreatedOn, Settings, SettingsType)
VALUES (@CustomerId, @Name, @Domain, @Platform, @ConnectionType, @TestStatus, @CreatedOn, @settings, @settingsType)
RETURNING Id", new
        {
            entry.CustomerId,
            entry.Name,
            entry.Domain,
            entry.Platform,
            ConnectionType = (int)entry.ConnectionType,
            TestStatus = (int)entry.TestStatus,
            entry.CreatedOn,
            settings,
            settingsType
        });
    }

    public void Update(PlatformConnectionEntry entry, string settings)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        // CustomerId, ConnectionType, CreatedOn and SettingsType are left as inserted. Settings is
        // always overwritten with the value passed.
        connection.Execute(@"
UPDATE PlatformConnections SET Name = @Name, Domain = @Domain, Platform = @Platform, TestStatus = @TestStatus, Settings = @settings
WHERE Id = @Id", new
        {
            entry.Id,
            entry.Name,
            entry.Domain,
            entry.Platform,
            TestStatus = (int)entry.TestStatus,
            settings
        });
    }

    public string? GetSettings(int id)
    {
        using var connection = OpenConnection();
        // ExecuteScalar returns null both for a missing row and for a row whose Settings is NULL,
        // so a caller cannot tell these cases apart. The same holds for GetSettingsType.
        return connection.ExecuteScalar<string?>("SELECT Settings FROM PlatformConnections WHERE Id = @id", new { id });
    }

    public string? GetSettingsType(int id)
    {
        using var connection = OpenConnection();
        return connection.ExecuteScalar<string?>("SELECT SettingsType FROM PlatformConnections WHERE Id = @id", new { id });
    }
}
