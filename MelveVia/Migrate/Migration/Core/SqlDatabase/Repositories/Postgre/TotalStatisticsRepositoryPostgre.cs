/*
 * Recalculates total statistics by running query text from CustomPostgreDatabaseFunctions, with
 * the configuration id as its only parameter.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.TotalStats;
using System;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

public class TotalStatisticsRepositoryPostgre : BaseTextQueryRepositoryPostgre<TotalStatistics>, ITotalStatisticsRepository
{
    private string _query = string.Empty;

    public TotalStatisticsRepositoryPostgre(string connectionString, IRetryExecuter retryExecuter)
        : base(connectionString, retryExecuter)
    { }

    public void RecalculateTotalStatistics(Guid? id = null)
    {
        string query = GetQuery();

        // A null id becomes default(Guid) through GetValueOrDefault.
        ExecuteTextQuery(query, new { Param = id.GetValueOrDefault() }, nameof(TotalStatisticsRepositoryPostgre));
    }

    /// <summary>
    /// Builds the query text on first use, and later calls on this instance reuse the cached copy.
    /// </summary>
    private string GetQuery()
    {
        if (string.IsNullOrEmpty(_query))
        {
            _query = CustomPostgreDatabaseFunctions.RecalculateTotalStats();
        }

        return _query;
    }
}
