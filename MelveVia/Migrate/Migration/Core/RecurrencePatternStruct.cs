/*
 * Holds the fields RecurrenceParser reads from a binary recurrence pattern, in read order, as raw
 * values with no conversion.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class RecurrencePatternStruct
    {
        //Recurrence Pattern
        public ushort ReaderVersion;
        public ushort WriterVersion;
        public ushort RecurFrequency;
        public ushort PatternType;
        public ushort CalendarType;
        public uint FirstDateTime;
        public uint Period;
        public uint SlidingFlag;

        // pattern type specific blob
        public PatternTypeSpecificStruct PatternTypeSpecific;

        public uint EndType;
        public uint OccurrenceCount;
        public uint FirstDOW;
        public uint DeletedInstanceCount;
        /// <summary>
        /// Left null when the parser skips the dates because the count is too large;
        /// ModifiedInstanceDates can be null the same way.
        /// </summary>
        public uint[] DeletedInstanceDates;
        public uint ModifiedInstanceCount;
        public uint[] ModifiedInstanceDates;
        public uint StartDate;
        public uint EndDate;
    }
}
