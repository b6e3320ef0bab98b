namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Repositories
{
    using System;
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core.SqlServerDatabase.Interfaces;
    using MelveVia.Migrate.Migration.Core.TotalStats;

    /// <summary>
    /// Represents a repository that works with environment overview statistics.
    /// </summary>
    public class TotalStatisticsRepository : BaseTextQueryRepository<TotalStatistics>, ITotalStatisticsRepository
    {
        /// <summary>
        /// Defines the _totalStatsQuery.
        /// </summary>
        private string _totalStatsQuery;

        /// <summary>
        /// Initializes a new instance of the <see cref="TotalStatisticsRepository"/> class.
        /// </summary>
        /// <param name="connectionString">Sql connection string.</param>
        /// <param name="retryExecuter">Retry executer.</param>
        public TotalStatisticsRepository(string connectionString, IRetryExecuter retryExecuter)
            : base(connectionString, retryExecuter)
        {
        }

        /// <summary>
        /// Recalculates total statistics row identified by the ID.
        /// </summary>
        /// <param name="id">Total statistics row unique ID. If NULL then all environment records would be recalculated.</param>
        public void RecalculateTotalStatistics(Guid? id = null)
        {
            // The query text is loaded once per repository instance and then reused for later
            // calls.
            var query = GetQueryFromResourceFile();
            // A null id is sent as Guid.Empty, which the query must treat as meaning every
            // environment.
            ExecuteTextQuery(query, new { Id = id ?? Guid.Empty }, "Recalculate total statistics");
        }

        private string GetQueryFromResourceFile()
        {
            // Not thread safe, but concurrent callers would only load the same text twice.
            if (string.IsNullOrEmpty(_totalStatsQuery))
            {
                _totalStatsQuery = ResourcesHelper.GetTextStringFromResourceFile(ResourcesHelper.TotalStatisticsQuery);
            }

            return _totalStatsQuery;
        }
    }
}
