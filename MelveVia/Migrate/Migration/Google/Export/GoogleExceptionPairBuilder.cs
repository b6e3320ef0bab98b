/*
 * Turns Google Calendar exception instances of a recurring event into EXCEPTIONPAIR text lines,
 * one for each usable instance. ParseEventTime converts each instance's original start to a UTC
 * Z-time. Unless the instance is cancelled, its new start and end are converted the same way.
 * Instances without a parsable original start, and instances moved between all-day and timed, are
 * logged and skipped. The result joins all lines and is empty when no instance qualifies.
 */
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.ThrowIf;
using Google.Apis.Calendar.v3.Data;
using NLog;
using System.Collections.Generic;
using System.Text;

namespace MelveVia.Migrate.Migration.Google.Export
{
    public static class GoogleExceptionPairBuilder
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GoogleExceptionPairBuilder));

        public static string Build(IEnumerable<Event> exceptions)
        {
            Argument.IsNull(exceptions, nameof(exceptions));

            StringBuilder icalExceptions = new StringBuilder();

            foreach (Event ex in exceptions)
            {
                (string OriginalZTime, bool OriginalAllDay)? original = ParseEventTime(ex.OriginalStartTime);

                if (original == null)
                {
                    _logger.Warn("Skipping exception instance {Id} - no usable OriginalStartTime", ex.Id);
                    continue;
                }

                // A null status becomes empty, so the last field of the line is blank.
                string status = ex.Status ?? string.Empty;
                bool cancelled = status == "cancelled";

                (string ZTime, bool AllDay)? newStart = cancelled ? null : ParseEventTime(ex.Start);
                (string ZTime, bool AllDay)? newEnd = cancelled ? null : ParseEventTime(ex.End);

                // The exception pair format tracks one all-day flag per occurrence, so it can only describe a
                // change between times of the same kind. Occurrences converted between all-day and timed are left out.
                if ((newStart != null && newStart.Value.AllDay != original.Value.OriginalAllDay) ||
                    (newEnd != null && newEnd.Value.AllDay != original.Value.OriginalAllDay))
                {
                    _logger.Warn("Skipping exception instance {Id} - occurrence was converted between all-day and timed (original all-day: {OriginalAllDay}), which the pair format cannot represent; the occurrence is left at its original slot",
                        ex.Id, original.Value.OriginalAllDay);
                    continue;
                }

                icalExceptions.Append("EXCEPTIONPAIR:");
                // Example: a cancelled instance gives EXCEPTIONPAIR:<original>|||cancelled, while
                // a moved one fills both new-time fields. A new start or end that fails to parse
                // also leaves its field empty.
                icalExceptions.AppendLine($"{original.Value.OriginalZTime}|{newStart?.ZTime ?? string.Empty}|{newEnd?.ZTime ?? string.Empty}|{status}");

                _logger.Debug("Added EXCEPTIONPAIR - Original: {Original}, New: {New}, Status: {Status}",
                    original.Value.OriginalZTime, newStart?.ZTime, status);
            }

            return icalExceptions.ToString();
        }

        /// <summary>
        /// Returns null when the time cannot be read. It warns only when an all-day Date string was
        /// set, so other failures return null without logging.
        /// </summary>
        private static (string ZTime, bool AllDay)? ParseEventTime(EventDateTime eventDateTime)
        {
            if (!GoogleAppointmentDateParser.TryGetUtcDateTime(eventDateTime, out System.DateTime dateTimeUtc, out bool allDay))
            {
                if (!string.IsNullOrEmpty(eventDateTime?.Date))
                {
                    _logger.Warn("Unable to parse all-day exception date: {Date}", eventDateTime.Date);
                }
                return null;
            }

            // The all-day flag from the parser is kept with the Z-time so Build can compare the
            // original and new kinds.
            return (ICalHelper.GetZTime(dateTimeUtc), allDay);
        }
    }
}
