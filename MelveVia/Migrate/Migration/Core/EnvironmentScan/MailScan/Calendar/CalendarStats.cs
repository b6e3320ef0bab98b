namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Calendar;

/// <summary>
/// Represents new <see cref="CalendarStatsAggregator"/> statistics of calendars.
/// </summary>
public class CalendarStats
{
    /// <summary>
    /// Gets or sets the total items.
    /// </summary>
    /// <value>
    /// The total items.
    /// </value>
    public long TotalItems { get; set; }

    /// <summary>
    /// Gets or sets the total historic items.
    /// </summary>
    /// <value>
    /// The total historic items.
    /// </value>
    public long TotalHistoric { get; set; }

    /// <summary>
    /// Gets or sets the errors.
    /// </summary>
    /// <value>
    /// The errors.
    /// </value>
    public long TotalErrors { get; set; }
}
