/*
 * Rebuilds total statistics by running a SQL script from SqlScripts as inline text, either for one
 * migration job or with an empty job id. The script text is fetched on the first call and kept in
 * a field for later calls.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.TotalStats;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.SqlServer
{
    public class TotalStatisticsRepository : BaseTextQueryRepository<TotalStatistics>, ITotalStatisticsRepository
    {
        /// <summary>
        /// Lazily filled cache of the script text; while it is null or empty, the next call fetches
        /// the script again.
        /// </summary>
        private string _queryRecalculateTotalStatistics;

        public TotalStatisticsRepository(
            string connectionString,
            IRetryExecuter retryExecuter)
            : base(connectionString, retryExecuter)
        {
        }

        public void RecalculateTotalStatistics(Guid? id = null)
        {
            string sql = GetRecalculateTotalStatisticsQuery();
            ExecuteTextQuery(sql, new
            {
                MigrationJob_Id = id ?? Guid.Empty
            }, "RecalculateTotalStatistics");
        }

        #region Private methods

        private string GetRecalculateTotalStatisticsQuery()
        {
            if (string.IsNullOrEmpty(_queryRecalculateTotalStatistics)) _queryRecalculateTotalStatistics = SqlScripts.RecalculateTotalStatistics();
            return _queryRecalculateTotalStatistics;
        }

        #endregion
    }
}
