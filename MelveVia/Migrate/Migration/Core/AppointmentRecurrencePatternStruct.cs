/*
 * Holds a recurrence pattern with two version numbers and start and end time offsets, as plain
 * public fields with no logic.
 */
namespace MelveVia.Migrate.Migration.Core;

public class AppointmentRecurrencePatternStruct
{
    /// <summary>
    ///     The recurrence details.
    /// </summary>
    public RecurrencePatternStruct RecurrencePattern;

    public uint ReaderVersion2;
    public uint WriterVersion2;
    public uint StartTimeOffset;
    public uint EndTimeOffset;
}
