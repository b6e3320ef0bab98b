/*
 * Converts a Notes calendar document's repeat settings into an iCalendar-style recurrence string
 * stored on a repeating item, and copies the document's file attachments onto that item.
 * BuildRecurrenceRule reads the raw repeat, date and revised-date items and corrects the start and
 * end. It then either lists explicit dates, for single or altered events, or writes a FREQ rule
 * closed by UNTIL or COUNT, with GetRepeatCount and SameDates as helpers. MigrateAttachments walks
 * the document's items and passes each attachment name to AddAttachment, which extracts the file
 * through a temporary file. SyncMarker is a plain holder for a reply time and status.
 */
using Domino;
using NLog;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System;

/// <summary>
/// Holds an attendee's latest reply: its time and its status code. The setters do no validation.
/// </summary>
internal sealed class SyncMarker
{
    private DateTime _responseTime;
    private int _responseStatus;

    public DateTime GetResponseTime()
    {
        return this._responseTime;
    }

    public void SetResponseTime(DateTime responseTime)
    {
        this._responseTime = responseTime;
    }

    public int GetResponseStatus()
    {
        return this._responseStatus;
    }

    public void SetResponseStatus(int responseStatus)
    {
        this._responseStatus = responseStatus;
    }
}

/// <summary>
/// Class for managing Lotus Notes Calendaring tasks...
/// </summary>
internal class AppointmentRecurrenceMapper
{
    private static Logger _logger = LogManager.GetLogger("AppointmentUtil");

    /// <summary>
    /// For a given Lotus Notes calendar document, extracts information from the document to build an 
    /// equivalent iCalendar rule..
    /// </summary>
    /// <returns>True if the rule was successfully built, false if there was an error.</returns>
    static protected bool BuildRecurrenceRule(IRepeatingItem item, NotesDocument doc, TimeZoneDetail timeZoneDetail, string tz, bool useAlteredExceptionTimes)
    {
        // Reads every repeat setting up front so all of them can be logged together before any is
        // adjusted; RawBeginning and RawEnding may later be replaced by the first revised dates.
        string RepeatHow = NotesItemReader.GetFirstItemText(doc, AppointmentConstants.ITEM_REPEAT_HOW);
        string RepeatWeekDays = NotesItemReader.GetItemText(doc, AppointmentConstants.ITEM_REPEAT_DAYS);
        int RepeatCount = NotesItemReader.GetItemInt(doc, AppointmentConstants.ITEM_REPEAT_COUNT);
        string RepeatForUnit = NotesItemReader.GetFirstItemText(doc, AppointmentConstants.ITEM_REPEAT_FOR_UNIT);
        string RepeatAdjust = NotesItemReader.GetFirstItemText(doc, AppointmentConstants.ITEM_REPEAT_ADJUST);
        int RepeatInterval = NotesItemReader.GetItemInt(doc, AppointmentConstants.ITEM_REPEAT_INTERVAL);
        string RepeatDates = NotesItemReader.GetFirstItemText(doc, AppointmentConstants.ITEM_REPEAT_DATES);
        DateTime RawBeginning = NotesItemReader.GetItemDate(doc, AppointmentConstants.ITEM_BEGINNING);
        DateTime RawEnding = NotesItemReader.GetItemDate(doc, AppointmentConstants.ITEM_CLOSING);
        DateTime RawUntil = NotesItemReader.GetItemDate(doc, AppointmentConstants.ITEM_REPEAT_UNTIL);

        // Per-instance start, exception and end lists; each may be null or empty, and every use
        // below checks for both.
        List<DateTime> revisedStartDates = NotesItemReader.GetItemDateList(doc, AppointmentConstants.ITEM_STARTDATES);
        List<DateTime> excludedDates = NotesItemReader.GetItemDateList(doc, AppointmentConstants.ITEM_EXCEPTIONS_USING_ALTERED_TIMES);
        List<DateTime> revisedEndDates = NotesItemReader.GetItemDateList(doc, AppointmentConstants.ITEM_ENDDATES);

        string RepeatUnit = NotesItemReader.GetFirstItemText(doc, AppointmentConstants.ITEM_REPEAT_UNIT);
        
        _logger.Debug(AppointmentConstants.ITEM_REPEAT_HOW + ": {0}, " +
                AppointmentConstants.ITEM_REPEAT_DAYS + ": {1}, " +
                AppointmentConstants.ITEM_REPEAT_COUNT + ": {2}, " +
                AppointmentConstants.ITEM_REPEAT_FOR_UNIT + ": {3}, " +
                AppointmentConstants.ITEM_REPEAT_ADJUST + ": {4}, " +
                AppointmentConstants.ITEM_REPEAT_INTERVAL + ": {5}, " +
                AppointmentConstants.ITEM_REPEAT_DATES + ": {6}, " +
                AppointmentConstants.ITEM_BEGINNING + ": {7}, " +
                AppointmentConstants.ITEM_CLOSING + ": {8}, " +
                AppointmentConstants.ITEM_REPEAT_UNTIL + ": {9}, " +
                AppointmentConstants.ITEM_REPEAT_UNIT + ": {10} ", 
                new object[] { RepeatHow, RepeatWeekDays, RepeatCount, RepeatForUnit, RepeatAdjust, RepeatInterval, RepeatDates, RawBeginning, RawEnding, RawUntil, RepeatUnit });

        _logger.Debug(AppointmentConstants.ITEM_STARTDATES + " {0}, " + AppointmentConstants.ITEM_EXCEPTIONS_USING_ALTERED_TIMES + " {1}, " + AppointmentConstants.ITEM_ENDDATES + " {2}",
            revisedStartDates?.Count, excludedDates?.Count, revisedEndDates?.Count);

        StringBuilder rule = new StringBuilder();
        TimeSpan endBeginDiff;

        // Keeps the original duration so a moved start can get a matching end; when the stored end
        // is not after the start, one hour is used instead. Example: begin 10:00 and end 09:00
        // give one hour, so the end is later reset to 11:00.
        if (RawEnding > RawBeginning)
            endBeginDiff = RawEnding - RawBeginning;
        else
            endBeginDiff = new TimeSpan(1, 0, 0);

        bool isALteredDate = false;

        // An event counts as altered when its first revised start differs from the stored
        // beginning, or when the revised starts do not match the exception list one for one.
        // Altered events get an explicit date list instead of a FREQ rule.
        if(revisedStartDates != null && revisedStartDates.Count > 0)
        {
            // If the first date does not match the calendar entry beginning date, then that means
            // the user has modified an instance of the ocurring event.. in which case we need to create a separate event item..
            // But for the purpose of this process we need to modify the beginning date of the recurring event..
            if (RawBeginning != revisedStartDates[0])
            {
                isALteredDate = true;
                // Moves the series start to the first revised instance, and the end too when a
                // revised end exists; without one, the duration step below supplies the end.
                RawBeginning = revisedStartDates[0];

                if(revisedEndDates != null && revisedEndDates.Count > 0)
                    RawEnding = revisedEndDates[0];
            }
            else if(!SameDates(revisedStartDates, excludedDates))
                isALteredDate = true;   // Did the user modify a repeating event?
        }
           
        // The end date must be greater than start date..
        if(RawEnding <= RawBeginning)
            // Use end/begin difference to extend..
            RawEnding = RawBeginning + endBeginDiff;

        // The corrected times are written to the item before any rule is built, so they stay set
        // even when the method returns false below.
        item.StartDate = RawBeginning;
        item.EndDate = RawEnding;

        // Reuses the full argument array, so only entries 7 and 8, the corrected begin and end,
        // appear in the message.
        _logger.Debug("modified date entry. Begin: {7}, End: {8}",
            new object[] { RepeatHow, RepeatWeekDays, RepeatCount, RepeatForUnit, RepeatAdjust, RepeatInterval, RepeatDates, RawBeginning, RawEnding, RawUntil, RepeatUnit });

        // The rule starts with the start/end block; when there is no time zone detail, an empty
        // zone name is passed.
        string eventBeginningDateTime = MelveVia.Migrate.Common.ICalHelper.BuildICalStartEnd(RawBeginning, RawEnding, item.AllDay, timeZoneDetail == null ? string.Empty:timeZoneDetail.WindowsName);

        rule.Append(eventBeginningDateTime);

        // if there are no repeat units or its a single day we must handle it.
        if((string.IsNullOrEmpty(RepeatUnit) || RepeatUnit.Equals(AppointmentConstants.REPEAT_SINGLE)) || isALteredDate)
        {
            // Single events and altered series are written as a list of the revised start dates
            // rather than as a repeat rule.
            _logger.Warn("sigle event or dates have been modified..");
            
            // With no revised starts there is nothing to list, so false is returned and
            // RecurranceRule is left as it was.
            if ((revisedStartDates == null || revisedStartDates.Count == 0))
                return false;

            // With a known zone id, the dates are written in local form after a TZID header;
            // otherwise each date is converted by GetZTime under a plain header.
            if (timeZoneDetail != null && !string.IsNullOrEmpty(timeZoneDetail.OlsonId))
            {
                rule.Append(string.Format(ICalHelper.EXDATE_TZID, timeZoneDetail.OlsonId));
                string blockSeperator = string.Empty;

                foreach (DateTime dateTime in revisedStartDates)
                {
                    // Stops adding dates once the rule reaches 4096 characters; the check runs
                    // before each append, so the final length can pass 4096 by one separator and
                    // one date.
                    if (rule.Length >= 4096)
                        break;

                    rule.Append(blockSeperator);
                    rule.Append(dateTime.ToString(ICalHelper.ICAL_DATETIME_FORMAT));
                    // The separator is empty for the first date and set only afterwards, so no
                    // leading separator is written.
                    blockSeperator = ValueConstants.ARRAY_SEPERATOR;
                }
            }
            else
            {
                rule.Append(ICalHelper.EXDATE);

                string blockSeperator = string.Empty;

                foreach (DateTime dateTime in revisedStartDates)
                {
                    // Same length limit as the zoned branch above.
                    if (rule.Length >= 4096)
                        break;

                    rule.Append(blockSeperator);
                    rule.Append(ICalHelper.GetZTime(dateTime));
                    blockSeperator = ValueConstants.ARRAY_SEPERATOR;
                }
            }
        } else
        {
            if(!string.IsNullOrEmpty(RepeatDates) && !RepeatDates.Equals(AppointmentConstants.REPEAT_FOREVER)) 
                _logger.Warn("Notes Specific repeat dates are not supported in MAPI. If then the implicit beginning time will be ignored.");

            // Builds FREQ from the mapped unit, then adds INTERVAL only above 1, so an interval of
            // 0 or 1 leaves the default.
            rule.Append(ICalHelper.FREQ);
            rule.Append(NotesValueConverter.MapStatusToText(RepeatUnit));

            if (RepeatInterval > 1)
                rule.Append(string.Format(ICalHelper.INTERVAL, RepeatInterval));

            // Day selectors are added only for units that MatchesLegacyKey accepts, and only when
            // FormatByType returns text.
            if (NotesValueConverter.MatchesLegacyKey(RepeatUnit))
            {
                string days = NotesValueConverter.FormatByType(RepeatUnit, RepeatWeekDays, RepeatAdjust);

                if (!string.IsNullOrEmpty(days))
                {
                    rule.Append(';');
                    rule.Append(days);
                }
            }

            // This separator is always written, ready for the UNTIL or COUNT part that ends the
            // rule.
            rule.Append(';');

            // For a count-based series with a usable span unit, an end date is derived from the
            // item's end plus the adjusted count in that unit; otherwise COUNT is written with the
            // raw count.
            if (RepeatHow.Equals(AppointmentConstants.REPEAT_FOR))
            {
                if(!string.IsNullOrEmpty(RepeatForUnit) && !RepeatForUnit.Equals(AppointmentConstants.REPEAT_SINGLE))
                {
                    DateTime until = item.EndDate;

                    // Example for a weekly span: a count of 3 with offset 1 from GetRepeatCount
                    // adds 20 days to the end date. The forever unit is handled by adding days,
                    // and a span unit not listed here leaves the end date unchanged.
                    if (RepeatForUnit == AppointmentConstants.REPEAT_FOREVER)
                        until = until.AddDays(GetRepeatCount(RepeatCount, RepeatUnit, RepeatForUnit, false));
                    else if (RepeatForUnit == AppointmentConstants.REPEAT_MONTHLY)
                        until = until.AddMonths(GetRepeatCount(RepeatCount, RepeatUnit, RepeatForUnit, false));
                    else if (RepeatForUnit == AppointmentConstants.REPEAT_WEEKLY)
                        until = until.AddDays(GetRepeatCount(RepeatCount, RepeatUnit, RepeatForUnit, true));
                    else if (RepeatForUnit == AppointmentConstants.REPEAT_YEARLY)
                        until = until.AddYears(GetRepeatCount(RepeatCount, RepeatUnit, RepeatForUnit, false));

                    rule.Append(string.Format(ICalHelper.UNTIL, ICalHelper.GetZTime(until)));
                } else
                    rule.Append(string.Format(ICalHelper.COUNT, RepeatCount));
            }
            else
                rule.Append(string.Format(ICalHelper.UNTIL, ICalHelper.GetZTime(RawUntil.Date.AddDays(1))));
        }

        // Reached only on a successful build; the rule text is stored on the item and true is
        // returned.
        item.RecurranceRule = rule.ToString();
        
        _logger.Debug("recurrence rule: {0}", item.RecurranceRule);

        return true;
    }

    /// <summary>
    /// The offset is 0 when the span unit's flag value is greater than the repeat unit's, and 1
    /// otherwise; weekly spans are counted in days. Example: a count of 4 with offset 1 gives 3, or
    /// 4 * 7 - 1 = 27 when weekly.
    /// </summary>
    private static int GetRepeatCount(int repeatCount, string repeatUnit, string repeatForUnit, bool weekly)
    {
        int offset = NotesValueConverter.MapStatusToFlags(repeatForUnit) > NotesValueConverter.MapStatusToFlags(repeatUnit) ? 0 : 1;

        if (!weekly)
            return repeatCount - offset;

        return repeatCount * 7 - offset;
    }

    /// <summary>
    /// Returns true when the second list is null or empty, or when both lists hold the same dates
    /// in the same order; different counts return false. startDates is read only after the empty
    /// check, so it may be null only when the second list is empty.
    /// </summary>
    protected static bool SameDates(List<DateTime> startDates, List<DateTime> endDates)
    {
        if (endDates == null || endDates.Count == 0)
            return true;
        else if (startDates.Count != endDates.Count)
            return false;

        for (int i = 0; i < startDates.Count; i++)
        {
            DateTime startDate = startDates[i];
            DateTime endDate = endDates[i];

            if (startDate != endDate)
                return false;
        }

        return true;
    }

    protected static void MigrateAttachments(Configuration config, NotesDocument doc, InternalRepeatingItem item, string tempDir)
    {
        try
        {
            // The configuration decides, depending on whether the item is an appointment, if
            // attachments are copied at all; when they are not, no document item is read.
            if (!config.MigrateAppointmentAttachments(item is InternalAppointment))
            {
                _logger.Debug("ignoring attachments..");
                return;
            }

            _logger.Debug("processing attachments...");

            if (doc.HasEmbedded) {

#pragma warning disable VSTHRD103 
                // Each item is a COM object released in finally whether or not it held an
                // attachment; a failure on one item is logged and the loop moves on to the next.
                foreach (NotesItem ni in (object[]) doc.Items)
                {

                    if (ni == null)
                        continue;

                    try
                    {
                        if (ni.type == IT_TYPE.ATTACHMENT)
                        {
                            // The first value of an attachment item is taken as the file name
                            // passed to AddAttachment.
                            object[] vals = (object[])ni.Values;
                            if (vals.Length > 0)
                                AddAttachment(config, doc, vals[0].ToString(), item, tempDir);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e, "failed to query attachment rich text item '{0}'", e.Message);
                    } finally {
                        Marshal.ReleaseComObject(ni);
                    }
                }
#pragma warning restore VSTHRD103
            }
        }
        catch (Exception e)
        {
            // Any error outside the per-item handling, such as reading the item list, is logged,
            // and the item keeps whatever attachments were already added.
            _logger.Warn(e, "query attachment error: '{0}'", e.Message);
        }
    }

    protected static void AddAttachment(Configuration config, NotesDocument doc, string pFileName, InternalRepeatingItem item, string tempDir)
    {
        _logger.Debug("reading {0}", pFileName);

        // The content goes through a temporary file named by the storage context, because the
        // embedded object is extracted to disk and then read back as bytes.
        string file = config.StorageContext.GetTempFileName(config.ApplicationName);
        NotesEmbeddedObject eo = null;

        try
        {
            eo = doc.GetAttachment(pFileName);
            _logger.Debug("starting Addition");

            // A missing attachment is skipped without logging a warning; errors while extracting
            // or reading are logged and not rethrown.
            if (eo != null)
            {
                eo.ExtractFile(file);
                byte[] data = File.ReadAllBytes(file);

#pragma warning disable VSTHRD103 // Call async methods when in an async method
                item.Attachments.Add(
                            new ItemAttachment
                            {
                                FileName = pFileName,
                                Content = data,
                                IsInline = false
                            });
#pragma warning restore VSTHRD103 // Call async methods when in an async method
            }
        }
        catch (Exception e)
        {
            _logger.Warn(e, "attachment extraction failed {0}", e.Message);
        } finally
        {
            // The temporary file is removed and the COM object released on every path, failures
            // included.
            if (File.Exists(file))
                File.Delete(file);

            if (eo != null)
                Marshal.ReleaseComObject(eo);
        }
    }
}
