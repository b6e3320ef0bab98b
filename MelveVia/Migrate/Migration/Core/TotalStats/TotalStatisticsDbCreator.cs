/*
 * Builds the IDbAccess bound to the TotalStatistics type and table name, keyed by the
 * configuration id string. Postgres is the default provider.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
  public static class TotalStatisticsDbCreator
  {
    public static IDbAccess CreateDbAccess(Guid configurationId, string connectionString, DatabaseProvider databaseProvider = DatabaseProvider.Postgres)
    {
      // Both arguments must be non-empty. The reader and the schema helper pass their stored
      // values through here on first use.
      ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
      ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));

      return DbAccessFactory.Create(
        new DbContext(
          new DbContextInitializeParams(
            configurationId.ToString(),
            null,
            databaseProvider,
            connectionString,
            false,
            string.Empty,
            true),
          typeof(TotalStatistics),
          "TotalStatistics",
          true,
          true,
          false),
        true);
    }
  }
}
