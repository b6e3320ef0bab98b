/*
 * Parses and builds iCalendar text for recurring events. It reads DTSTART-style date-times,
 * RDATE/EXDATE/RENDDATE exception lists and EXCEPTIONPAIR records, and writes DTSTART/DTEND lines
 * in date, zone-id or UTC form. The string overload of GetExceptionDates splits text into lines
 * and strips VTIMEZONE blocks, then hands them to the list overload, which runs GetDateTimes on
 * each matching line. Further helpers turn all-day exception instants into series-local dates
 * tagged as UTC midnight and back again, so that pairs and occurrences can be compared by date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using NLog;
using TimeZoneConverter;

namespace MelveVia.Migrate.Common
{
    public class ICalHelper
    {
        public ICalHelper() { }

        /// <summary>
        /// In these patterns, 'T' and 'Z' are not custom format specifiers, so ParseExact matches
        /// them as literal characters. A value parsed with the UTC pattern therefore keeps the
        /// digits as written, with Unspecified kind.
        /// </summary>
        public const string ICAL_DATETIME_UTC_FORMAT = "yyyyMMddTHHmmssZ";
        public const string ICAL_DATETIME_FORMAT = "yyyyMMddTHHmmss";
        public const string ICAL_DATE_FORMAT = "yyyyMMdd";
        /// <summary>
        /// GetExceptionPairs expects four '|'-separated fields after this prefix: original start,
        /// new start, new end and status.
        /// </summary>
        public const string EXCEPTIONPAIR_PREFIX = "EXCEPTIONPAIR:";
        // Rule parts after the DTSTART/DTEND lines; {0} the zone id, the interval, the UTC until time or the count.
        public const string EXDATE = "EXDATE:";
        public const string EXDATE_TZID = "EXDATE;TZID={0}:";
        public const string FREQ = "RRULE:FREQ=";
        public const string INTERVAL = ";INTERVAL={0}";
        public const string UNTIL = "UNTIL={0}";
        public const string COUNT = "COUNT={0}";

        private static readonly Logger Logger = LogManager.GetLogger(nameof(ICalHelper));

        /// <summary>
        /// Splits on delim and keeps only parts that contain exactly one '='. For example,
        /// "FREQ=WEEKLY;COUNT=5;X" with ';' gives FREQ→WEEKLY and COUNT→5, while "X" is dropped;
        /// "A=B=C" is also dropped because it splits into three pieces.
        /// </summary>
        public static SafeDictionary<string, string> GetRecurrenceParts(string line, char delim)
        {
            SafeDictionary<string, string> results = new();
            foreach (string part in line.Split(new[] { delim }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyVal = part.Split('=');
                if (keyVal.Length == 2)
                {
                    results[keyVal[0]] = keyVal[1];
                }
            }

            return results;
        }

        /// <summary>
        /// Splits on both '\r' and '\n', so CRLF text yields empty entries, which a non-empty match
        /// never selects. The first matching line is parsed without ics text. When no line matches,
        /// the current UTC time is returned.
        /// </summary>
        public static DateTime GetDateTime(string recurrenceRule, string match, ref TimeZoneDetail detail)
        {
            foreach (string recLine in recurrenceRule.Split('\n', '\r'))
            {
                if (recLine.StartsWith(match))
                {
                    return GetDtDateTime(null, recLine, ref detail);
                }
            }

            return DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the text between the first and second colon of the first line with the prefix
        /// that contains a colon. For example, "DTSTART;TZID=X:20240101T090000" gives
        /// "20240101T090000", and a value that itself contains a colon is cut there. Returns an
        /// empty string when no line qualifies.
        /// </summary>
        public static string GetICalItemValue(IList<string> items, string startsWith)
        {
            foreach (string s in items)
            {
                if (s.StartsWith(startsWith) && s.Contains(":"))
                {
                    return s.Split(':')[1];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Parameters are the first ':' token and the value is the last one, so
        /// "DTSTART;VALUE=DATE:20240315" gives param "DTSTART;VALUE=DATE" and time "20240315".
        /// Input with no colon returns the current local time. A malformed value makes ParseExact
        /// throw FormatException to the caller.
        /// </summary>
        public static DateTime GetDtDateTime(string? ics, string timeString, ref TimeZoneDetail detail)
        {
            string[] tokens = timeString.Split(':');
            DateTime dt = DateTime.Now;
            if (tokens.Length < 2)
            {
                return dt;
            }

            string param = tokens[0];
            string time = tokens[tokens.Length - 1];

            // This test must come before the "VALUE=DATE" test, because that text is a substring
            // of "VALUE=DATE-TIME". A parameter that has both VALUE=DATE-TIME and TZID takes this
            // branch and ignores the zone.
            if (param.Contains("VALUE=DATE-TIME"))
            {
                try
                {
                    // The form with a trailing Z is tried first; a value without it fails and is
                    // parsed again as floating local time. If both fail, the second exception
                    // propagates.
                    dt = DateTime.ParseExact(time, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    dt = DateTime.ParseExact(time, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
                }
            }
            else if (param.Contains("VALUE=DATE"))
            {
                dt = DateTime.ParseExact(time, ICAL_DATE_FORMAT, CultureInfo.InvariantCulture);
            }
            else if (param.Contains("TZID="))
            {
                // Uses the text after the first '=' in the parameter, so
                // "DTSTART;TZID=Europe/London" yields "Europe/London".
                string[] paramTokens = param.Split('=');
                // The wall-clock time is parsed in floating form and handed to TimeZoneUtil with
                // the zone id. detail is passed by reference, so that call can update the caller's
                // value.
                dt = TimeZoneUtil.GetDateFromTzid(ics,
                    DateTime.ParseExact(time, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture), paramTokens[1], ref detail);
            }
            else
            {
                try
                {
                    dt = DateTime.ParseExact(time, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    dt = DateTime.ParseExact(time, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
                }
            }

            return dt;
        }

        /// <summary>
        /// Works like GetDtDateTime, except that the value is the second ':' token split on commas,
        /// and every entry is parsed in the branch chosen by the parameters. For example,
        /// ";VALUE=DATE:20240101,20240108" yields two dates, while ":20240101T090000Z" has an empty
        /// parameter and uses the final branch. Input with no colon yields one current local time.
        /// </summary>
        public static List<DateTime> GetDateTimes(string timeString, ref TimeZoneDetail detail)
        {
            string[] tokens = timeString.Split(':');
            List<DateTime> dts = new();

            DateTime dt;
            dt = DateTime.Now;

            if (tokens.Length < 2)
            {
                return new List<DateTime> { dt };
            }

            // Empty entries are removed, so a trailing comma adds no date, and a line with nothing
            // after the colon gives an empty list.
            string[] times = tokens[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens[0].Contains("VALUE=DATE-TIME"))
            {
                foreach (string time in times)
                {
                    try
                    {
                        dt = DateTime.ParseExact(time, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        dt = DateTime.ParseExact(time, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
                    }

                    dts.Add(dt);
                }
            }
            else if (tokens[0].Contains("VALUE=DATE"))
            {
                foreach (string time in times)
                {
                    dt = DateTime.ParseExact(time, ICAL_DATE_FORMAT, CultureInfo.InvariantCulture);
                    dts.Add(dt);
                }
            }
            else if (tokens[0].Contains("TZID="))
            {
                foreach (string time in times)
                {
                    string[] paramTokens = tokens[0].Split('=');
                    // Unlike GetDtDateTime, no ics text is passed, so TimeZoneUtil has only the
                    // zone id to work from here.
                    dt = TimeZoneUtil.GetDateFromTzid(null, DateTime.ParseExact(time, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture),
                        paramTokens[1], ref detail);
                    dts.Add(dt);
                }
            }
            else
            {
                foreach (string time in times)
                {
                    try
                    {
                        dt = DateTime.ParseExact(time, ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        dt = DateTime.ParseExact(time, ICAL_DATETIME_FORMAT, CultureInfo.InvariantCulture);
                    }

                    dts.Add(dt);
                }
            }

            return dts;
        }

        /// <summary>
        /// Returns a CRLF-terminated DTSTART/DTEND pair in one of three forms. All-day events get
        /// VALUE=DATE using each value's date part. Times with a mapped Windows zone get TZID lines
        /// with the mapped id. Anything else gets VALUE=DATE-TIME converted to UTC with a Z suffix.
        /// </summary>
        public static string BuildICalStartEnd(DateTime startTime, DateTime endTime, bool allDay, string windowsTzId)
        {
            StringBuilder ical = new();
            if (allDay)
            {
                ical.AppendWindowsEndOfLine($"DTSTART;VALUE=DATE:{GetZDate(startTime)}");
                ical.AppendWindowsEndOfLine($"DTEND;VALUE=DATE:{GetZDate(endTime)}");
            }
            else
            {
                if (!string.IsNullOrEmpty(windowsTzId) && TimeZoneUtil.WindowsMap.ContainsKey(windowsTzId))
                {
                    string tzId = TimeZoneUtil.WindowsMap[windowsTzId];

                    // The times are written as given with no conversion, so the caller must
                    // already pass wall-clock times in that zone.
                    ical.AppendWindowsEndOfLine($"DTSTART;TZID={tzId}:{startTime.ToString(ICAL_DATETIME_FORMAT, 
                        CultureInfo.InvariantCulture)}");
                    ical.AppendWindowsEndOfLine($"DTEND;TZID={tzId}:{endTime.ToString(ICAL_DATETIME_FORMAT, 
                        CultureInfo.InvariantCulture)}");
                }
                else
                {
                    // GetZTime calls ToUniversalTime, which treats a value of Unspecified kind as
                    // machine-local time before shifting it to UTC.
                    ical.AppendWindowsEndOfLine($"DTSTART;VALUE=DATE-TIME:{GetZTime(startTime)}");
                    ical.AppendWindowsEndOfLine($"DTEND;VALUE=DATE-TIME:{GetZTime(endTime)}");
                }
            }

            return ical.ToString();
        }

        public static string GetZTime(DateTime dt)
        {
            return dt.ToUniversalTime().ToString(ICAL_DATETIME_UTC_FORMAT, CultureInfo.InvariantCulture);
        }

        public static string GetZDate(DateTime dt)
        {
            // No zone conversion is done: the calendar date is taken from dt exactly as it stands,
            // whatever its Kind.
            return dt.ToString(ICAL_DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Resolves a TimeZoneInfo from a timezone identifier, handling both Windows and IANA formats.
        /// </summary>
        public static TimeZoneInfo? TryResolveTimeZone(string? id)
        {
            // Both null/empty ids and ids that TimeZoneConverter cannot resolve return null rather
            // than throwing.
            if (string.IsNullOrEmpty(id))
                return null;

            // TimeZoneConverter.TryGetTimeZoneInfo handles Windows and IANA IDs on all platforms
            if (!TZConvert.TryGetTimeZoneInfo(id, out var tz))
                return null;

            return tz;
        }

        /// <summary>
        /// Converts an all-day exception instant to its calendar date in the series timezone,
        /// marked as UTC midnight.
        /// </summary>
        public static DateTime NormaliseAllDayExceptionInstant(DateTime value, TimeZoneInfo? seriesTimeZone)
        {
            // Example: 2024-01-15 23:00 UTC in Europe/Berlin (UTC+1) becomes local 2024-01-16
            // 00:00, so the method returns 2024-01-16 00:00 with Utc kind. The resulting date can
            // differ from the UTC date of the input.
            if (seriesTimeZone == null)
                return value; // No timezone context — cannot normalise

            var utcValue = EnsureUtc(value);
            var localValue = TimeZoneInfo.ConvertTimeFromUtc(utcValue, seriesTimeZone);
            var localDate = localValue.Date; // Just the date part, in series-local
            // The Utc kind is only a marker: the value is a series-local calendar date, not the
            // UTC instant of local midnight.
            return DateTime.SpecifyKind(localDate, DateTimeKind.Utc);
        }

        private static DateTime EnsureUtc(DateTime value)
        {
            // Unspecified values are not shifted by the machine's own zone, unlike
            // DateTime.ToUniversalTime, so values parsed from ICS text are read as UTC.
            return value.Kind switch
            {
                DateTimeKind.Utc => DateTime.SpecifyKind(value, DateTimeKind.Utc),
                DateTimeKind.Local => DateTime.SpecifyKind(value.ToUniversalTime(), DateTimeKind.Utc),
                // Unspecified: treat as already UTC.
                _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
            };
        }

        /// <summary>
        /// Converts a normalised all-day exception date back into the UTC instant of
        /// midnight on that date in the series timezone.
        /// </summary>
        public static DateTime DenormaliseAllDayExceptionInstant(DateTime value, TimeZoneInfo? seriesTimeZone)
        {
            if (seriesTimeZone == null)
            {
                return value;
            }

            // Reverses the normalisation. For example, 2024-01-16 in Europe/Berlin becomes local
            // midnight, which is 2024-01-15 23:00 UTC. Any time of day in the input is dropped by
            // .Date. ConvertTimeToUtc throws for a local time inside a daylight-saving gap, and
            // the midnight goes through TimeZoneUtil.EnsureValidLocalTime before that call.
            return DateTime.SpecifyKind(
                TimeZoneInfo.ConvertTimeToUtc(
                    TimeZoneUtil.EnsureValidLocalTime(
                        DateTime.SpecifyKind(value.Date, DateTimeKind.Unspecified),
                        seriesTimeZone),
                    seriesTimeZone),
                DateTimeKind.Utc);
        }

        /// <summary>
        /// Checks whether all exception pairs have been successfully normalised.
        /// </summary>
        public static bool AreExceptionPairsNormalised(IEnumerable<ExceptionPair>? pairs)
        {
            // Returns false for null and true for an empty sequence, since All on no elements is
            // true. Only OriginalStart is checked.
            return pairs != null && pairs.All(p => p.OriginalStart.TimeOfDay == TimeSpan.Zero);
        }

        /// <summary>
        /// Checks whether a normalised exception pair meets the all-day midnight contract.
        /// </summary>
        public static bool IsNormalisedExceptionPair(ExceptionPair? pair)
        {
            // Returns false for null. A missing NewStart or NewEnd counts as passing.
            // OriginalStart is not examined here; AreExceptionPairsNormalised covers it.
            return pair != null
                && (!pair.NewStart.HasValue ||
                    pair.NewStart.Value.TimeOfDay == TimeSpan.Zero) &&
                (!pair.NewEnd.HasValue ||
                    pair.NewEnd.Value.TimeOfDay == TimeSpan.Zero);
        }

        /// <summary>
        /// Checks whether a value is already at series-timezone midnight.
        /// </summary>
        public static bool IsSeriesLocalMidnight(DateTime value, TimeZoneInfo? seriesTimeZone)
        {
            // With no zone, only the raw time of day is checked. With a zone, the value is read as
            // UTC (Unspecified included) and converted first; for example, 2024-01-15 23:00 UTC is
            // midnight in Europe/Berlin, so the result is true.
            if (seriesTimeZone == null)
                return value.TimeOfDay == TimeSpan.Zero;

            var utcValue = EnsureUtc(value);
            var localValue = TimeZoneInfo.ConvertTimeFromUtc(utcValue, seriesTimeZone);
            return localValue.TimeOfDay == TimeSpan.Zero;
        }

        /// <summary>
        /// Picks the date key used to match an occurrence against exception pairs. With no zone, it
        /// is the raw date; with pairs not yet normalised, the UTC date; otherwise, the
        /// series-local date that NormaliseAllDayExceptionInstant gives the pairs. For example,
        /// 2024-01-15 23:00 UTC in Europe/Berlin gives 2024-01-15 or 2024-01-16 respectively.
        /// </summary>
        public static DateTime GetExceptionPairMatchDate(DateTime occurrenceStartTime, TimeZoneInfo? seriesTimeZone,
            bool pairsAreNormalised)
        {
            if (seriesTimeZone == null)
                return occurrenceStartTime.Date;

            if (!pairsAreNormalised)
                return EnsureUtc(occurrenceStartTime).Date;

            return NormaliseAllDayExceptionInstant(occurrenceStartTime, seriesTimeZone).Date;
        }

        /// <summary>
        /// Removes all ics content between ends such as BEGIN:VTIMEZONE - END:VTIMEZONE pairs.
        /// </summary>
        /// <param name="iCal"></param>
        /// <param name="startsWith"></param>
        public static string[] RemoveRange(string[] iCal, string startsWith)
        {
            // Lines from a BEGIN line through its END line are dropped, including both markers.
            // Only the block name is upper-cased; the lines are compared case-sensitively, so a
            // lowercase "begin:vtimezone" is kept. An END line is dropped even without a preceding
            // BEGIN. In nested blocks of the same name, the first END stops the skipping.
            bool found = false;

            startsWith = startsWith.ToUpperInvariant();
            List<string> newarr = new();
            foreach (string s in iCal)
            {
                if (s.StartsWith("BEGIN:" + startsWith))
                {
                    found = true;
                }
                else if (s.EndsWith("END:" + startsWith))
                {
                    found = false;
                }
                else if (!found)
                {
                    newarr.Add(s);
                }
            }

            return newarr.ToArray();
        }

        /// <summary>
        /// Gets all ics lines that start with matches.
        /// </summary>
        /// <param name="iCal"></param>
        /// <param name="matches"></param>
        public static string[] GetItems(string[] iCal, params string[] matches)
        {
            // A line is added once for each prefix it matches, so overlapping prefixes such as
            // "DTSTART" and "DTSTART;" produce duplicates. Lines keep their input order.
            List<string> newarr = new();
            foreach (string s in iCal)
            {
                foreach (string startsWith in matches)
                {
                    if (s.StartsWith(startsWith))
                    {
                        newarr.Add(s);
                    }
                }
            }

            return newarr.ToArray();
        }

        /// <summary>
        /// Get exception dates from a valid ics string containing an rrule and various exception dates such as EXDATE and RENDDATE.
        /// </summary>
        public static bool GetExceptionDates(string str, ref List<DateTime> modifiedInstanceStartDates,
            ref List<DateTime> modifiedInstacesEndDates, ref List<DateTime> deletedDates)
        {
            /*
             * Sometimes a system will break rules in it's ICS - such as all day events (they must be start dates and nothing else),
             * therefore we must excise VTIMEZONE definitions out of the ics. This has the downside of losing timezone information,
             * but hopefully we still enough info to save / reproduce the correct timezones.
             */

            string[] iCal = str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Removing the blocks first also stops any RDATE lines inside VTIMEZONE
            // STANDARD/DAYLIGHT parts from being counted as event dates.
            iCal = RemoveRange(iCal, "VTIMEZONE");


            // Returns false when no line contains RRULE, and the caller's lists are left
            // untouched.
            if (iCal.FirstOrDefault(x => x.Contains("RRULE")) == null)
            {
                return false;
            }

            // With rdates null, the list overload does not collect the raw RDATE lines.
            List<string>? rdates = null;
            return GetExceptionDates(iCal, ref modifiedInstanceStartDates, ref modifiedInstacesEndDates,
                ref deletedDates, ref rdates);
        }

        /// <summary>
        /// Works out exceptions from actual calendar items. The easiest way to get the lists to pass in is to get the ics and then call RemoveRange("VTIMEZONE) to remove all the timezone definitions.
        /// </summary>
        /// <param name="iCal"></param>
        /// <param name="modifiedInstanceStartDates"></param>
        /// <param name="modifiedInstacesEndDates"></param>
        /// <param name="deletedDates"></param>
        /// <returns></returns>
        public static bool GetExceptionDates(IList<string> sa, ref List<DateTime> modifiedInstanceStartDates,
            ref List<DateTime> modifiedInstacesEndDates, ref List<DateTime> originalStartDates, ref List<string>? rdates)
        {
            string? time = null;
            List<DateTime> modifiedInstanceStartDatesFromDates, modifiedInstacesEndDatesFromDates, originalStartDatesFromDates;
            modifiedInstanceStartDatesFromDates = new List<DateTime>();
            modifiedInstacesEndDatesFromDates = new List<DateTime>();
            originalStartDatesFromDates = new List<DateTime>();
            // One detail value, starting as null, is shared by reference across every GetDateTimes
            // call, so an update made for one line carries over to later lines.
            TimeZoneDetail? detail = null;

            foreach (string s in sa)
            {
                if (s.StartsWith("RDATE:") || s.StartsWith("RDATE;"))
                {
                    // Substring keeps the ':' or ';' after the keyword. For example,
                    // "RDATE;VALUE=DATE:20240101" becomes ";VALUE=DATE:20240101", which
                    // GetDateTimes splits into parameters and values.
                    time = s.Substring("RDATE".Length);
                    modifiedInstanceStartDatesFromDates.AddRange(
                        GetDateTimes(time, ref detail));
                    if (rdates != null)
                    {
                        rdates.Add(s);
                    }
                }
                else if (s.StartsWith("EXDATE:") || s.StartsWith("EXDATE;"))
                {
                    time = s.Substring("EXDATE".Length);
                    originalStartDatesFromDates.AddRange(
                        GetDateTimes(time, ref detail));
                }
                else if (s.StartsWith("RENDDATE:"))
                {
                    time = s.Substring("RENDDATE".Length);
                    modifiedInstacesEndDatesFromDates.AddRange(
                        GetDateTimes(time, ref detail));
                }
            }

            // The new dates are appended to whatever the caller's lists already hold before each
            // list is sorted. The result is therefore true whenever any list is non-empty, even if
            // this input added nothing.
            modifiedInstanceStartDates.AddRange(modifiedInstanceStartDatesFromDates);
            modifiedInstacesEndDates.AddRange(modifiedInstacesEndDatesFromDates);
            originalStartDates.AddRange(originalStartDatesFromDates);

            modifiedInstanceStartDates.Sort();
            modifiedInstacesEndDates.Sort();
            originalStartDates.Sort();

            return modifiedInstanceStartDates.Count > 0 || originalStartDates.Count > 0 ||
                   modifiedInstacesEndDates.Count > 0;
        }

        /// <summary>
        /// For example, "EXCEPTIONPAIR:20240115T090000Z|20240116T090000Z||confirmed" gives original
        /// 2024-01-15 09:00, new start 2024-01-16 09:00, no new end and status "confirmed". Lines
        /// with fewer than four fields, or with an unreadable original start, are skipped. Fields
        /// beyond the fourth are ignored, and an unreadable new start or end is silently left null.
        /// </summary>
        public static List<ExceptionPair> GetExceptionPairs(IList<string>? recurrenceRules)
        {
            var result = new List<ExceptionPair>();
            if (recurrenceRules == null)
                return result;

            foreach (var rule in recurrenceRules)
            {
                if (!rule.StartsWith(EXCEPTIONPAIR_PREFIX))
                    continue;

                var parts = rule.Substring(EXCEPTIONPAIR_PREFIX.Length).Split('|');
                if (parts.Length < 4)
                    continue;

                var pair = new ExceptionPair { Status = parts[3] };

                if (TryParseEncodedIcalUtc(parts[0], out var originalStart))
                {
                    pair.OriginalStart = originalStart;
                }
                else
                {
                    Logger.Warn("Failed to parse EXCEPTIONPAIR originalStart: {Value}", parts[0]);
                    continue;
                }

                if (!string.IsNullOrEmpty(parts[1]) && TryParseEncodedIcalUtc(parts[1], out var newStart))
                    pair.NewStart = newStart;

                if (!string.IsNullOrEmpty(parts[2]) && TryParseEncodedIcalUtc(parts[2], out var newEnd))
                    pair.NewEnd = newEnd;

                result.Add(pair);
                Logger.Trace("Parsed EXCEPTIONPAIR: Original={Original}, New={New}, Status={Status}",
                    pair.OriginalStart, pair.NewStart, pair.Status);
            }

            Logger.Trace("GetExceptionPairs returning {Count} pairs", result.Count);
            return result;
        }

        /// <summary>
        /// Parses an EXCEPTIONPAIR timestamp token with the invariant culture. If the
        /// resulting year is implausible, the token is parsed again with the current
        /// culture and that value is used when its year is plausible.
        /// </summary>
        private static bool TryParseEncodedIcalUtc(string value, out DateTime parsedValue)
        {
            // Returns false when the token does not match the pattern exactly.
            if (!DateTime.TryParseExact(
                value,
                ICAL_DATETIME_UTC_FORMAT,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal,
                out parsedValue))
            {
                return false;
            }

            // Years 1900 to 2200 inclusive are accepted without any further check.
            if (parsedValue.Year is >= 1900 and <= 2200)
            {
                return true;
            }

            // A null provider means the current culture, whose calendar can read the same digits
            // as a different year.
            if (DateTime.TryParseExact(
                value,
                ICAL_DATETIME_UTC_FORMAT,
                null,
                DateTimeStyles.AdjustToUniversal,
                out var culturedValue)
                && culturedValue.Year is >= 1900 and <= 2200)
            {
                Logger.Warn("EXCEPTIONPAIR token '{Token}' parsed to implausible year {Year}; using current-culture calendar value {CultureValue} (legacy non-Gregorian producer)",
                    value, parsedValue.Year, culturedValue);
                parsedValue = culturedValue;
            }
            else
            {
                Logger.Warn("EXCEPTIONPAIR token '{Token}' parsed to implausible year {Year} and no current-culture reparse recovered it; the pair is unlikely to match",
                    value, parsedValue.Year);
            }

            // Still returns true when the reparse fails, keeping the implausible invariant-culture
            // value.
            return true;
        }

        public class ExceptionPair
        {
            public DateTime OriginalStart { get; set; }
            public DateTime? NewStart { get; set; }
            public DateTime? NewEnd { get; set; }
            public string Status { get; set; } = null!;
            /// <summary>
            /// Status is compared ordinally and case-sensitively with "cancelled". IsMoved requires
            /// a NewStart that differs from OriginalStart, while IsModified is true when either new
            /// value is present, even one equal to the original.
            /// </summary>
            public bool IsDeleted => Status == "cancelled";
            public bool IsMoved => this.NewStart.HasValue && this.NewStart.Value != this.OriginalStart;
            public bool IsModified => this.NewStart.HasValue || this.NewEnd.HasValue;
        }
    }
}
