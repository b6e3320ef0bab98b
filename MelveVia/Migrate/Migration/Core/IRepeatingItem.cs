/*
 * Describes a calendar- or task-like item: dates, all-day and privacy flags, reminder, recurrence
 * rule, time zones, text and HTML content, and progress and status, plus methods that add To and
 * Cc recipients one address at a time.
 */
using System;

namespace MelveVia.Migrate.Migration.Core;

public interface IRepeatingItem
{
    DateTime EndDate { get; set; }
    DateTime StartDate { get; set; }
    DateTime CompletedDate { get; set; }
    bool AllDay { get; set; }
    bool Private { get; set; }
    bool IsRecurrenceException { get; set; }
    bool Accepted { get; set; }
    bool IsOwner { get; set; }
    bool ShowBusy { get; set; }
    bool Reminder { get; set; }
    /// <summary>
    /// An int with no unit fixed by this interface.
    /// </summary>
    int ReminderTime { get; set; }
    int Sequence { get; set; }
    FreeBusyType FreeBusyType { get; set; }
    string RecurranceRule { get; set; }
    /// <summary>
    /// Two separate time zone identifier strings, one of them named for Windows.
    /// </summary>
    string TzId { get; set; }
    string WindowsTzId { get; set; }
    string Title { get; set; }
    string Location { get; set; }
    string CommonId { get; set; }
    string TextContent { get; set; }
    string HtmlContent { get; set; }
    string FromAddress { get; set; }
    /// <summary>
    /// A double whose range this interface leaves open.
    /// </summary>
    double PercentageComplete { get; set; }
    TaskStatus Status { get; set; }

    void AddTo(string to);
    void AddCc(string cc);
}
