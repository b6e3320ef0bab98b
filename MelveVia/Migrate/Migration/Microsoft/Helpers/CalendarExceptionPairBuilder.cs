using System.Globalization;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using MicrosoftEvent = Microsoft.Graph.Models.Event;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers;

/// <summary>
/// This gets only called if the event is a reoccurring series for exceptions...
/// </summary>
public static class CalendarExceptionPairBuilder
{
    /// <summary>
    /// Builds the EXDATE line(s) for a recurring series. One line per exception date; an empty
    /// string means the series has no exceptions and needs no EXDATE line. An error on a single
    /// instance or cancelled occurrence is reported via <paramref name="onError" /> and the
    /// build continues with the next one.
    /// </summary>
    public static string Build(IEnumerable<MicrosoftEvent> instances, IEnumerable<string> cancelledOccurrences, DateTime seriesStartUtc, string seriesTimeZoneId, string fallbackTimeZoneId, bool isAllDay, Action<Exception> onError = null)
    {
        // Lines are appended in encounter order: instance exceptions and cancellations first, then
        // the cancelled-occurrence strings.
        StringBuilder exDates = new StringBuilder();
        // Falls back from the series zone to the fallback zone and then to UTC, so there is always
        // a zone.
        TimeZoneInfo wallClockTz = ResolveSeriesTimeZone(seriesTimeZoneId, fallbackTimeZoneId);

        // Track which occurrences we have already added an EXDATE for, so the instances
        // pass and the cancelledOccurrences pass cannot both emit a line for the same occurrence.
        var addedOccurrences = new HashSet<string>();

        if (instances != null)
        {
            // Any error on one instance goes to onError and the loop continues; without onError it
            // is silently skipped.
            foreach (MicrosoftEvent instance in instances)
            {
                try
                {
                    // Exception entries are not recorded in addedOccurrences, so they are never
                    // deduplicated against cancellations.
                    if (instance.Type == global::Microsoft.Graph.Models.EventType.Exception)
                    {
                        AppendExceptionEntry(exDates, instance, isAllDay, wallClockTz);
                    }
                    else if (instance.IsCancelled == true)
                    {
                        AppendCancelledInstance(exDates, instance, isAllDay, wallClockTz, addedOccurrences);
                    }
                }
                catch (Exception ex)
                {
                    onError?.Invoke(ex);
                }
            }
        }

        AppendCancelledOccurrences(exDates, cancelledOccurrences, seriesStartUtc, isAllDay, wallClockTz, addedOccurrences, onError);

        return exDates.ToString();
    }

    private static void AppendExceptionEntry(StringBuilder exDates, MicrosoftEvent instance, bool isAllDay, TimeZoneInfo wallClockTz)
    {
        // An instance missing its original start, start or end is skipped without reporting an
        // error.
        if (instance.OriginalStart == null || instance.Start?.DateTime == null || instance.End?.DateTime == null)
        {
            return;
        }

        // Unparseable start or end times are also skipped without reporting an error.
        if (!TryParseUtc(instance.Start.DateTime, out DateTime rescheduledStart) || !TryParseUtc(instance.End.DateTime, out DateTime rescheduledEnd))
        {
            return;
        }

        DateTime normalisedOriginalStart;
        if (isAllDay)
        {
            DateTimeOffset originalStartOffset = instance.OriginalStart.Value;
            // For all-day events the original instant is normalised in the series wall-clock zone,
            // and the new start and end keep only the date, as UTC.
            normalisedOriginalStart = ICalHelper.NormaliseAllDayExceptionInstant(originalStartOffset.UtcDateTime, wallClockTz);
            rescheduledStart = DateTime.SpecifyKind(rescheduledStart.Date, DateTimeKind.Utc);
            rescheduledEnd = DateTime.SpecifyKind(rescheduledEnd.Date, DateTimeKind.Utc);
        }
        else
        {
            DateTimeOffset originalStartOffset = instance.OriginalStart.Value;
            normalisedOriginalStart = originalStartOffset.UtcDateTime;
        }

        exDates.Append("EXDATE;");
        // Writes the line as original/rescheduled-start/rescheduled-end in Z-time.
        exDates.AppendLine($"{ICalHelper.GetZTime(normalisedOriginalStart)}/{ICalHelper.GetZTime(rescheduledStart)}/{ICalHelper.GetZTime(rescheduledEnd)}");
    }


    private static void AppendCancelledInstance(StringBuilder exDates, MicrosoftEvent instance, bool isAllDay, TimeZoneInfo wallClockTz, HashSet<string> addedOccurrences)
    {
        DateTime occurrenceUtc;
        // Prefers the original start; the instance's own start is used only when the original
        // start is missing.
        if (instance.OriginalStart.HasValue)
        {
            occurrenceUtc = instance.OriginalStart.Value.UtcDateTime;
            if (isAllDay)
            {
                occurrenceUtc = ICalHelper.NormaliseAllDayExceptionInstant(occurrenceUtc, wallClockTz);
            }
        }
        else
        {
            if (instance.Start?.DateTime != null && TryParseUtc(instance.Start.DateTime, out DateTime cached))
            {
                occurrenceUtc = isAllDay ? DateTime.SpecifyKind(cached.Date, DateTimeKind.Utc) : cached;
            }
            else
            {
                // With neither an original start nor a parseable start, the instance is dropped
                // without reporting an error.
                return;
            }
        }

        AppendCancelledOccurrence(exDates, occurrenceUtc, addedOccurrences);
    }

    private static void AppendCancelledOccurrences(StringBuilder exDates, IEnumerable<string> cancelledOccurrences, DateTime seriesStartUtc, bool isAllDay, TimeZoneInfo wallClockTz, HashSet<string> addedOccurrences, Action<Exception> onError)
    {
        // A null list adds nothing; an empty list does the same.
        if (cancelledOccurrences == null)
        {
            return;
        }

        // For timed events, the wall-clock time of day of the series start (in the series
        // time zone) is applied to each cancelled date.
        TimeSpan seriesWallClockTime = TimeSpan.Zero;
        if (!isAllDay)
        {
            // The series start is treated as UTC even if its Kind says otherwise; its local time
            // of day is then reused for each cancelled date.
            seriesWallClockTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(seriesStartUtc, DateTimeKind.Utc), wallClockTz).TimeOfDay;
        }

        foreach (string cancelledValue in cancelledOccurrences)
        {
            try
            {
                if (string.IsNullOrEmpty(cancelledValue))
                {
                    onError?.Invoke(new FormatException("cancelledOccurrences contains an empty or null identifier"));
                    continue;
                }

                // The date comes after the last dot; for example,
                // "OID.AAMkAG…=.2025-01-15" gives "2025-01-15".
                int dotIdx = cancelledValue.LastIndexOf('.');

                // A missing dot, or a dot at the very end, leaves no date to parse.
                if (dotIdx < 0 || dotIdx >= cancelledValue.Length - 1)
                {
                    onError?.Invoke(new FormatException($"cancelledOccurrences value '{cancelledValue}' is not in Graph's '<ISO-8601>.<tz offset>' format (e.g. '2025-01-15T09:00:00.0000000+00'), cannot extract timezone offset"));
                    continue;
                }

                string tzSuffix = cancelledValue.Substring(dotIdx + 1);

                // Graph writes the plain date ("OID.<series id>.2025-01-15"); a full time with
                // seven fractional digits is also taken. Anything else is reported and skipped.
                if (!DateTime.TryParseExact(tzSuffix, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffffffK" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDt))
                {
                    onError?.Invoke(new FormatException($"cancelledOccurrences value '{tzSuffix}' is not in 'yyyy-MM-ddTHH:mm:ss.fffffffK' format (suffix from '{cancelledValue}')"));
                    continue;
                }

                DateTime occurrence;
                if (isAllDay)
                {
                    // For all-day events only the calendar date is kept, as UTC.
                    occurrence = DateTime.SpecifyKind(parsedDt.Date, DateTimeKind.Utc);
                }
                else
                {
                    // Timed events: the cancelled date plus the series wall-clock time, converted from the series time zone.
                    DateTime wallClockDt = DateTime.SpecifyKind(parsedDt.Date.Add(seriesWallClockTime), DateTimeKind.Unspecified);
                    // A wall-clock time that does not exist in the zone is adjusted before
                    // conversion, which would otherwise throw.
                    wallClockDt = TimeZoneUtil.EnsureValidLocalTime(wallClockDt, wallClockTz);
                    occurrence = TimeZoneInfo.ConvertTimeToUtc(wallClockDt, wallClockTz);
                }

                AppendCancelledOccurrence(exDates, occurrence, addedOccurrences);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }
    }

    private static void AppendCancelledOccurrence(StringBuilder exDates, DateTime occurrenceUtc, HashSet<string> addedOccurrences)
    {
        string zValue = ICalHelper.GetZTime(occurrenceUtc);

        // The same Z-time already emitted, from either pass, is skipped, so each cancellation
        // appears at most once.
        if (!addedOccurrences.Add(zValue))
        {
            return;
        }

        exDates.Append("EXDATE;");
        exDates.AppendLine($"{zValue}");
    }

    private static TimeZoneInfo ResolveSeriesTimeZone(string seriesTimeZoneId, string fallbackTimeZoneId)
    {
        return ICalHelper.TryResolveTimeZone(seriesTimeZoneId)
               ?? ICalHelper.TryResolveTimeZone(fallbackTimeZoneId)
               ?? TimeZoneInfo.Utc;
    }

    public static bool TryParseUtc(string value, out DateTime utc)
    {
        // Input without an offset is taken as UTC, and input with an offset is converted to UTC.
        if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTimeOffset dto))
        {
            utc = dto.UtcDateTime;
            return true;
        }

        // On failure the output is default(DateTime) and the method returns false.
        utc = default;
        return false;
    }
}
