/*
 * Translates calendar and task recurrence between the Independentsoft Exchange object model and
 * iCalendar text, in both directions. Going out, BuildICalFromRecurrence picks a builder by
 * pattern type. The builders write the rule parts after FREQ (INTERVAL, BYDAY, BYMONTH,
 * BYMONTHDAY). BuildRecurrenceRange writes COUNT or UNTIL, and GetModifiedRange and
 * GetDeletedRange write RDATE/RENDDATE and EXDATE lines for exceptions. Coming in,
 * BuildRecurranceFromICal and BuildRegenrationFromICal take the last RRULE line, split it through
 * ICalHelper, choose builders by FREQ and attach one range from BuildRange to every pattern.
 * BuildRepeatsFromRdate hands the first RDATE value to ICalHelper.GetDateTimes. Every member is
 * static, and the logger is the only shared state.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    /// <summary>
    /// Holds no instance state, so callers use its static members directly and calls do not affect
    /// each other.
    /// </summary>
    public class ExchangeICalHelper
    {
        /// <summary>
        /// Shared by every call: the inbound conversions log each pattern and its range at Debug
        /// level, and deleted-occurrence export logs each EXDATE line at Trace level.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("ExchangeICalHelper");

        /// <summary>
        /// The BYDAY list is compared to this with exact string equality in the relative monthly
        /// and yearly builders, so the days must be in this order with no spaces. A reordered list
        /// such as TU,MO,WE,TH,FR is passed whole to DayOfWeekFromString, which returns Monday. It
        /// is also written verbatim when a Weekday group is exported.
        /// </summary>
        public const string WEEKDAY_PATTERN = "MO,TU,WE,TH,FR";
        /// <summary>
        /// Matched the same way as WEEKDAY_PATTERN, so SU,SA does not count as the weekend group.
        /// The outbound builders write it verbatim for a WeekendDay value.
        /// </summary>
        public const string WEEKEND_PATTERN = "SA,SU";

        /// <summary>
        /// Maps an Exchange day to its two-letter iCalendar code. The group values collapse to a
        /// single day: WeekendDay gives SA, Weekday gives MO, and any unlisted value, such as Day,
        /// also gives MO. The relative monthly and yearly builders handle Day, Weekday and
        /// WeekendDay before they reach this call; the weekly builder passes every value straight
        /// through.
        /// </summary>
        public static string GetICalDay(Independentsoft.Exchange.DayOfWeek day)
        {
            switch (day)
            {
                case Independentsoft.Exchange.DayOfWeek.Sunday:
                    return "SU";
                case Independentsoft.Exchange.DayOfWeek.Monday:
                    return "MO";
                case Independentsoft.Exchange.DayOfWeek.Tuesday:
                    return "TU";
                case Independentsoft.Exchange.DayOfWeek.Wednesday:
                    return "WE";
                case Independentsoft.Exchange.DayOfWeek.Thursday:
                    return "TH";
                case Independentsoft.Exchange.DayOfWeek.Friday:
                    return "FR";
                case Independentsoft.Exchange.DayOfWeek.Saturday:
                    return "SA";
                case Independentsoft.Exchange.DayOfWeek.WeekendDay:
                    return "SA";
                case Independentsoft.Exchange.DayOfWeek.Weekday:
                    return "MO";
                default:
                    return "MO";
            }
        }

        /// <summary>
        /// Returns the month as 1-based text, so March gives "3", and any unlisted value falls back
        /// to "1". The inbound builders go the other way by casting the number minus one, so "3"
        /// becomes (Month)2.
        /// </summary>
        public static string GetICalMonth(Independentsoft.Exchange.Month month)
        {
            switch (month)
            {
                case Independentsoft.Exchange.Month.January:
                    return "1";
                case Independentsoft.Exchange.Month.February:
                    return "2";
                case Independentsoft.Exchange.Month.March:
                    return "3";
                case Independentsoft.Exchange.Month.April:
                    return "4";
                case Independentsoft.Exchange.Month.May:
                    return "5";
                case Independentsoft.Exchange.Month.June:
                    return "6";
                case Independentsoft.Exchange.Month.July:
                    return "7";
                case Independentsoft.Exchange.Month.August:
                    return "8";
                case Independentsoft.Exchange.Month.September:
                    return "9";
                case Independentsoft.Exchange.Month.October:
                    return "10";
                case Independentsoft.Exchange.Month.November:
                    return "11";
                case Independentsoft.Exchange.Month.December:
                    return "12";
                default:
                    return "1";
            }
        }

        /// <summary>
        /// Gives the ordinal that goes next to a BYDAY day code: First to Fourth become 1 to 4 and
        /// Last becomes -1, so a second-Tuesday pattern exports as 2TU. Any other index value falls
        /// back to "1".
        /// </summary>
        public static string GetDayIndex(Independentsoft.Exchange.DayOfWeekIndex index)
        {
            switch (index)
            {
                case Independentsoft.Exchange.DayOfWeekIndex.First:
                    return "1";
                case Independentsoft.Exchange.DayOfWeekIndex.Second:
                    return "2";
                case Independentsoft.Exchange.DayOfWeekIndex.Third:
                    return "3";
                case Independentsoft.Exchange.DayOfWeekIndex.Fourth:
                    return "4";
                case Independentsoft.Exchange.DayOfWeekIndex.Last:
                    return "-1";
                default:
                    return "1";
            }
        }


        /// <summary>
        /// Chooses a builder by the runtime pattern type; daily and daily-regenerating patterns
        /// share BuildDailyRule, and weekly and weekly-regenerating patterns share BuildWeeklyRule.
        /// The returned text never includes FREQ. Whether it ends with a semicolon depends on the
        /// builder: daily output never does, and weekly output does only when days are set.
        /// </summary>
        public static string BuildICalFromRecurrence(Independentsoft.Exchange.RecurrencePattern pattern)
        {
            if (pattern is Independentsoft.Exchange.DailyRecurrencePattern || pattern is Independentsoft.Exchange.DailyRegeneratingPattern)
            {
                return BuildDailyRule(pattern);
            }
            else if (pattern is Independentsoft.Exchange.WeeklyRecurrencePattern || pattern is Independentsoft.Exchange.WeeklyRegeneratingPattern)
            {
                return BuildWeeklyRule(pattern);
            }
            else if (pattern is Independentsoft.Exchange.AbsoluteMonthlyRecurrencePattern)
            {
                return BuildAbsoluteMonthlyRule(pattern);
            }
            else if (pattern is Independentsoft.Exchange.RelativeMonthlyRecurrencePattern)
            {
                return BuildRelativeMonthlyRule(pattern);
            }
            else if (pattern is Independentsoft.Exchange.AbsoluteYearlyRecurrencePattern)
            {
                return BuildAbsoluteYearlyRule(pattern);
            }
            else if (pattern is Independentsoft.Exchange.RelativeYearlyRecurrencePattern)
            {
                return BuildRelativeYearlyRule(pattern);
            }
            else
            {
                // A pattern type not tested above yields null rather than an empty rule.
                return null;
            }
        }

        /// <summary>
        /// Writes BYMONTH, then a BYDAY list if any days are set. Example: Month March, DayIndex
        /// Second, Days {Tuesday} gives "BYMONTH=3;BYDAY=2TU;". With no days the result is only
        /// "BYMONTH=3;".
        /// </summary>
        private static string BuildRelativeYearlyRule(Independentsoft.Exchange.RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            Independentsoft.Exchange.RelativeYearlyRecurrencePattern pattern =
                (Independentsoft.Exchange.RelativeYearlyRecurrencePattern)v;
            sb.Append(string.Format("BYMONTH={0};", GetICalMonth(pattern.Month)));
            if (pattern.Days.Count > 0)
            {
                string seperator = "BYDAY=";
                // All seven day codes, written when the pattern uses the generic Day value.
                string weeks = "SU,MO,TU,WE,TH,FR,SA";
                foreach (var dy in pattern.Days)
                {
                    // A group value writes its whole day list followed by the index, not preceded
                    // by it. Day with First gives BYDAY=SU,MO,TU,WE,TH,FR,SA1. The break stops the
                    // loop, so no later day is written. If ordinary days came before the group
                    // value, the separator is already a comma, so the list is appended to the
                    // existing BYDAY entries.
                    if (dy == Independentsoft.Exchange.DayOfWeek.Day)
                    {
                        sb.Append(seperator);
                        sb.Append(weeks);
                        sb.Append(GetDayIndex(pattern.DayIndex));
                        break;
                    }
                    else if (dy == Independentsoft.Exchange.DayOfWeek.Weekday)
                    {
                        sb.Append(seperator);
                        // Weekday with Last gives BYDAY=MO,TU,WE,TH,FR-1.
                        sb.Append(string.Format("{0}{1}", WEEKDAY_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    else if (dy == Independentsoft.Exchange.DayOfWeek.WeekendDay)
                    {
                        sb.Append(seperator);
                        sb.Append(string.Format("{0}{1}", WEEKEND_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    // Each ordinary day gets the shared index as a prefix, so Days {Monday,
                    // Wednesday} with First gives BYDAY=1MO,1WE. The separator becomes a comma
                    // after the first entry so that BYDAY= is written only once.
                    sb.Append(seperator);
                    sb.Append(GetDayIndex(pattern.DayIndex));
                    sb.Append(GetICalDay(dy));
                    seperator = ",";
                }
                // Ends the BYDAY part. It is written only when at least one day exists, so an
                // empty Days list leaves no dangling semicolon.
                sb.Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Exports the fixed month and day of month. Month July with DayOfMonth 4 gives
        /// "BYMONTH=7;BYMONTHDAY=4;". No INTERVAL is written for yearly rules.
        /// </summary>
        private static string BuildAbsoluteYearlyRule(Independentsoft.Exchange.RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            Independentsoft.Exchange.AbsoluteYearlyRecurrencePattern pattern =
                (Independentsoft.Exchange.AbsoluteYearlyRecurrencePattern)v;
            sb.Append(string.Format("BYMONTH={0};BYMONTHDAY={1};", GetICalMonth(pattern.Month), pattern.DayOfMonth));
            return sb.ToString();
        }

        /// <summary>
        /// Uses the same BYDAY logic as BuildRelativeYearlyRule but starts with INTERVAL instead of
        /// BYMONTH. Interval 2, DayIndex Last, Days {Friday} gives "INTERVAL=2;BYDAY=-1FR;". With
        /// no days the output is "INTERVAL=2;".
        /// </summary>
        private static string BuildRelativeMonthlyRule(Independentsoft.Exchange.RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            Independentsoft.Exchange.RelativeMonthlyRecurrencePattern pattern =
                (Independentsoft.Exchange.RelativeMonthlyRecurrencePattern)v;
            sb.Append(string.Format("INTERVAL={0};", pattern.Interval));
            string seperator = "BYDAY=";
            string weeks = "SU,MO,TU,WE,TH,FR,SA";

            if (pattern.Days.Count > 0)
            {
                foreach (var dy in pattern.Days)
                {
                    // The group branches break out of the loop just as in the yearly builder, so a
                    // group value ends the BYDAY list: WeekendDay with Second gives BYDAY=SA,SU2.
                    if (dy == Independentsoft.Exchange.DayOfWeek.Day)
                    {
                        sb.Append(seperator);
                        sb.Append(weeks);
                        sb.Append(GetDayIndex(pattern.DayIndex));
                        break;
                    }
                    else if (dy == Independentsoft.Exchange.DayOfWeek.Weekday)
                    {
                        sb.Append(seperator);
                        sb.Append(string.Format("{0}{1}", WEEKDAY_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    else if (dy == Independentsoft.Exchange.DayOfWeek.WeekendDay)
                    {
                        sb.Append(seperator);
                        sb.Append(string.Format("{0}{1}", WEEKEND_PATTERN, GetDayIndex(pattern.DayIndex)));
                        break;
                    }
                    // Ordinary days share the pattern's single DayIndex, so Days {Tuesday,
                    // Thursday} with Third gives BYDAY=3TU,3TH.
                    sb.Append(seperator);
                    sb.Append(GetDayIndex(pattern.DayIndex));
                    sb.Append(GetICalDay(dy));
                    seperator = ",";
                }
                sb.Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Exports a fixed day of the month. Interval 1 with DayOfMonth 15 gives
        /// "INTERVAL=1;BYMONTHDAY=15;".
        /// </summary>
        private static string BuildAbsoluteMonthlyRule(Independentsoft.Exchange.RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            Independentsoft.Exchange.AbsoluteMonthlyRecurrencePattern pattern =
                (Independentsoft.Exchange.AbsoluteMonthlyRecurrencePattern)v;
            sb.Append(string.Format("INTERVAL={0};BYMONTHDAY={1};", pattern.Interval, pattern.DayOfMonth));
            return sb.ToString();
        }

        /// <summary>
        /// Here, unlike the other builders, the leading semicolon is part of the first separator,
        /// so nothing follows INTERVAL when no days are set. Interval 2 with {Monday, Thursday}
        /// gives "INTERVAL=2;BYDAY=MO,TH;"; with no days the result is just "INTERVAL=2".
        /// </summary>
        private static string BuildWeeklyRule(Independentsoft.Exchange.RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            Independentsoft.Exchange.WeeklyRecurrencePattern pattern =
                (Independentsoft.Exchange.WeeklyRecurrencePattern)v;
            sb.Append(string.Format("INTERVAL={0}", pattern.Interval));
            string seperator = ";BYDAY=";
            if (pattern.Days.Count > 0)
            {
                foreach (var dy in pattern.Days)
                {
                    sb.Append(seperator);
                    // Group day values are not expanded here; GetICalDay turns each into one day
                    // code.
                    sb.Append(GetICalDay(dy));
                    seperator = ",";
                }
                sb.Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes only the interval, with no trailing semicolon; Interval 3 gives "INTERVAL=3".
        /// </summary>
        private static string BuildDailyRule(Independentsoft.Exchange.RecurrencePattern v)
        {
            StringBuilder sb = new StringBuilder();
            Independentsoft.Exchange.DailyRecurrencePattern pattern =
                (Independentsoft.Exchange.DailyRecurrencePattern)v;
            sb.Append(string.Format("INTERVAL={0}", pattern.Interval));
            return sb.ToString();
        }


        /// <summary>
        /// Splits the text on CR and LF and drops empty lines, so both CRLF and bare LF line
        /// endings work. The first RDATE line wins, whether or not it carries the VALUE=DATE-TIME
        /// parameter. Returns null when no such line exists or its value is empty.
        /// </summary>
        public static List<DateTime> BuildRepeatsFromRdate(string str)
        {
            string[] arr =
                 str.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string datetime = null;
            foreach (var line in arr)
            {
                if (line.StartsWith("RDATE;VALUE=DATE-TIME:") || line.StartsWith("RDATE:"))
                {
                    // Six characters is the length of both "RDATE:" and "RDATE;". The plain form
                    // therefore passes just the value list on, while the parameter form passes
                    // text that still begins with "VALUE=DATE-TIME:".
                    datetime = line.Substring(6);
                    break;
                }
            }

            if (string.IsNullOrEmpty(datetime))
            {
                return null;
            }
            // GetDateTimes takes this by reference. No zone detail is supplied, and whatever it
            // sets is not read afterwards.
            MelveVia.Migrate.Common.TimeZoneDetail zoneInDetail = null;
            return MelveVia.Migrate.Common.ICalHelper.GetDateTimes(datetime, ref zoneInDetail);
        }

        /// <summary>
        /// Turns the RRULE in a block of iCalendar text into Exchange appointment recurrences. The
        /// lines pass through ICalHelper.RemoveRange with the RANGE=THISANDFUTURE marker that
        /// GetDeletedRange writes, and are then scanned from the end, so the last RRULE line wins.
        /// Returns null if there is no RRULE or no FREQ part. An unrecognised FREQ leaves the
        /// pattern list empty and gives an empty list.
        /// </summary>
        public static List<Independentsoft.Exchange.Recurrence> BuildRecurranceFromICal(DateTime startTime, string str)
        {
            string[] arr =
                MelveVia.Migrate.Common.ICalHelper.RemoveRange(
                   str.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), "RANGE=THISANDFUTURE");
            string rrule = null;
            foreach (var line in Enumerable.Reverse(arr))
            {
                if (line.StartsWith("RRULE:"))
                {
                    rrule = line.Substring(6);
                    break;
                }
            }
            if (string.IsNullOrEmpty(rrule))
            {
                return null;
            }

            // Splits the rule on semicolons into name/value parts. Of all the parts, only FREQ is
            // checked with ContainsKey. The builders below test the other parts for null to mean
            // the part is absent.
            var collection = MelveVia.Migrate.Common.ICalHelper.GetRecurrenceParts(rrule,';');
            if (!collection.ContainsKey("FREQ"))
            {
                return null;
            }
            string value = collection["FREQ"];
            string interval = collection["INTERVAL"];
            // When present, BYTIME is used as the shared ordinal for relative monthly and yearly
            // patterns, and it is parsed by DayOfWeekIndexFromString.
            string bytime = collection["BYTIME"];
            string bydays = collection["BYDAY"];
            string bydate = collection["BYMONTHDAY"];
            string bymonth = collection["BYMONTH"];
            string untill = collection["UNTIL"];
            string count = collection["COUNT"];
            List<RecurrencePattern> patterns = new List<RecurrencePattern>();
            switch (value)
            {
                case "DAILY":
                    // Microsoft Exchange Daily 
                    if (bydays != null)
                    {
                        // BYDAY=MO,TU,WE,TH,FR,SA,SU;EXDATE=20150709
                        //see http://msdn.microsoft.com/en-us/library/ee203868.aspx
                        patterns = BuildWeeklyRecurrance(DateTime.MinValue, bydays, "1");
                    }
                    else
                    {
                        // Only a daily rule without BYDAY keeps its INTERVAL. The BYDAY branch
                        // above builds a weekly pattern with interval 1, and DateTime.MinValue is
                        // never used there because bydays is not null.
                        patterns = BuildDailyRecurrance(interval);
                    }
                    break;
                case "WEEKLY":
                    // With no BYDAY, the weekday of startTime becomes the single day of the week.
                    patterns = BuildWeeklyRecurrance(startTime, bydays, interval);
                    break;
                case "MONTHLY":
                    // BYDAY takes precedence over BYMONTHDAY; see BuildMonthlyRecurrance for the
                    // fallback order.
                    patterns = BuildMonthlyRecurrance(startTime, bydays, bydate, bytime, interval);
                    break;
                case "YEARLY":
                    patterns = BuildYearlyRecurrance(startTime, bymonth, bydate, bytime, bydays);
                    break;
                default:
                    break;
            }

            // A single range is built and shared by every returned pattern. For example,
            // BYMONTHDAY=1,15 gives two recurrences that refer to the same range instance.
            RecurrenceRange range = BuildRange(startTime, count, untill);

            List<Recurrence> recurrences = new List<Recurrence>();
            foreach (var pattern in patterns)
            {
                logger.Debug("Pattern type:{0}\r\nDate Time:{1}", pattern.ToString(), range.ToString());

                Recurrence r = new Recurrence();
                r.Pattern = pattern;
                r.Range = range;
                recurrences.Add(r);
            }
            return recurrences;
        }

        /// <summary>
        /// Task counterpart of BuildRecurranceFromICal, with the same line cleanup, last-RRULE
        /// choice and null returns. It reads only FREQ, INTERVAL, UNTIL and COUNT; BYDAY,
        /// BYMONTHDAY and BYMONTH are ignored. Each FREQ maps to one regenerating pattern, and an
        /// unknown FREQ gives an empty list.
        /// </summary>
        public static List<TaskRecurrence> BuildRegenrationFromICal(DateTime startTime, string str)
        {
            string[] arr =
                 MelveVia.Migrate.Common.ICalHelper.RemoveRange(
                    str.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), "RANGE=THISANDFUTURE");
            string rrule = null;
            foreach (var line in Enumerable.Reverse(arr))
            {
                if (line.StartsWith("RRULE:"))
                {
                    rrule = line.Substring(6);
                    break;
                }
            }
            if (string.IsNullOrEmpty(rrule))
            {
                return null;
            }

            var collection = MelveVia.Migrate.Common.ICalHelper.GetRecurrenceParts(rrule,';');
            if (!collection.ContainsKey("FREQ"))
            {
                return null;
            }
            string value = collection["FREQ"];
            string interval = collection["INTERVAL"];
            string untill = collection["UNTIL"];
            string count = collection["COUNT"];


            List<TaskRecurrencePattern> patterns = new List<TaskRecurrencePattern>();
            switch (value)
            {
                case "DAILY":
                    patterns = BuildDailyTaskRecurrance(interval);
                    break;
                case "WEEKLY":
                    patterns = BuildWeeklyTaskRecurrance(interval);
                    break;
                case "MONTHLY":
                    patterns = BuildMonthlyTaskRecurrance(interval);
                    break;
                case "YEARLY":
                    patterns = BuildYearlyTaskRecurrance(interval);
                    break;
                default:
                    break;
            }



            // Regenerating patterns share one range, built the same way as for appointments.
            RecurrenceRange range = BuildRange(startTime, count, untill);

            List<TaskRecurrence> recurrences = new List<TaskRecurrence>();
            foreach (var pattern in patterns)
            {
                logger.Debug("Pattern type:{0}\r\nDate Time:{1}", pattern.ToString(), range.ToString());

                TaskRecurrence r = new TaskRecurrence();
                r.Pattern = pattern;
                r.Range = range;
                recurrences.Add(r);
            }
            return recurrences;
        }

        /// <summary>
        /// Chooses the monthly form: BYDAY gives relative patterns, BYMONTHDAY gives absolute ones,
        /// and with neither the start date's day of month repeats. A series that starts on the 20th
        /// with no BY parts therefore recurs on the 20th.
        /// </summary>
        static List<RecurrencePattern> BuildMonthlyRecurrance(DateTime startTime, string bydays, string bydate,
            string bytime, string interval)
        {
            if (bydays != null)
            {
                return BuildMonthlyRecurranceByDay(bydays, bytime, interval);
            }
            else if (bydate != null)
            {
                return BuildMonthlyRecurranceByDate(bydate, interval);
            }
            return BuildMonthlyRecurranceByDay(startTime, interval);
        }

        /// <summary>
        /// A BYDAY list fixes the days; without it the series repeats on the weekday of startTime.
        /// </summary>
        static List<RecurrencePattern> BuildWeeklyRecurrance(DateTime startTime, string bydays, string interval)
        {
            if (bydays != null)
            {
                return BuildWeeklyRecurrance(bydays, interval);
            }
            return BuildWeeklyRecurrance(startTime, interval);
        }

        /// <summary>
        /// A missing INTERVAL defaults to 1. int.Parse throws FormatException on text that is not a
        /// number, and the exception is not caught here.
        /// </summary>
        static List<TaskRecurrencePattern> BuildDailyTaskRecurrance(string interval)
        {
            DailyRegeneratingPattern pattern = new DailyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new List<TaskRecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Follows the same interval rule as the daily task builder, but weekly. No days are set,
        /// because task regeneration is counted from completion rather than from a weekday list.
        /// </summary>
        static List<TaskRecurrencePattern> BuildWeeklyTaskRecurrance(string interval)
        {
            WeeklyRegeneratingPattern pattern = new WeeklyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new List<TaskRecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Monthly regenerating pattern; its only input is the interval, which defaults to 1.
        /// </summary>
        static List<TaskRecurrencePattern> BuildMonthlyTaskRecurrance(string interval)
        {
            MonthlyRegeneratingPattern pattern = new MonthlyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new List<TaskRecurrencePattern>() { pattern };
        }
        /// <summary>
        /// Yearly regenerating pattern, interval only, defaulting to 1 when INTERVAL is absent.
        /// </summary>
        static List<TaskRecurrencePattern> BuildYearlyTaskRecurrance(string interval)
        {
            YearlyRegeneratingPattern pattern = new YearlyRegeneratingPattern();
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new List<TaskRecurrencePattern>() { pattern };
        }

        /// <summary>
        /// COUNT takes priority over UNTIL, and with neither the range has no end. int.Parse throws
        /// if COUNT is not numeric.
        /// </summary>
        static Independentsoft.Exchange.RecurrenceRange BuildRange(DateTime startTime, string count, string untill)
        {
            Independentsoft.Exchange.RecurrenceRange range;
            if (count != null)
            {
                range = new Independentsoft.Exchange.NumberedRecurrenceRange(startTime, int.Parse(count));
            }
            else if (untill != null)
            {
                try
                {
                    // UNTIL is first parsed as a date with no time (yyyyMMdd) using the invariant
                    // culture.
                    range = new Independentsoft.Exchange.EndDateRecurrenceRange(startTime, System.DateTime.ParseExact(untill, @"yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None));
                }
                catch (Exception)
                {
                    // If the date-only parse throws, UNTIL is parsed again as a date and time with
                    // T and Z as literal characters. If this second parse also fails, its
                    // exception propagates to the caller.
                    range = new Independentsoft.Exchange.EndDateRecurrenceRange(startTime, System.DateTime.ParseExact(untill, @"yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None));
                }
            }
            else
            {
                range = new Independentsoft.Exchange.NoEndRecurrenceRange(startTime);
            }
            return range;
        }

        /// <summary>
        /// Chooses the yearly form. With no BYMONTH, BYMONTHDAY or BYDAY, the start date repeats.
        /// With no BYDAY, absolute patterns are built from BYMONTHDAY per month. With BYDAY but no
        /// BYMONTH, BYDAY is ignored and the start date repeats. Otherwise relative patterns are
        /// built per month.
        /// </summary>
        static List<RecurrencePattern> BuildYearlyRecurrance(DateTime startTime, string bymonth, string bydate,
            string bytime, string bydays)
        {
            if ((string.IsNullOrEmpty(bymonth)) && (string.IsNullOrEmpty(bydate)) && (string.IsNullOrEmpty(bydays)))
            {
                return BuildYearlyRecurranceByDay(startTime);
            }
            else if (string.IsNullOrEmpty(bydays))
            {
                // BYMONTHDAY is passed into the parameter that BuildYearlyRecurranceByDate parses
                // as the day of month.
                return BuildYearlyRecurranceByDate(startTime, bydate, bymonth);
            }
            else if (string.IsNullOrEmpty(bymonth))
            {
                return BuildYearlyRecurranceByDay(startTime);
            }
            else
            {
                List<RecurrencePattern> list = new List<RecurrencePattern>();
                // Builds one relative pattern per BYMONTH entry. A blank or non-numeric entry
                // falls back to the start month, so "3" gives (Month)2.
                foreach (var month in bymonth.Split(','))
                {
                    int mnt = 1;
                    Independentsoft.Exchange.Month mn;
                    if (!string.IsNullOrEmpty(month) && int.TryParse(month, out mnt))
                    {
                        mn = (Independentsoft.Exchange.Month)(mnt - 1);
                    }
                    else
                    {
                        mn = (Independentsoft.Exchange.Month)(startTime.Month - 1);
                    }

                    // With BYTIME, the ordinal comes from BYTIME and BYDAY names the days. The
                    // exact weekday or weekend lists become a group value; any other text goes to
                    // DayOfWeekFromString as one token, so "MO,WE" becomes Monday.
                    if (!string.IsNullOrEmpty(bytime))
                    {
                        var pattern = new Independentsoft.Exchange.RelativeYearlyRecurrencePattern();
                        pattern.DayIndex = DayOfWeekIndexFromString(bytime);
                        pattern.Month = mn;
                        if (bydays.Equals(WEEKDAY_PATTERN))
                        {
                            pattern.Days.Add(Independentsoft.Exchange.DayOfWeek.Weekday);
                        }
                        else if (bydays.Equals(WEEKEND_PATTERN))
                        {
                            pattern.Days.Add(Independentsoft.Exchange.DayOfWeek.WeekendDay);
                        }
                        else
                        {
                            Independentsoft.Exchange.DayOfWeek day = DayOfWeekFromString(bydays);
                            if (!pattern.Days.Contains(day))
                            {
                                pattern.Days.Add(day);
                            }
                        }
                        list.Add(pattern);
                    }
                    else
                    {
                        // Without BYTIME, each BYDAY entry carries its own ordinal and gives its
                        // own pattern. For BYMONTH=3;BYDAY=2SU,-1FR, two patterns are built for
                        // (Month)2: Second Sunday and Last Friday.
                        foreach (string s in bydays.Split(','))
                        {
                            StringBuilder wk, dy;
                            GetByDays(s, out wk, out dy);
                            // When the token has no digits, the index stays at enum value 0.
                            Independentsoft.Exchange.DayOfWeekIndex index =
                                (Independentsoft.Exchange.DayOfWeekIndex)0;
                            if (wk.Length > 0)
                            {
                                index = DayOfWeekIndexFromString(wk.ToString());
                            }
                            var pattern = new Independentsoft.Exchange.RelativeYearlyRecurrencePattern();
                            pattern.DayIndex = index;
                            pattern.Month = mn;
                            if (dy.Length > 0)
                            {
                                Independentsoft.Exchange.DayOfWeek day = DayOfWeekFromString(dy.ToString());
                                if (!pattern.Days.Contains(day))
                                {
                                    pattern.Days.Add(day);
                                }
                            }
                            else
                            {
                                // A token with an ordinal but no day letters falls back to the
                                // start weekday. The cast carries over System.DayOfWeek's
                                // numbering, Sunday 0 to Saturday 6, unchanged.
                                Independentsoft.Exchange.DayOfWeek day = (Independentsoft.Exchange.DayOfWeek)startTime.DayOfWeek;
                                if (!pattern.Days.Contains(day))
                                {
                                    pattern.Days.Add(day);
                                }
                            }

                            list.Add(pattern);
                        }
                    }
                }
                return list;
            }
        }


        /// <summary>
        /// Splits one BYDAY token by character class: digits and '-' go to weeks and everything
        /// else goes to days, so "-1FR" gives "-1" and "FR". Characters are routed one at a time,
        /// so their order within the token does not matter.
        /// </summary>
        static void GetByDays(string bydays, out StringBuilder weeks, out StringBuilder days)
        {
            weeks = new StringBuilder();
            days = new StringBuilder();
            string input = bydays;
            foreach (char c in input)
            {
                if (char.IsDigit(c) || c.Equals('-'))
                {
                    weeks.Append(c);
                }
                else
                {
                    days.Append(c);
                }
            }
        }

        /// <summary>
        /// Builds an absolute yearly pattern from the start date alone. A start on the 14th of the
        /// second month gives DayOfMonth 14 and Month (Month)1.
        /// </summary>
        static List<RecurrencePattern> BuildYearlyRecurranceByDay(DateTime startTime)
        {
            var pattern = new Independentsoft.Exchange.AbsoluteYearlyRecurrencePattern();
            pattern.DayOfMonth = startTime.Day;
            pattern.Month = (Independentsoft.Exchange.Month)(startTime.Month - 1);

            return new List<RecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Builds one absolute pattern per BYMONTH entry, all with the same day. The day text is
        /// parsed as a single number, so a list such as "1,15" fails TryParse and falls back to the
        /// start day, as does an empty value. A blank or non-numeric month falls back to the start
        /// month.
        /// </summary>
        static List<RecurrencePattern> BuildYearlyRecurranceByDate(DateTime startTime, string bydays,
            string bymonth)
        {
            List<RecurrencePattern> list = new List<RecurrencePattern>();
            foreach (var month in bymonth.Split(','))
            {
                var pattern = new Independentsoft.Exchange.AbsoluteYearlyRecurrencePattern();
                int mnt = 1;
                if (!string.IsNullOrEmpty(month) && int.TryParse(month, out mnt))
                {
                    pattern.Month = (Independentsoft.Exchange.Month)(mnt - 1);
                }
                else
                {
                    pattern.Month = (Independentsoft.Exchange.Month)(startTime.Month - 1);
                }
                int day = 1;
                if (!string.IsNullOrEmpty(bydays) && int.TryParse(bydays, out day))
                {
                    pattern.DayOfMonth = day;
                }
                else
                {
                    pattern.DayOfMonth = startTime.Day;
                }
                list.Add(pattern);
            }
            return list;
        }

        /// <summary>
        /// Builds a daily pattern with the rule's interval, or 1 when INTERVAL is absent.
        /// </summary>
        static List<RecurrencePattern> BuildDailyRecurrance(string interval)
        {
            DailyRecurrencePattern pattern = new DailyRecurrencePattern();
            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new List<RecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Used when a WEEKLY rule has no BYDAY: the single day is the weekday of startTime, cast
        /// from System.DayOfWeek without any change to the number.
        /// </summary>
        static List<RecurrencePattern> BuildWeeklyRecurrance(DateTime startTime, string interval)
        {
            WeeklyRecurrencePattern pattern = new WeeklyRecurrencePattern();
            pattern.Days.Add((Independentsoft.Exchange.DayOfWeek)startTime.DayOfWeek);

            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new List<RecurrencePattern>() { pattern };
        }


        /// <summary>
        /// Each entry must be a bare uppercase two-letter code. Anything else, including an ordinal
        /// form like "1MO", is read as Monday by DayOfWeekFromString. Duplicate days are dropped,
        /// so MO,MO,TU gives Monday and Tuesday.
        /// </summary>
        static List<RecurrencePattern> BuildWeeklyRecurrance(string bydays, string interval)
        {
            string[] bydayItems = bydays.Split(',');

            WeeklyRecurrencePattern pattern = new WeeklyRecurrencePattern();
            foreach (string s in bydayItems)
            {
                Independentsoft.Exchange.DayOfWeek day = DayOfWeekFromString(s);
                if (!pattern.Days.Contains(day))
                {
                    pattern.Days.Add(day);
                }
            }

            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            return new List<RecurrencePattern>() { pattern };
        }

        /// <summary>
        /// Builds one absolute monthly pattern per BYMONTHDAY entry, all with the same interval;
        /// "1,15" gives two patterns. int.Parse throws on an entry that is empty or not a number.
        /// </summary>
        static List<RecurrencePattern> BuildMonthlyRecurranceByDate(string bydays, string interval)
        {
            List<RecurrencePattern> list = new List<RecurrencePattern>();
            var days = bydays.Split(',');
            foreach (var d in bydays.Split(','))
            {
                var pattern = new Independentsoft.Exchange.AbsoluteMonthlyRecurrencePattern();
                if (days.Length > 0)
                {
                    int day = int.Parse(d);
                    // A negative day counting from the month end is shifted by 32, so -1 becomes
                    // 31 and -5 becomes 27.
                    if (day < 0)
                    { // -1 to -31 to match -1 to 31
                        day = 32 + day;
                    }
                    pattern.DayOfMonth = day;
                }

                if (interval != null)
                {
                    pattern.Interval = int.Parse(interval);
                }
                else
                {
                    pattern.Interval = 1;
                }
                list.Add(pattern);
            }
            return list;
        }

        /// <summary>
        /// Used when a MONTHLY rule has neither BYDAY nor BYMONTHDAY: the start date's day of month
        /// repeats every interval months.
        /// </summary>
        static List<RecurrencePattern> BuildMonthlyRecurranceByDay(DateTime startTime,
            string interval)
        {
            List<RecurrencePattern> list = new List<RecurrencePattern>();
            var pattern = new Independentsoft.Exchange.AbsoluteMonthlyRecurrencePattern();
            pattern.DayOfMonth = startTime.Day;

            if (interval != null)
            {
                pattern.Interval = int.Parse(interval);
            }
            else
            {
                pattern.Interval = 1;
            }
            list.Add(pattern);
            return list;
        }

        /// <summary>
        /// Mirrors the relative branch of BuildYearlyRecurrance without the month. With BYTIME, one
        /// pattern covers the whole BYDAY text. Without it, each token gives a pattern:
        /// BYDAY=1MO,3MO gives First Monday and Third Monday. A token with no day letters leaves
        /// Days empty here instead of falling back to a start weekday.
        /// </summary>
        static List<RecurrencePattern> BuildMonthlyRecurranceByDay(string bydays, string bytime,
            string interval)
        {
            List<RecurrencePattern> list = new List<RecurrencePattern>();
            string[] bydayItems = bydays.Split(',');

            if (!string.IsNullOrEmpty(bytime))
            {
                var pattern = new Independentsoft.Exchange.RelativeMonthlyRecurrencePattern();
                pattern.DayIndex = DayOfWeekIndexFromString(bytime);
                if (interval != null)
                {
                    pattern.Interval = int.Parse(interval);
                }
                else
                {
                    pattern.Interval = 1;
                }

                if (bydays.Equals(WEEKDAY_PATTERN))
                {
                    pattern.Days.Add(Independentsoft.Exchange.DayOfWeek.Weekday);
                }
                else if (bydays.Equals(WEEKEND_PATTERN))
                {
                    pattern.Days.Add(Independentsoft.Exchange.DayOfWeek.WeekendDay);
                }
                else
                {
                    Independentsoft.Exchange.DayOfWeek day = DayOfWeekFromString(bydays);
                    if (!pattern.Days.Contains(day))
                    {
                        pattern.Days.Add(day);
                    }
                }
                list.Add(pattern);
            }
            else
            {
                foreach (string s in bydayItems)
                {
                    StringBuilder wk, dy;
                    GetByDays(s, out wk, out dy);
                    Independentsoft.Exchange.DayOfWeekIndex index =
                        (Independentsoft.Exchange.DayOfWeekIndex)0;
                    if (wk.Length > 0)
                    {
                        index = DayOfWeekIndexFromString(wk.ToString());
                    }
                    var pattern = new Independentsoft.Exchange.RelativeMonthlyRecurrencePattern();
                    pattern.DayIndex = index;
                    if (dy.Length > 0)
                    {
                        Independentsoft.Exchange.DayOfWeek day = DayOfWeekFromString(dy.ToString());
                        if (!pattern.Days.Contains(day))
                        {
                            pattern.Days.Add(day);
                        }
                    }

                    if (interval != null)
                    {
                        pattern.Interval = int.Parse(interval);
                    }
                    else
                    {
                        pattern.Interval = 1;
                    }
                    list.Add(pattern);
                }
            }

            return list;
        }

        /// <summary>
        /// Single digits 1 to 4 map to First to Fourth, and "-1" maps to Last. The two-character
        /// values "12", "13" and "14" map to Third, Second and First. Null and any other text, such
        /// as "5" or "-2", return enum value 0.
        /// </summary>
        static Independentsoft.Exchange.DayOfWeekIndex DayOfWeekIndexFromString(string input)
        {
            Independentsoft.Exchange.DayOfWeekIndex index =
                (Independentsoft.Exchange.DayOfWeekIndex)0;
            if (input != null)
            {
                switch (input.Length)
                {
                    case 1:
                        // Digits other than 1 to 4 match no case here and leave index at its
                        // default.
                        switch (input[0])
                        {
                            case '1':
                                index = Independentsoft.Exchange.DayOfWeekIndex.First;
                                break;
                            case '2':
                                index = Independentsoft.Exchange.DayOfWeekIndex.Second;
                                break;
                            case '3':
                                index = Independentsoft.Exchange.DayOfWeekIndex.Third;
                                break;
                            case '4':
                                index = Independentsoft.Exchange.DayOfWeekIndex.Fourth;
                                break;
                        }
                        break;
                    case 2:
                        // The switch on the second character only narrows the choice; the
                        // full-string comparison is what makes "-1" differ from "11" or "21".
                        switch (input[1])
                        {
                            case '1':
                                if (input == "-1")
                                {
                                    index = Independentsoft.Exchange.DayOfWeekIndex.Last;
                                }
                                break;
                            case '2':
                                if (input == "12")
                                {
                                    index = Independentsoft.Exchange.DayOfWeekIndex.Third;
                                }
                                break;
                            case '3':
                                if (input == "13")
                                {
                                    index = Independentsoft.Exchange.DayOfWeekIndex.Second;
                                }
                                break;
                            case '4':
                                if (input == "14")
                                {
                                    index = Independentsoft.Exchange.DayOfWeekIndex.First;
                                }
                                break;
                        }
                        break;
                }
            }
            return index;
        }

        /// <summary>
        /// Accepts only exact uppercase two-letter codes. It switches on the second letter and then
        /// compares the whole string, which is why SU and TU share a branch. Lowercase, longer,
        /// shorter, unknown or null input returns Monday.
        /// </summary>
        static Independentsoft.Exchange.DayOfWeek DayOfWeekFromString(string input)
        {
            if (input != null)
            {
                switch (input.Length)
                {
                    case 2:
                        switch (input[1])
                        {
                            case 'U':
                                if (input == "SU")
                                {
                                    return Independentsoft.Exchange.DayOfWeek.Sunday;
                                }
                                if (input == "TU")
                                {
                                    return Independentsoft.Exchange.DayOfWeek.Tuesday;
                                }
                                break;
                            case 'O':
                                if (input == "MO")
                                {
                                    return Independentsoft.Exchange.DayOfWeek.Monday;
                                }
                                break;
                            case 'E':
                                if (input == "WE")
                                {
                                    return Independentsoft.Exchange.DayOfWeek.Wednesday;
                                }
                                break;
                            case 'H':
                                if (input == "TH")
                                {
                                    return Independentsoft.Exchange.DayOfWeek.Thursday;
                                }
                                break;
                            case 'R':
                                if (input == "FR")
                                {
                                    return Independentsoft.Exchange.DayOfWeek.Friday;
                                }
                                break;
                            case 'A':
                                if (input == "SA")
                                {
                                    return Independentsoft.Exchange.DayOfWeek.Saturday;
                                }
                                break;
                        }
                        break;
                }
            }
            return Independentsoft.Exchange.DayOfWeek.Monday;
        }


        /// <summary>
        /// Returns "COUNT=n" or "UNTIL=...", with no surrounding semicolons. A null range, and any
        /// range type other than numbered or end-date, such as a no-end range, gives an empty
        /// string.
        /// </summary>
        public static string BuildRecurrenceRange(Independentsoft.Exchange.RecurrenceRange range, Configuration configuration, DateTime startTime, bool allDay, TimeZoneInfo seriesTimeZone)
        {
            StringBuilder sb = new StringBuilder();
            if (range != null)
            {
                if (range is Independentsoft.Exchange.NumberedRecurrenceRange)
                {
                    Independentsoft.Exchange.NumberedRecurrenceRange count =
                        (Independentsoft.Exchange.NumberedRecurrenceRange)range;
                    sb.Append(string.Format("COUNT={0}", count.OccurrenceCount));
                }
                else if (range is Independentsoft.Exchange.EndDateRecurrenceRange)
                {
                    Independentsoft.Exchange.EndDateRecurrenceRange date =
                        (Independentsoft.Exchange.EndDateRecurrenceRange)range;
                    if (allDay)
                    {
                        DateTime allDayEndDate = date.EndDate;
                        // An all-day end date with Unspecified kind is formatted as a date as is,
                        // with no time-zone shift.
                        if (allDayEndDate.Kind == DateTimeKind.Unspecified)
                        {
                            sb.Append(string.Format("UNTIL={0}", ICalHelper.GetZDate(allDayEndDate)));
                        }
                        else if (seriesTimeZone != null)
                        {
                            // With a series time zone, the all-day end is first normalised against
                            // that zone and then written as a date.
                            sb.Append(string.Format("UNTIL={0}", ICalHelper.GetZDate(ICalHelper.NormaliseAllDayExceptionInstant(allDayEndDate, seriesTimeZone))));
                        }
                        else
                        {
                            // With no series zone, the end is converted to UTC and pushed to
                            // 23:59:59 later, so an end of 00:00 UTC becomes 23:59:59 the same
                            // day. That keeps occurrences later on the last day before UNTIL.
                            sb.Append(string.Format("UNTIL={0}", ICalHelper.GetZTime(date.EndDate.ToUniversalTime().AddHours(23).AddMinutes(59).AddSeconds(59))));
                        }
                    }
                    else
                    {
                        // Timed series always take this path: the end is converted to UTC and
                        // 23:59:59 is added before it is written as a UTC date-time.
                        sb.Append(string.Format("UNTIL={0}", ICalHelper.GetZTime(date.EndDate.ToUniversalTime().AddHours(23).AddMinutes(59).AddSeconds(59))));
                    }
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes an RDATE line with the new start and an RENDDATE line with the new end per
        /// modified occurrence, each ending with a newline; ICalHelper.GetExceptionDates reads them
        /// back as extra instances and their ends. No modifications give an empty string.
        /// </summary>
        public static string GetModifiedRange(Appointment appointment, TimeZoneInfo seriesTimeZone)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in appointment.ModifiedOccurrences)
            {
                // Both the start and the end go through the same all-day normalisation with the
                // series zone as deleted occurrences, so the two lines stay aligned with the
                // EXDATE values.
                sb.AppendLine("RDATE;VALUE=DATE-TIME:" + ICalHelper.GetZTime(ICalHelper.NormaliseAllDayExceptionInstant(item.StartTime, seriesTimeZone)));
                sb.AppendLine("RENDDATE:" + ICalHelper.GetZTime(ICalHelper.NormaliseAllDayExceptionInstant(item.EndTime, seriesTimeZone)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one EXDATE line per deleted occurrence, keyed by its normalised start in UTC.
        /// Each line reads "EXDATE;TZID=" followed directly by that time, then
        /// ";RANGE=THISANDFUTURE". The inbound builders pass the same marker to
        /// ICalHelper.RemoveRange. With no deleted occurrences the result is an empty string.
        /// </summary>
        public static string GetDeletedRange(Appointment appointment, TimeZoneInfo seriesTimeZone)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in appointment.DeletedOccurrences)
            {
                string date = ICalHelper.GetZTime(ICalHelper.NormaliseAllDayExceptionInstant(item.StartTime, seriesTimeZone));
                string range = "RANGE=THISANDFUTURE";
                sb.Append("EXDATE;TZID=");
                // The interpolated string is already complete before AppendFormat receives it.
                sb.AppendFormat($"{date};{range}");
                sb.AppendLine();
                logger.Trace("EXDATE;TZID={0};{1}", date, range);
            }
            return sb.ToString();
        }
    }
}
