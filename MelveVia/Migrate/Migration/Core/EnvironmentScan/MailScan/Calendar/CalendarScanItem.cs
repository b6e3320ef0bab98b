using System;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Calendar;

/// <summary>
/// Represents a calendar item, part of the per user statistics.
/// </summary>
public class CalendarScanItem
{
    /// <summary>
    /// Gets or sets the start time of the event.
    /// </summary>
    /// <value>
    /// The start time of the event.
    /// </value>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Gets or sets the end time of the event.
    /// </summary>
    /// <value>
    /// The end time of the event.
    /// </value>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="CalendarScanItem" /> is occurrence.
    /// </summary>
    /// <value>
    ///   <c>true</c> if occurrence; otherwise, <c>false</c>.
    /// </value>
    public bool IsOccurrence { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is historic.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is historic; otherwise, <c>false</c>.
    /// </value>
    public bool IsHistoric { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is recurring.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is recurring; otherwise, <c>false</c>.
    /// </value>
    public bool IsRecurring { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="CalendarScanItem" /> is meeting.
    /// </summary>
    /// <value>
    ///   <c>true</c> if meeting; otherwise, <c>false</c>.
    /// </value>
    public bool IsMeeting { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is private.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is private; otherwise, <c>false</c>.
    /// </value>
    public bool IsPrivate { get; set; }
}
