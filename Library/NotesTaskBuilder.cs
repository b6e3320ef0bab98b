using MelveVia.Migrate.Migration.Core;
using System;
using Domino;
using TaskStatus = MelveVia.Migrate.Migration.Core.TaskStatus;

/// <summary>
/// Turns one task document into an InternalTask, or returns null when the task is skipped. The skip
/// cases are reminder-style entries and start dates outside the configured range.
/// </summary>
internal sealed class NotesTaskBuilder : AppointmentRecurrenceMapper
{
    private static NLog.Logger _logger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.Lotus.Notes.ExportNotesMail");

    /// <summary>
    /// The id is the document's universal id and the user joined by "_@", so the same document
    /// gives a different id for each user. Any failure while reading the document yields null
    /// rather than an exception.
    /// </summary>
    public static string BuildTaskId(NotesDocument doc, string user)
    {
        try
        {
            return string.Format("{0}_@{1}", doc.UniversalID, user);
        }
        catch
        {
            return null;
        }
    }

    public static InternalTask CreateTask(Configuration exportConfig, NotesSession notesSession, NotesDocument doc, string folderName, string user)
    {
        // The trace dump of every item is gated here because reading all items of a document costs
        // work that is wasted when trace logging is off.
        if (_logger.IsTraceEnabled)
        {
            NotesItemReader.ReadDocumentItems(exportConfig, doc, "Entered %FUNCTION%");

        }

        var taskType = NotesItemReader.GetItemInt(doc, ObfuscatedStrings.Lookup(522554776));
        var subject = NotesItemReader.GetFirstItemText(doc, ObfuscatedStrings.Lookup(522554760));
        var startDate = NotesItemReader.GetItemDate(doc, ObfuscatedStrings.Lookup(522571747));
        var endDate = NotesItemReader.GetItemDate(doc, ObfuscatedStrings.Lookup(522571283));
        var title = NotesItemReader.GetFirstItemText(doc, ObfuscatedStrings.Lookup(522554746));
        _logger.Debug("Subject: {0}, Starts {1}, Ends {2}, Class {3}", title, subject, startDate, endDate);

        // Only type 1 entries whose subject holds one of these markers are dropped. Other types
        // with the same subject are kept.
        if (taskType == 1)
        {
            if (subject.Contains("Reminder:") || subject.Contains("Follow-up") || subject.Contains("Message Received:"))
            {
                _logger.Debug("Skipping Task 'Reminder --> Follow-up / Message Received'");
                return null;
            }
        }

        // MinValue means the document has no start date, so undated tasks bypass the range filter
        // and are always exported.
        if (!startDate.Equals(DateTime.MinValue))
        {
            if (startDate < exportConfig.AppointmentsFromDate || startDate > exportConfig.AppointmentsToDate)
            {
                _logger.Warn("TASK: {0} does not fall within the configured date range, skipping item from migration.", startDate);
                return null;
            }
        }
        var exportItem = new InternalTask(exportConfig, user);
        exportItem.Id = BuildTaskId(doc, user);

        if (!string.IsNullOrEmpty(title))
        {
            exportItem.Title = title;
        }

        var text = NotesItemReader.GetFirstItemText(doc, ObfuscatedStrings.Lookup(522555163));
        exportItem.TextContent = text;

        // An end date before the start becomes start plus 15 minutes. For example, a start of
        // 10:00 with an end of 09:00 gives an end of 10:15. A MaxValue start is excluded because
        // adding minutes to it would overflow.
        if (startDate > endDate && !startDate.Equals(DateTime.MaxValue))
        {
            endDate = startDate.AddMinutes(15);
        }

        exportItem.StartDate = startDate;
        exportItem.EndDate = endDate;

        var categories = NotesItemReader.GetItemTextList(doc, ObfuscatedStrings.Lookup(522552118));
        foreach (var category in categories)
        {
            if (!String.IsNullOrEmpty(category))
                exportItem.Categories.Add(new ColoredCategory { Name = category });
        }

        var eventAlarm = NotesItemReader.GetItemInt(doc, ObfuscatedStrings.Lookup(522552086));
        var alarmlen = NotesItemReader.GetItemInt(doc, ObfuscatedStrings.Lookup(522552065));
        // A reminder is set only when the alarm flag is exactly 1 and an offset could be computed
        // from the start date.
        if (eventAlarm == 1)
        {
            var reminderDate = GetReminderDate(exportItem.StartDate, alarmlen);
            if (reminderDate != null)
            {
                exportItem.Reminder = true;
                exportItem.ReminderDate = reminderDate.Value;
            }
        }
        var completedDateTime = NotesItemReader.GetItemDate(doc, ObfuscatedStrings.Lookup(522571489));
        // A completed date takes priority over the stored task condition. When neither applies,
        // Status keeps whatever default InternalTask gives it.
        if (!completedDateTime.Equals(DateTime.MinValue))
        {
            exportItem.Completed = true;
            exportItem.CompletedDate = completedDateTime;
            exportItem.Status = TaskStatus.TOXML_TASK_COMPLETE;
        }
        else
        {
            int nTaskCond = NotesItemReader.GetItemInt(doc, ObfuscatedStrings.Lookup(522567961));
            switch (nTaskCond)
            {
                case 1:
                    exportItem.Status = TaskStatus.TOXML_TASK_ACTIVE;
                    break;
                case 2:
                    exportItem.Status = TaskStatus.TOXML_TASK_DEFERRED;
                    break;
            }
        }
        var eventPrivate = NotesItemReader.GetItemInt(doc, ObfuscatedStrings.Lookup(522552101));
        if (eventPrivate == 1)
        {
            exportItem.Private = true;
        }
        AppointmentRecurrenceMapper.MigrateAttachments(exportConfig, doc, exportItem, user);

        _logger.Debug("aps={0} Alarm={1} Etype={2} start={3} end={4} att={5}",
            eventAlarm, alarmlen, eventPrivate, startDate, endDate, exportItem.Attachments.Count);

        // Both branches return the item. The start and end are written back after the recurrence
        // rule succeeds, because building the rule may have changed them on the item.
        if (taskType == 1)
        {
            _logger.Debug("TASK");
            if (AppointmentRecurrenceMapper.BuildRecurrenceRule(exportItem, doc, null, user, exportConfig.IsExchangeWsImport()))
            {
                exportItem.StartDate = startDate;
                exportItem.EndDate = endDate;
                return exportItem;
            }
        }
        return exportItem;
    }
    /// <summary>
    /// Adds alarmlen minutes to the start, so a negative value is a reminder before the start. For
    /// example, -15 with a 10:00 start gives 09:45. int.MinValue is treated as "no value" and
    /// returns null.
    /// </summary>
    private static DateTime? GetReminderDate(DateTime startDate, int alarmlen)
    {
        DateTime? date = null;
        if (alarmlen == int.MinValue)
            return null;
        try
        {
            // Going back from MinValue would throw, so that case is rejected up front. Any other
            // overflow is caught below and also returns null.
            if (startDate.Equals(DateTime.MinValue) && alarmlen < 0)
            {
                _logger.Trace("Setting a negative reminder {0} from {1} as minvalue!!", alarmlen, startDate);
                return null;
            }
            date = startDate.Add(new System.TimeSpan(0, alarmlen, 0));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Reminder {0}min from {1} exceeed value!!", alarmlen, startDate);
        }
        return date;
    }
}
