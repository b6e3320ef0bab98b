using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core {
  /// <summary>
  /// Statistics Manager - Maintains a collection of Statistics instances for  each
  /// user in the migration process
  /// </summary>
  public class StatisticsManager : IStatisticsManager {
    /// <summary>
    /// Create a new instance of the StatisticsManager
    /// </summary>
    public StatisticsManager() {
    }

    /// <summary>
    /// dictionary of dictionaries of statistics
    /// </summary>
    readonly Dictionary<string, Dictionary<string, IUserStatistics>> _statistics = new Dictionary<string, Dictionary<string, IUserStatistics>>();

    /// <summary>
    /// The lock is static, so it serialises every instance, while each instance keeps its own
    /// dictionary.
    /// </summary>
    static readonly object _synclock = new object();

    /// <summary>
    /// Clear cached statistics
    /// </summary>
    public void Clear(Configuration configuration) {
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));

      lock (_synclock) {
        // Only this application's users are cleared. The application entry itself stays, and an
        // unknown application is a no-op.
        if (_statistics.ContainsKey(configuration.ApplicationName)) {
          _statistics[configuration.ApplicationName].Clear();
        }
      }
    }

    /// <summary>
    /// Remove a user from cache
    /// </summary>
    public void Remove(Configuration configuration, string user) {
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));

      lock (_synclock) {
        // Calls Delete on the cached statistics but leaves the entry in the cache, so later
        // lookups return the same instance.
        if (_statistics.ContainsKey(configuration.ApplicationName) && _statistics[configuration.ApplicationName].ContainsKey(user)) {
          _statistics[configuration.ApplicationName][user].Delete();
        }
      }
    }

    /// <summary>
    /// Get the users statistics
    /// </summary>
    public IUserStatistics GetUserStatisticsNonCached(Configuration configuration, string user) {
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));

      // An unknown user gets an empty export name rather than an error.
      UserConfiguration userConfig = configuration.LocateUserFromUserId(user);
      string importName = userConfig == null ? string.Empty : userConfig.ExportName;

      // Builds a fresh instance on every call and never stores it in the cache.
      return new UserStatistics(configuration, true) { UserId = user, UserExportName = importName };
    }

    /// <summary>
    /// Get the users statistics
    /// </summary>
    public IUserStatistics GetUserStatistics(Configuration configuration, string user) {
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));

      // Get-or-create runs under the lock so concurrent callers for one user share a single
      // instance.
      lock (_synclock) {
        if (!_statistics.ContainsKey(configuration.ApplicationName)) {
          _statistics[configuration.ApplicationName] = new Dictionary<string, IUserStatistics>();
        }

        if (_statistics[configuration.ApplicationName].ContainsKey(user)) {
          return _statistics[configuration.ApplicationName][user];
        }

        UserConfiguration userConfig = configuration.LocateUserFromUserId(user);
        var importName = userConfig == null ? string.Empty : userConfig.ExportName;

        var statistics = new UserStatistics(configuration, true) { UserId = user, UserExportName = importName };
        _statistics[configuration.ApplicationName][user] = statistics;

        return statistics;
      }
    }

    /// <summary>
    /// Get the items statistics
    /// </summary>
    public IItemStatistics GetItemStatistics(Configuration configuration, string importName) {
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));
      ThrowIf.Argument.IsEmpty(importName, nameof(importName));

      // The import name is used as the user key for the cached statistics.
      return new ItemStatistics(GetUserStatistics(configuration, importName));
    }
  }
}
