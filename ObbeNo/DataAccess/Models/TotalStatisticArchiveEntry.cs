using MelveVia.Migrate.Migration.Core.TotalStats;
using System.Text.Json;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The totals of an archived run.
/// </summary>
public class TotalStatisticArchiveEntry : StatisticArchiveEntryBase
{
    /// <summary>
    /// The link parser's figures, stored as JSON.
    /// </summary>
    public string? LinkParserStatsData { get; set; }

    public LinkParserStatistics? LinkParserStats =>
        string.IsNullOrEmpty(LinkParserStatsData) ? null : JsonSerializer.Deserialize<LinkParserStatistics>(LinkParserStatsData);
}
