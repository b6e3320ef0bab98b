using System.IO;

/// <summary>
///	The recurrence parser class is responsible for parsing the binary recurrence format 
///	specified in MS-OXOCAL and MS-OXOCNTC and returning a friendly structure that can 
///	be used to perform format transformations or do basic programmatic analysis. 
///	<see cref="Binary Reminders Blob Structure Parser"/>
/// </summary>
namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Reads a little-endian recurrence blob field by field, in the exact order the fields appear.
    /// </summary>
    public class RecurrenceParser
    {
        // generic value
        public const ushort rptDay = 0x0000;

        // appointement recurrence types
        public const ushort rptWeek = 0x0001;
        public const ushort rptMonth = 0x0002;
        public const ushort rptMonthNth = 0x0003;
        public const ushort rptMonthEnd = 0x0004;
        public const ushort rptHjMonth = 0x000A;
        public const ushort rptHjMonthNth = 0x000B;
        public const ushort rptHjMonthEnd = 0x000C;

        // recurrence frequency
        public const ushort rcfDaily = 0x200A;
        public const ushort rcfWeekly = 0x200B;
        public const ushort rcfMonthly = 0x200C;
        public const ushort rcfYearly = 0x200D;

        // calendar type
        public const ushort calDefault = 0x0000;
        public const ushort calGregorian = 0x0001;
        public const ushort calGregorianUS = 0x0002;

        // recurrence ending
        public const uint etDate = 0x2021;
        public const uint etAfterN = 0x2022;
        public const uint etNever = 0x2023;
        /// <summary>
        /// This is a separate sentinel value from etNever, and it has seven F digits.
        /// </summary>
        public const uint etNeverAlt = 0xFFFFFFF;

        // first days of the week
        public const uint fdowSunday = 0x00000000;
        public const uint fdowMonday = 0x00000001;
        public const uint fdowTuesday = 0x00000002;
        public const uint fdowWednesday = 0x00000003;
        public const uint fdowThursday = 0x00000004;
        public const uint fdowFriday = 0x00000005;
        public const uint fdowSaturday = 0x00000006;

        // monthly indicator values for every n month
        public const ulong ptnMonthNFirst = 0x00000001;
        public const ulong ptnMonthNSecond = 0x00000002;
        public const ulong ptnMonthNThird = 0x00000003;
        public const ulong ptnMonthNFourth = 0x00000004;
        public const ulong ptnMonthNLast = 0x00000005;

        // day of the week binary values
        public const byte ptnWeekSunday = 0x01;
        public const byte ptnWeekMonday = 0x02;
        public const byte ptnWeekTuesday = 0x04;
        public const byte ptnWeekWednesday = 0x08;
        public const byte ptnWeekThursday = 0x10;
        public const byte ptnWeekFriday = 0x20;
        public const byte ptnWeekSaturday = 0x40;

        // default value for appointments that are not marked to end
        public const uint endDtNone = 0x5ae980df;

        /// <summary>
        /// Of these limits, only _MaxEntriesSmall is used by the parsing code.
        /// </summary>
        public const int _MaxBytes = 65535;
        public const int _MaxDepth = 50;
        public const int _MaxEID = 500;

        public const int _MaxEntriesSmall = 500;
        public const int _MaxEntriesLarge = 1000;
        public const int _MaxEntriesExtraLarge = 1500;
        public const int _MaxEntriesEnormous = 10000;

        public RecurrenceParser()
        {
        }

        /// <summary>
        /// Parses the raw recurrence pattern into a friendly RecurrencePattern struct object with
        /// normalized data values.
        /// </summary>
        /// <param name="buffer">Time Reminders Recurrence Pattern buffer from the Private Information Store 0x8216</param>
        /// <returns>RecurrencePattern struct object</returns>
        public AppointmentRecurrencePatternStruct ParseAppointmentRecurrencePattern(byte[] buffer) {
            // If the buffer is short, the reader throws EndOfStreamException.
            MemoryStream memStream = new MemoryStream(buffer);
            using BinaryReader binReader = new BinaryReader(memStream);

            AppointmentRecurrencePatternStruct aprs = new AppointmentRecurrencePatternStruct();
            // The version and offset fields follow the embedded recurrence pattern, so the pattern
            // has to be read first.
            aprs.RecurrencePattern = ParsePattern(binReader);
            aprs.ReaderVersion2 = binReader.ReadUInt32();
            aprs.WriterVersion2 = binReader.ReadUInt32();
            aprs.StartTimeOffset = binReader.ReadUInt32();
            aprs.EndTimeOffset = binReader.ReadUInt32();

            return aprs;
        }

        /// <summary>
        /// Parses the raw recurrence pattern into a friendly RecurrencePattern struct object with
        /// normalized data values.
        /// </summary>
        /// <param name="buffer">Time Reminders Recurrence Pattern buffer from the Private Information Store 0x8216</param>
        /// <returns>RecurrencePattern struct object</returns>
        public RecurrencePatternStruct ParseRecurrence(byte[] buffer)
        {
            using BinaryReader binReader = new BinaryReader(new MemoryStream(buffer));
            return ParsePattern(binReader);
        }

        private RecurrencePatternStruct ParsePattern(BinaryReader binReader)
        {
            RecurrencePatternStruct recurrencePattern = new RecurrencePatternStruct();

            recurrencePattern.ReaderVersion = binReader.ReadUInt16();
            recurrencePattern.WriterVersion = binReader.ReadUInt16();
            recurrencePattern.RecurFrequency = binReader.ReadUInt16();
            recurrencePattern.PatternType = binReader.ReadUInt16();
            recurrencePattern.CalendarType = binReader.ReadUInt16();
            recurrencePattern.FirstDateTime = binReader.ReadUInt32();
            recurrencePattern.Period = binReader.ReadUInt32();
            recurrencePattern.SlidingFlag = binReader.ReadUInt32();

            var patternTypeSpecific = new PatternTypeSpecificStruct();
            // The size of the type-specific block depends on PatternType: daily adds 0 bytes,
            // weekly 4, monthly 4, and month-nth 8. Unknown types read nothing, so the fields
            // after them would be read from the wrong place.
            switch (recurrencePattern.PatternType)
            {
                case rptWeek:
                    patternTypeSpecific.WeekRecurrencePattern = binReader.ReadByte();
                    binReader.ReadBytes(3); // reserved 24 bits
                    break;
                case rptMonth:
                case rptMonthEnd:
                case rptHjMonth:
                case rptHjMonthEnd:
                    patternTypeSpecific.MonthRecurrencePattern = binReader.ReadUInt32();
                    break;
                case rptMonthNth:
                case rptHjMonthNth:
                    patternTypeSpecific.MonthNthRecurrencePatternDayOfWeek = binReader.ReadByte();
                    binReader.ReadBytes(3); // reserved 24 bits
                    patternTypeSpecific.MonthNthRecurrencePatternN = binReader.ReadUInt32();
                    break;
                case rptDay:
                default:
                    break;
            }

            recurrencePattern.PatternTypeSpecific = patternTypeSpecific;
            recurrencePattern.EndType = binReader.ReadUInt32();
            recurrencePattern.OccurrenceCount = binReader.ReadUInt32();
            recurrencePattern.FirstDOW = binReader.ReadUInt32();
            recurrencePattern.DeletedInstanceCount = binReader.ReadUInt32();

            // A count of 500 or more leaves DeletedInstanceDates null; its bytes are stepped
            // over so the later fields are read from the right place.
            if (recurrencePattern.DeletedInstanceCount < _MaxEntriesSmall)
            {
                recurrencePattern.DeletedInstanceDates = new uint[recurrencePattern.DeletedInstanceCount];
                for (uint i = 0; i < recurrencePattern.DeletedInstanceCount; i++)
                {
                    recurrencePattern.DeletedInstanceDates[i] = binReader.ReadUInt32();
                }
            }
            else
            {
                binReader.BaseStream.Seek((long)recurrencePattern.DeletedInstanceCount * 4, SeekOrigin.Current);
            }

            // at most, we expect ModifiedInstanceCount to equal DeletedInstanceCount.
            recurrencePattern.ModifiedInstanceCount = binReader.ReadUInt32();

            if (recurrencePattern.ModifiedInstanceCount <= recurrencePattern.DeletedInstanceCount &&
                recurrencePattern.ModifiedInstanceCount < _MaxEntriesSmall)
            {
                recurrencePattern.ModifiedInstanceDates = new uint[recurrencePattern.ModifiedInstanceCount];
                for (uint i = 0; i < recurrencePattern.ModifiedInstanceCount; i++)
                {
                    recurrencePattern.ModifiedInstanceDates[i] = binReader.ReadUInt32();
                }
            }
            else if (recurrencePattern.ModifiedInstanceCount <= recurrencePattern.DeletedInstanceCount)
            {
                binReader.BaseStream.Seek((long)recurrencePattern.ModifiedInstanceCount * 4, SeekOrigin.Current);
            }
            recurrencePattern.StartDate = binReader.ReadUInt32();
            recurrencePattern.EndDate = binReader.ReadUInt32();

            return recurrencePattern;
        }
    }
}
