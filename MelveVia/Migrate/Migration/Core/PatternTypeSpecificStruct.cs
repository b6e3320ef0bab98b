/*
 * Groups week and month recurrence values as public, mutable fields on a class.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class PatternTypeSpecificStruct
    {
        public byte WeekRecurrencePattern;
        public uint MonthRecurrencePattern;
        public byte MonthNthRecurrencePatternDayOfWeek;
        public uint MonthNthRecurrencePatternN;
    }
}
