/*
 * Recomputes link parser statistics in PostgreSQL and writes a combined total into TotalStats, all
 * inside one transaction. A database function first persists per-user stats. The persisted JSON
 * rows are then read back, turned into typed rows by BuildUserRows, combined by
 * LinkParserTotalsAggregator and written back as JSON. The per-user rows are also returned to the
 * caller.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.TotalStats;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

/// <summary>
/// Raw row as read from LinkParserStats; the stats column is still JSON text.
/// </summary>
public sealed class LinkParserUserStatsBlob
{
    public string UserId { get; set; }

    public string LinkParserStats { get; set; }
}

public sealed class LinkParserUserRow
{
    public string UserId { get; set; }

    public LinkParserUserStatistics Stats { get; set; }
}

public class LinkParserTotalsRepositoryPostgre : BaseTextQueryRepositoryPostgre<TotalStatistics>, ILinkParserTotalsRepository
{
    private static readonly NLog.Logger _logger =
        NLog.LogManager.GetLogger(nameof(LinkParserTotalsRepositoryPostgre));

    public LinkParserTotalsRepositoryPostgre(string connectionString, IRetryExecuter retryExecuter)
        : base(connectionString, retryExecuter)
    {
    }

    /// <summary>
    /// Runs the full recalculation and discards the per-user rows it returns.
    /// </summary>
    public void RecalculateLinkParserTotals(Guid? id = null)
    {
        RecalculateAndReturnUserRows(id);
    }

    public IReadOnlyList<LinkParserUserRow> RecalculateAndReturnUserRows(Guid? id = null)
    {
        // The same string id goes to the recalculation function and is used as the TotalStats row
        // key, so both steps act on one id.
        string guidParameter = id.GetValueOrDefault(Guid.Empty).ToString();
        List<LinkParserUserRow> affectedUsers = new List<LinkParserUserRow>();

        // The order of the steps matters. Rows are read only after the function has written them,
        // and the read uses the same transaction, so it sees those writes. The totals are then
        // built from exactly the rows that are returned.
        ExecuteInTransaction((connection, transaction) =>
        {
            // Persist computed per-user link parser values from source tables.
            connection.Execute(
                "SELECT * FROM recalculate_link_parser_stats(@Param);",
                new { Param = guidParameter },
                transaction);

            // There is no WHERE clause, so every user's row in LinkParserStats is read, not only
            // rows for this id.
            IReadOnlyList<LinkParserUserStatsBlob> blobs = connection.Query<LinkParserUserStatsBlob>(
                "SELECT \"UserId\", \"LinkParserStats\" FROM \"LinkParserStats\";",
                transaction: transaction,
                buffered: true).ToList();

            affectedUsers = BuildUserRows(blobs);

            // Rebuild global link parser totals from persisted per-user rows.
            LinkParserStatistics totalStatistics = LinkParserTotalsAggregator.Aggregate(
                affectedUsers.Select(row => row.Stats).ToList());

            string aggregatedStatsJson = JsonConvert.SerializeObject(totalStatistics);

            connection.Execute(
                "UPDATE \"TotalStats\" SET \"LinkParserStats\" = @Stats WHERE \"Id\" = @Id;",
                new { Id = guidParameter, Stats = aggregatedStatsJson },
                transaction);
        }, nameof(LinkParserTotalsRepositoryPostgre));

        return affectedUsers;
    }

    /// <summary>
    /// Skips null blobs, rows with an empty user id or empty JSON, and JSON that deserializes to
    /// null. A JsonException is logged and that row is skipped, so one bad row does not stop the
    /// rest. Example: three blobs, one valid, one holding "null" and one malformed, give one row.
    /// Null input gives an empty list.
    /// </summary>
    public static List<LinkParserUserRow> BuildUserRows(IEnumerable<LinkParserUserStatsBlob>? blobs)
    {
        List<LinkParserUserRow> result = new List<LinkParserUserRow>();

        if (blobs == null)
        {
            return result;
        }

        foreach (LinkParserUserStatsBlob blob in blobs)
        {
            if (blob == null || string.IsNullOrEmpty(blob.UserId) || string.IsNullOrEmpty(blob.LinkParserStats))
            {
                continue;
            }

            try
            {
                LinkParserUserStatistics? stats = JsonConvert.DeserializeObject<LinkParserUserStatistics>(blob.LinkParserStats);

                if (stats == null)
                {
                    continue;
                }

                result.Add(new LinkParserUserRow
                {
                    UserId = blob.UserId,
                    Stats = stats
                });
            }
            catch (JsonException ex)
            {
                _logger.Warn(ex, "Failed to deserialize persisted link parser JSON for user.");
            }
        }

        return result;
    }
}
