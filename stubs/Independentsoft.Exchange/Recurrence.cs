// Stand-in for the recurrence model of Independentsoft.Exchange (an Exchange Web Services client),
// which no registry serves. Written from the calls this product's code makes; the code reads a
// range's StartDate by reflection, so every range has one.
namespace Independentsoft.Exchange
{
    public class Recurrence
    {
        public RecurrencePattern Pattern { get; set; }

        public RecurrenceRange Range { get; set; }
    }

    public class TaskRecurrence
    {
        public TaskRecurrencePattern Pattern { get; set; }

        public RecurrenceRange Range { get; set; }
    }

    public abstract class RecurrencePattern
    {
        public int Interval { get; set; } = 1;

        public override string ToString() => GetType().Name + " (interval " + Interval + ")";
    }

    /// <summary>A pattern a task can recur by.</summary>
    public abstract class TaskRecurrencePattern : RecurrencePattern
    {
    }

    public class DailyRecurrencePattern : TaskRecurrencePattern
    {
    }

    public class WeeklyRecurrencePattern : TaskRecurrencePattern
    {
        public IList<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();
    }

    public class AbsoluteMonthlyRecurrencePattern : TaskRecurrencePattern
    {
        public int DayOfMonth { get; set; }
    }

    public class RelativeMonthlyRecurrencePattern : TaskRecurrencePattern
    {
        public IList<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();

        public DayOfWeekIndex DayIndex { get; set; }
    }

    public class AbsoluteYearlyRecurrencePattern : TaskRecurrencePattern
    {
        public int DayOfMonth { get; set; }

        public Month Month { get; set; }
    }

    public class RelativeYearlyRecurrencePattern : TaskRecurrencePattern
    {
        public IList<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();

        public DayOfWeekIndex DayIndex { get; set; }

        public Month Month { get; set; }
    }

    /// <summary>Repeats a set time after the previous task was completed.</summary>
    public class DailyRegeneratingPattern : TaskRecurrencePattern
    {
    }

    public class WeeklyRegeneratingPattern : TaskRecurrencePattern
    {
    }

    public class MonthlyRegeneratingPattern : TaskRecurrencePattern
    {
    }

    public class YearlyRegeneratingPattern : TaskRecurrencePattern
    {
    }

    public abstract class RecurrenceRange
    {
        protected RecurrenceRange()
        {
        }

        protected RecurrenceRange(DateTime startDate)
        {
            StartDate = startDate;
        }

        public DateTime StartDate { get; set; }

        public override string ToString() => GetType().Name + " from " + StartDate.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
    }

    public class NoEndRecurrenceRange : RecurrenceRange
    {
        public NoEndRecurrenceRange()
        {
        }

        public NoEndRecurrenceRange(DateTime startDate) : base(startDate)
        {
        }
    }

    public class EndDateRecurrenceRange : RecurrenceRange
    {
        public EndDateRecurrenceRange()
        {
        }

        public EndDateRecurrenceRange(DateTime startDate, DateTime endDate) : base(startDate)
        {
            EndDate = endDate;
        }

        public DateTime EndDate { get; set; }
    }

    public class NumberedRecurrenceRange : RecurrenceRange
    {
        public NumberedRecurrenceRange()
        {
        }

        public NumberedRecurrenceRange(DateTime startDate, int occurrenceCount) : base(startDate)
        {
            OccurrenceCount = occurrenceCount;
        }

        public int OccurrenceCount { get; set; }
    }
}
