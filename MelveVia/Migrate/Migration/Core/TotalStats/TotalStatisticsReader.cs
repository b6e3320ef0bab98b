/*
 * Reads one TotalStatistics record by Id. The database access is created on the first Get call and
 * reused after that, so constructing the reader never touches the store.
 */
using System;
using System.Linq;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
  public class TotalStatisticsReader : ITotalStatisticsReader
  {
    readonly Guid _configurationId;
    readonly string _connectionString;
    readonly DatabaseProvider _databaseProvider;
    IDbAccess _dbAccess;

    public TotalStatisticsReader(Guid configurationId, string connectionString, DatabaseProvider databaseProvider = DatabaseProvider.Postgres)
    {
      ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
      ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));

      _configurationId = configurationId;
      _connectionString = connectionString;
      _databaseProvider = databaseProvider;
    }

    public TotalStatistics Get(Guid? id = null)
    {
      // The filter compares the Id as a string, and a null id becomes Guid.Empty. Only the first
      // matching record is used, and the result is null when nothing matches.
      var statistics = GetDbAccess().GetObjects<TotalStatistics>(new System.Collections.Generic.Dictionary<string, object>
      {
        { "Id", (id ?? Guid.Empty).ToString() }
      }).FirstOrDefault();

      if (statistics != null)
      {
        // A record that is found always comes back with a non-null LinkParserStats, so callers can
        // read it without a null check. A missing record still returns null.
        statistics.LinkParserStats ??= new LinkParserStatistics();
      }

      return statistics;
    }

    IDbAccess GetDbAccess()
    {
      if (_dbAccess == null)
      {
        _dbAccess = TotalStatisticsDbCreator.CreateDbAccess(_configurationId, _connectionString, _databaseProvider);
      }

      return _dbAccess;
    }
  }
}
