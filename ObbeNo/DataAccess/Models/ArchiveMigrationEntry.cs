namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A page of an archived run's items, with the run, its totals and its counts.
/// </summary>
public class ArchiveMigrationEntry
{
    public ArchiveEntry Archive { get; set; }

    public TotalStatisticArchiveEntry? TotalStatistic { get; set; }

    public List<UserStatisticArchiveEntry> Items { get; set; } = new();

    /// <summary>
    /// The number of the run's items.
    /// </summary>
    public int Total { get; set; }

    /// <summary>
    /// The number of items that pass the filter and the states, over all pages.
    /// </summary>
    public int TotalFiltered { get; set; }

    public int Completed { get; set; }

    public int Failed { get; set; }
}
