/*
 * Reads and writes one user's column choices for one batch with raw SQL through Dapper, storing
 * the model as a JSON string. The user is always the current request's user, taken from
 * IUserInfoProvider, so these methods cannot read or set another user's choices.
 */
using System.Text.Json;
using Dapper;
using ObbeNo.Common.User;
using ObbeNo.DataAccess;

namespace ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences;

/// <summary>
/// Keeps the choices in the table ConnectionBatchUserColumnPreferences, one row per user and batch.
/// </summary>
public class ConnectionBatchUserColumnPreferencesService : IConnectionBatchUserColumnPreferencesService
{
    private readonly IConnectionFactory _connectionFactory;
    private readonly IUserInfoProvider _userInfoProvider;

    public ConnectionBatchUserColumnPreferencesService(IConnectionFactory connectionFactory, IUserInfoProvider userInfoProvider)
    {
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public ConnectionBatchUserColumnPreferencesModel GetUserBatchColumnsPreference(Guid configurationId)
    {
        using var connection = _connectionFactory.CreateConnection();
        // When no row exists, a fresh model with every column shown is returned; otherwise the
        // stored JSON is deserialized as it is.
        var preferences = connection.QueryFirstOrDefault<string>(
            "SELECT Preferences FROM ConnectionBatchUserColumnPreferences WHERE UserId = @userId AND ConfigurationId = @configurationId",
            new { userId = _userInfoProvider.CurrentUser.UserId, configurationId });
        return preferences is null ? new ConnectionBatchUserColumnPreferencesModel() : JsonSerializer.Deserialize<ConnectionBatchUserColumnPreferencesModel>(preferences)!;
    }

    public void UpdateUserBatchColumnsPreference(Guid configurationId, ConnectionBatchUserColumnPreferencesModel preferences)
    {
        ArgumentNullException.ThrowIfNull(preferences);

        using var connection = _connectionFactory.CreateConnection();
        // The upsert depends on a unique key over (UserId, ConfigurationId) and on the ON CONFLICT
        // ... EXCLUDED syntax, as PostgreSQL and SQLite accept it. Saving replaces the whole JSON,
        // never single flags.
        connection.Execute(@"
INSERT INTO ConnectionBatchUserColumnPreferences (UserId, ConfigurationId, Preferences) VALUES (@userId, @configurationId, @preferences)
ON CONFLICT (UserId, ConfigurationId) DO UPDATE SET Preferences = EXCLUDED.Preferences",
            new { userId = _userInfoProvider.CurrentUser.UserId, configurationId, preferences = JsonSerializer.Serialize(preferences) });
    }
}
