using Dapper;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories.DomainStatistics;

/// <summary>
/// The engine records each item a worker migrates as a "PersistentHistoryItem" row in the batch's
/// database (its user, item type, size and time; a multi-server run sends the same records to the
/// import domain's statistics in Redis). A run's rows become one DomainStatistics row a user and
/// item type: how many, their size, and the time from the first to the last (milliseconds).
/// </summary>
public class StatisticsAggregatorRepositoryPostgre : RepositoryPostgreBase, IStatisticsAggregatorRepository
{
    public StatisticsAggregatorRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public void AddRunStatistics(string domain, string configurationId, DateTime from, DateTime statDate)
    {
        ArgumentException.ThrowIfNullOrEmpty(domain);

        List<(string UserId, int ItemType, long Count, long Size, long Duration)> rows;
        using (var batch = ConnectionFactory.CreateConnection(configurationId))
        {
            if (batch.ExecuteScalar<string>("SELECT to_regclass('\"PersistentHistoryItem\"')::text") == null)
            {
                return;
            }

            rows = batch.Query<(string, int, long, long, long)>(@"
SELECT ""UserId"", ""ItemType"", COUNT(*)::bigint, COALESCE(SUM(""Size""), 0)::bigint,
       (EXTRACT(EPOCH FROM MAX(""Time"") - MIN(""Time"")) * 1000)::bigint
FROM ""PersistentHistoryItem"" WHERE ""Time"" >= @from GROUP BY ""UserId"", ""ItemType""", new { from }).ToList();
        }

        using var connection = OpenConnection();
        connection.Execute(@"
INSERT INTO DomainStatistics (Domain, UserId, ItemType, Count, Size, Duration, StatDate)
VALUES (@domain, @UserId, @ItemType, @Count, @Size, @Duration, @statDate)",
            rows.Select(r => new { domain, r.UserId, r.ItemType, r.Count, r.Size, r.Duration, statDate }));
    }
}
