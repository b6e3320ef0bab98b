namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A page of a batch's item statistics, with its counts.
/// </summary>
public class MigrationItemsStatisticsEntry
{
    public List<UserStatisticEntry> Items { get; set; } = new();

    public int Total { get; set; }

    public int TotalFiltered { get; set; }
}
