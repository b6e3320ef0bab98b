/*
 * Turns a RecurrencePatternStruct into iCalendar text in three parts: a start/end block from
 * ICalHelper, an RRULE line and an optional EXDATE line. The frequency part of the RRULE is chosen
 * by pattern type and its end part by end type. Every date held in the pattern is a count of
 * minutes since 1601, and GetInternalTime converts it. Weekly and nth-day rules share
 * AddValuesByWeek to turn a day bitmask into BYDAY codes. The class holds only constants, so one
 * instance can build any number of strings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public class ExchangeWebDavICalHelper
    {
        /// <summary>
        /// Pattern type codes matched by the first switch in BuildICalRecurrence. Code 4 shares the
        /// branch of code 2.
        /// </summary>
        private const int DailyRecur = 0;
        private const int WeeklyRecur = 1;
        private const int MonthlyByNRecur = 2;
        private const int MonthlyNthRecur = 3;
        private const int YearlyByNRecur = 4;
        /// <summary>
        /// End type codes. Any other EndType falls to the default case, which closes the RRULE line
        /// with no UNTIL or COUNT part.
        /// </summary>
        private const int EndDateRecur = 8225;
        private const int EndAfterNRecur = 8226;
        /// <summary>
        /// RecurFrequency value that turns the monthly branches into their yearly forms.
        /// </summary>
        private const int YearlyFrequency = 8205;
        /// <summary>
        /// Daily periods are stored in minutes, so BuildDaily divides by this value. A Period of
        /// 2880 gives an interval of 2, and because the division is on integers, 2000 gives 1.
        /// </summary>
        private const uint MinutesPerDay = 1440;
        /// <summary>
        /// Nth value written as IcsConstants.IcalLast instead of as a number.
        /// </summary>
        private const uint LastNth = 5;

        public ExchangeWebDavICalHelper()
        {
        }

        /// <summary>
        /// Appends the start/end block, then the RRULE, then EXDATE, in that order. Tasks take both
        /// start and end from the pattern's StartDate. Events use the item's own StartDate and
        /// EndDate with the AllDay flag passed through. When generateExDates is false, no EXDATE is
        /// written even if instances were deleted.
        /// </summary>
        public string BuildICalRecurrence(InternalRepeatingItem item, RecurrencePatternStruct rpPattern, bool isTask, bool generateExDates = true)
        {
            StringBuilder recurrenceString = new StringBuilder();

            if (isTask)
            {
                recurrenceString.Append(ICalHelper.BuildICalStartEnd(GetInternalTime(rpPattern.StartDate), GetInternalTime(rpPattern.StartDate), isTask, null));
            }
            else if (item.AllDay)
            {
                recurrenceString.Append(ICalHelper.BuildICalStartEnd(item.StartDate, item.EndDate, true, null));
            }
            else
            {
                recurrenceString.Append(ICalHelper.BuildICalStartEnd(item.StartDate, item.EndDate, false, null));
            }

            recurrenceString.Append("RRULE:");

            // A PatternType outside 0 to 4 matches no case, so "RRULE:" is followed directly by
            // the end part.
            switch (rpPattern.PatternType)
            {
                case DailyRecur:
                    recurrenceString.Append(BuildDaily(rpPattern));
                    break;
                case WeeklyRecur:
                    recurrenceString.Append(BuildWeekly(rpPattern));
                    break;
                case MonthlyByNRecur:
                case YearlyByNRecur:
                    // Both by-number pattern types choose yearly or monthly only from
                    // RecurFrequency, not from which of the two codes was given.
                    if (rpPattern.RecurFrequency == YearlyFrequency)
                    {
                        recurrenceString.Append(BuildYearly(rpPattern));
                    }
                    else
                    {
                        recurrenceString.Append(BuildMonthly(rpPattern));
                    }

                    break;
                case MonthlyNthRecur:
                    if (rpPattern.RecurFrequency == YearlyFrequency)
                    {
                        recurrenceString.Append(BuildYearlyNth(rpPattern));
                    }
                    else
                    {
                        recurrenceString.Append(BuildMonthlyNth(rpPattern));
                    }

                    break;
            }

            switch (rpPattern.EndType)
            {
                case EndDateRecur:
                    // UNTIL uses the pattern's EndDate, converted from minutes since 1601 and
                    // formatted by ICalHelper.GetZTime.
                    recurrenceString.AppendWindowsEndOfLine(string.Format(IcsConstants.RRuleUntil, BuildICalEndDate(rpPattern.EndDate)));
                    break;
                case EndAfterNRecur:
                    recurrenceString.AppendWindowsEndOfLine(string.Format(IcsConstants.RRuleCount, rpPattern.OccurrenceCount));
                    break;
                default:
                    recurrenceString.AppendWindowsEndOfLine();
                    break;
            }

            if (generateExDates && rpPattern.DeletedInstanceCount > 0)
            {
                recurrenceString.Append("EXDATE:");
                // separator starts empty so the first date has no leading comma. Each later date
                // is preceded by one.
                string separator = string.Empty;
                // We need to generate all of the EXDATES for the deleted instances. Depends on
                // if the item is AllDay or not, we only need to take the StartTime component of the Date
                foreach (uint deletedInstanceDate in rpPattern.DeletedInstanceDates)
                {
                    recurrenceString.Append(separator);
                    // EXDATE values must have the same time as the repeating item to which it's related. We get the
                    // time from the repeating item and append it to the date of the EXDATE item.
                    if (item.AllDay)
                    {
                        DateTime exDate = GetInternalTime(deletedInstanceDate);
                        // Keeps only the date part of the deleted instance and adds the item's
                        // start hour and minute. For example, a 09:30 start adds 570 minutes to
                        // midnight of that day.
                        var exDateWithTime = exDate.Date.AddMinutes(item.StartDate.Hour * 60 + item.StartDate.Minute);
                        recurrenceString.Append(ICalHelper.GetZTime(exDateWithTime));
                    }
                    else
                    {
                        // We need to combine the Date part from the the deleted instance date with the Time part of the
                        // start date of the item.
                        DateTime exDate = GetInternalTime(deletedInstanceDate);
                        var exDateWithTime = exDate.Date.AddMinutes(item.StartDate.Hour * 60 + item.StartDate.Minute);
                        recurrenceString.Append(ICalHelper.GetZTime(exDateWithTime));
                    }

                    separator = ",";
                }

                recurrenceString.AppendWindowsEndOfLine();
            }

            return recurrenceString.ToString();
        }

        private string BuildDaily(RecurrencePatternStruct rpPattern)
        {
            return string.Format(IcsConstants.FreqDaily, rpPattern.Period / MinutesPerDay);
        }

        private string BuildWeekly(RecurrencePatternStruct rpPattern)
        {
            StringBuilder ret = new StringBuilder();
            // The weekly part is the frequency text, then the BYDAY list from the weekly bitmask,
            // then a closing semicolon.
            ret.Append(string.Format(IcsConstants.FreqWeekly, rpPattern.Period));
            AddValuesByWeek(rpPattern.PatternTypeSpecific.WeekRecurrencePattern, ret);
            ret.Append(';');

            return ret.ToString();
        }

        private string BuildMonthlyNth(RecurrencePatternStruct rpPattern)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(string.Format(IcsConstants.FreqMonthly, rpPattern.Period));
            AddValuesByWeek(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternDayOfWeek, ret);
            // The week ordinal follows the BYDAY list and passes through GetNth, so the value 5
            // becomes the last-week marker.
            ret.Append(string.Format(IcsConstants.FreqByDayNth, GetNth(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternN)));

            return ret.ToString();
        }

        private string BuildYearlyNth(RecurrencePatternStruct rpPattern)
        {
            StringBuilder ret = new StringBuilder();
            // Yearly nth rules take their month from the pattern's start date, not from a stored
            // month field.
            DateTime st = GetInternalTime(rpPattern.StartDate);
            ret.Append(string.Format(IcsConstants.FreqYearlyNth, st.Month));
            AddValuesByWeek(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternDayOfWeek, ret);
            ret.Append(string.Format(IcsConstants.FreqByDayNth, GetNth(rpPattern.PatternTypeSpecific.MonthNthRecurrencePatternN)));

            return ret.ToString();
        }

        private string GetNth(uint nth)
        {
            if (nth == LastNth)
            {
                return IcsConstants.IcalLast;
            }

            return nth.ToString();
        }

        private string BuildYearly(RecurrencePatternStruct rpPattern)
        {
            DateTime st = GetInternalTime(rpPattern.StartDate);
            // The month also comes from StartDate, and MonthRecurrencePattern fills the second
            // placeholder.
            return string.Format(IcsConstants.FreqYearly, st.Month, rpPattern.PatternTypeSpecific.MonthRecurrencePattern);
        }

        private string BuildMonthly(RecurrencePatternStruct rpPattern)
        {
            // Unlike BuildYearly, the monthly form uses Period as the interval in place of a
            // month.
            return string.Format(IcsConstants.FreqMonthlyNth, rpPattern.Period, rpPattern.PatternTypeSpecific.MonthRecurrencePattern);
        }

        /// <summary>
        /// Bit 0x01 is Sunday, 0x02 Monday up to 0x40 for Saturday (RecurrenceParser's ptnWeek
        /// values); the first match writes the BYDAY prefix and later matches are comma separated.
        /// </summary>
        private static void AddValuesByWeek(byte dayOfWeek, StringBuilder recurrenceString)
        {
            // Days are checked Monday first and Sunday last, so a mask of 0x03 appends IcsMonday
            // and then IcsSunday after the FreqByDay prefix. A zero mask appends nothing, not even
            // the prefix.
            string separator = IcsConstants.FreqByDay;
            if ((dayOfWeek & 0x02) != 0)
            {
                recurrenceString.Append(separator);
                recurrenceString.Append(IcsConstants.IcsMonday);
                separator = ",";
            }

            if ((dayOfWeek & 0x04) != 0)
            {
                recurrenceString.Append(separator);
                recurrenceString.Append(IcsConstants.IcsTuesday);
                separator = ",";
            }

            if ((dayOfWeek & 0x08) != 0)
            {
                recurrenceString.Append(separator);
                recurrenceString.Append(IcsConstants.IcsWednesday);
                separator = ",";
            }

            if ((dayOfWeek & 0x10) != 0)
            {
                recurrenceString.Append(separator);
                recurrenceString.Append(IcsConstants.IcsThursday);
                separator = ",";
            }

            if ((dayOfWeek & 0x20) != 0)
            {
                recurrenceString.Append(separator);
                recurrenceString.Append(IcsConstants.IcsFriday);
                separator = ",";
            }

            if ((dayOfWeek & 0x40) != 0)
            {
                recurrenceString.Append(separator);
                recurrenceString.Append(IcsConstants.IcsSaturday);
                separator = ",";
            }

            if ((dayOfWeek & 0x01) != 0)
            {
                recurrenceString.Append(separator);
                recurrenceString.Append(IcsConstants.IcsSunday);
            }
        }

        private DateTime GetInternalTime(uint internalTime)
        {
            // Internal times are minutes counted from the start of 1601. A value of 1440 lands
            // exactly one day after that point.
            var rawTime = new DateTime(1601, 1, 1);
            return rawTime.AddMinutes(internalTime);
        }

        private string BuildICalEndDate(uint value)
        {
            return ICalHelper.GetZTime(GetInternalTime(value));
        }
    }
}
