/*
 * Creates total statistics dispatchers that all share the dispatcher injected here.
 */
using MelveVia.Migrate.Migration.Core.MigrationStats.Interfaces;

namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class UserTotalStatisticsDispatcherFactory : IUserTotalStatisticsDispatcherFactory
{
    private readonly IDataDispatcher _dataDispatcher;
    
    public UserTotalStatisticsDispatcherFactory(IDataDispatcher dataDispatcher)
    {
        _dataDispatcher = dataDispatcher;
    }
    
    /// <summary>
    /// Each call returns a new dispatcher, but every instance uses the same static lock, so
    /// concurrent sends from different instances still skip rather than overlap.
    /// </summary>
    public IUserTotalStatisticsDispatcher Create()
    {
        return new UserTotalStatisticsDispatcher(_dataDispatcher);
    }
}
