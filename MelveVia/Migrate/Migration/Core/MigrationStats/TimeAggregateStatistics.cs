/*
 * Holds one item count and size bucket, keyed by item type and a UTC minute given as separate
 * year, month, day, hour and minute fields. The PgName attributes map the properties to PostgreSQL
 * fields through Npgsql.
 */
using NpgsqlTypes;

namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class TimeAggregateStatistics
{
    private DateTime _dateTime;

    [PgName("ItemType")] public int ItemType { get; set; }

    [PgName("Year")] public int Year { get; set; }

    [PgName("Month")] public int Month { get; set; }

    [PgName("Day")] public int Day { get; set; }

    [PgName("Hour")] public int Hour { get; set; }

    [PgName("Minute")] public int Minute { get; set; }

    [PgName("Count")] public long Count { get; set; }

    [PgName("Size")] public long Size { get; set; }

    [PgName("DateTime")]
    public DateTime DateTime
    {
        // The getter always rebuilds the value from the component fields with seconds set to zero.
        // For example, Month 0 makes the constructor throw ArgumentOutOfRangeException, and the
        // getter then returns default(DateTime).
        get
        {
            try
            {
                _dateTime = new DateTime(Year, Month, Day, Hour, Minute, 0, DateTimeKind.Utc);
                return _dateTime;
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            return new DateTime();
        }

        set => _dateTime = value;
    }
}
