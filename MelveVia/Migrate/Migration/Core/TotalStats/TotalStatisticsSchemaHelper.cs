/*
 * Forwards the schema check, recreate and clear operations for the TotalStatistics store to one
 * IDbAccess. That access is built on the first operation and reused for the later ones.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
  public class TotalStatisticsSchemaHelper : ITotalStatisticsSchemaHelper
  {
    readonly string _connectionString;
    readonly Guid _configurationId;
    readonly DatabaseProvider _databaseProvider;
    IDbAccess _dbAccess;

    public TotalStatisticsSchemaHelper(Guid configurationId, string connectionString, DatabaseProvider databaseProvider)
    {
      ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
      // Only null is rejected here. An empty connection string gets past the constructor but is
      // rejected by CreateDbAccess on the first operation.
      ThrowIf.Argument.IsNull(connectionString, nameof(connectionString));

      _connectionString = connectionString;
      _configurationId = configurationId;
      _databaseProvider = databaseProvider;
    }

    public void CheckSchema()
    {
      GetDbAccess().CheckSchema();
    }

    public void Recreate()
    {
      GetDbAccess().Recreate();
    }

    public void Clear()
    {
      GetDbAccess().Clear();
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
