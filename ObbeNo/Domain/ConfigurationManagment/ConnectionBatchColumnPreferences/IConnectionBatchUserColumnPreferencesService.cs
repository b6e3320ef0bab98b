namespace ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences;

/// <summary>
/// The current user's column choices for a batch's items grid.
/// </summary>
public interface IConnectionBatchUserColumnPreferencesService
{
    ConnectionBatchUserColumnPreferencesModel GetUserBatchColumnsPreference(Guid configurationId);

    void UpdateUserBatchColumnsPreference(Guid configurationId, ConnectionBatchUserColumnPreferencesModel preferences);
}
