using System;
using System.Collections.Concurrent;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;
 

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Calendar;

/// <summary>
/// Represents statistics related to calendars at a user-level.
/// </summary>
public class UserCalendarStats : IUserStats
{
    /// <summary>
    /// Copied from the ItemToScan at construction, so later changes to that item do not reach these
    /// stats.
    /// </summary>
    private readonly Guid itemKey;
    private readonly string user;
    private readonly LongStat calendarEvents = new LongStat();
    private readonly LongStat historical = new LongStat();
    /// <summary>
    /// Oldest and newest are both taken from event start times, so an event's end time never widens
    /// the range.
    /// </summary>
    private readonly DateTimeStat oldestEvent = new DateTimeStat();
    private readonly DateTimeStat newestEvent = new DateTimeStat();
    /// <summary>
    /// A bag rather than a list so concurrent TrackError calls can add without locking; order is
    /// not kept and duplicates stay.
    /// </summary>
    private readonly ConcurrentBag<string> errors = new ConcurrentBag<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="UserCalendarStats"/> class.
    /// </summary>
    /// <param name="item">The item that represents the user for which these stats relate to.</param>
    public UserCalendarStats(ItemToScan item)
    {
        this.itemKey = item.ItemKey;
        this.user = item.ExportUserName;
    }

    /// <summary>
    /// Gets the item key.
    /// </summary>
    /// <value>
    /// The unique identifier of the item that represents a user for which the stats relate to.
    /// </value>
    public Guid ItemKey => this.itemKey;
    /// <summary>
    /// Gets the user.
    /// </summary>
    /// <value>
    /// The user string.
    /// </value>
    public string User => this.user;
    /// <summary>
    /// Gets the total items.
    /// </summary>
    /// <value>
    /// The total amount of items.
    /// </value>
    public LongStat TotalItems { get => calendarEvents; }

    /// <summary>
    /// Gets the historic.
    /// </summary>
    /// <value>
    /// The number of <see cref="CalendarScanItem"/> that are historic.
    /// </value>
    public LongStat Historical => historical;

    /// <summary>
    /// Gets the oldest events.
    /// </summary>
    /// <value>
    /// The date of the oldest event.
    /// </value>
    public DateTimeStat OldestItem { get => oldestEvent; }

    /// <summary>
    /// Gets the newest events.
    /// </summary>
    /// <value>
    /// The date of the newest event.
    /// </value>
    public DateTimeStat NewestItem { get => newestEvent; }

    /// <summary>
    /// Gets the errors recorded at a per-user level on their <see cref="IUserStats.Errors"/>.
    /// </summary>
    /// <value>
    /// The errors.
    /// </value>
    public ConcurrentBag<string> Errors => errors;
}
