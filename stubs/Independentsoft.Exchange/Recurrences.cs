// Part of the stand-in for Independentsoft.Exchange (an Exchange Web Services client), which no
// registry serves. Expands a recurring appointment's pattern into its occurrences, as the
// Service's local store must when one occurrence is read, changed or deleted by its index.
namespace Independentsoft.Exchange
{
    internal static class Recurrences
    {
        private const int Limit = 5000;

        /// <summary>The index-th (1-based) occurrence of the series, or null past its end.</summary>
        internal static Occurrence Occurrence(Appointment series, int index)
        {
            if (series.Recurrence?.Pattern == null || index < 1)
            {
                return null;
            }
            var range = series.Recurrence.Range;
            var first = range?.StartDate.Date ?? series.StartTime.Date;
            if (first == default)
            {
                first = series.StartTime.Date;
            }
            var duration = series.EndTime - series.StartTime;
            var count = 0;
            foreach (var day in Days(series.Recurrence.Pattern, first).Take(Limit))
            {
                if (range is EndDateRecurrenceRange end && day > end.EndDate.Date)
                {
                    return null;
                }
                if (range is NumberedRecurrenceRange numbered && count >= numbered.OccurrenceCount)
                {
                    return null;
                }
                if (++count == index)
                {
                    var start = day + series.StartTime.TimeOfDay;
                    return new Occurrence { StartTime = start, EndTime = start + duration, OriginalStartTime = start };
                }
            }
            return null;
        }

        private static IEnumerable<DateTime> Days(RecurrencePattern pattern, DateTime first)
        {
            var interval = Math.Max(1, pattern.Interval);
            switch (pattern)
            {
                case WeeklyRecurrencePattern weekly:
                    var weekStart = first.AddDays(-(int)first.DayOfWeek);
                    for (var week = weekStart; ; week = week.AddDays(7 * interval))
                    {
                        for (var d = 0; d < 7; d++)
                        {
                            var day = week.AddDays(d);
                            if (day >= first && Matches(weekly.Days, day))
                            {
                                yield return day;
                            }
                        }
                    }
                case AbsoluteMonthlyRecurrencePattern monthly:
                    for (var month = new DateTime(first.Year, first.Month, 1); ; month = month.AddMonths(interval))
                    {
                        var day = month.AddDays(Math.Min(monthly.DayOfMonth, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
                        if (day >= first)
                        {
                            yield return day;
                        }
                    }
                case RelativeMonthlyRecurrencePattern relativeMonthly:
                    for (var month = new DateTime(first.Year, first.Month, 1); ; month = month.AddMonths(interval))
                    {
                        var day = Relative(month, relativeMonthly.Days, relativeMonthly.DayIndex);
                        if (day >= first)
                        {
                            yield return day;
                        }
                    }
                case AbsoluteYearlyRecurrencePattern yearly:
                    for (var year = first.Year; ; year += interval)
                    {
                        var month = (int)yearly.Month + 1;
                        var day = new DateTime(year, month, Math.Min(yearly.DayOfMonth, DateTime.DaysInMonth(year, month)));
                        if (day >= first)
                        {
                            yield return day;
                        }
                    }
                case RelativeYearlyRecurrencePattern relativeYearly:
                    for (var year = first.Year; ; year += interval)
                    {
                        var day = Relative(new DateTime(year, (int)relativeYearly.Month + 1, 1), relativeYearly.Days, relativeYearly.DayIndex);
                        if (day >= first)
                        {
                            yield return day;
                        }
                    }
                default:
                    for (var day = first; ; day = day.AddDays(interval))
                    {
                        yield return day;
                    }
            }
        }

        private static bool Matches(IList<DayOfWeek> days, DateTime day)
        {
            var weekend = day.DayOfWeek == System.DayOfWeek.Saturday || day.DayOfWeek == System.DayOfWeek.Sunday;
            return days.Any(d => d == DayOfWeek.Day || (d == DayOfWeek.Weekday && !weekend) || (d == DayOfWeek.WeekendDay && weekend) || (int)d == (int)day.DayOfWeek);
        }

        /// <summary>The first, second, third, fourth or last matching day of the month that starts at month.</summary>
        private static DateTime Relative(DateTime month, IList<DayOfWeek> days, DayOfWeekIndex index)
        {
            var matching = Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(d => month.AddDays(d)).Where(d => Matches(days, d)).ToList();
            if (matching.Count == 0)
            {
                return DateTime.MaxValue.Date;
            }
            return index == DayOfWeekIndex.Last ? matching[matching.Count - 1] : matching[Math.Min((int)index, matching.Count - 1)];
        }
    }
}
