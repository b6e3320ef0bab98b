/*
 * Puts the main database's schema upkeep behind IConfigurationDbManager. Both the update and the
 * forgetting of the newest version go to MainDatabaseSchema with the connection factory, and the
 * class keeps no other state.
 */
using ObbeNo.DataAccess.DbManager.Interfaces;

namespace ObbeNo.DataAccess.DbManager.Postgre;

public class ConfigurationDbManagerPostgre : IConfigurationDbManager
{
    private readonly IConnectionFactory _connectionFactory;

    public ConfigurationDbManagerPostgre(IConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public void EnsureAllDatabasesUpToDate(bool force)
    {
        MainDatabaseSchema.EnsureUpToDate(_connectionFactory, force);
    }

    public void RevertToPreviousVersion()
    {
        MainDatabaseSchema.ForgetNewestVersion(_connectionFactory);
    }
}
