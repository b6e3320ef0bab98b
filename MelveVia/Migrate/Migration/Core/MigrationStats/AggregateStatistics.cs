/*
 * Plain holder pairing a user and an integer item type with a count and a size. The time is split
 * into year, month, day, hour and minute fields; nothing here fills or checks them.
 */
namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class AggregateStatistics
{
    private string _userId;
    private int _itemType;
    /// <summary>
    /// Each time field is a plain int with no range check, so values such as month 0 or 13 are
    /// stored as given.
    /// </summary>
    private int _year;
    private int _month;
    private int _day;
    private int _hour;
    private int _minute;
    private long _count;
    private long _size;

    public string UserId
    {
        get { return _userId; }
        set { _userId = value; }
    }

    public int ItemType
    {
        get => _itemType;
        set => _itemType = value;
    }

    public int Year
    {
        get { return _year; }
        set { _year = value; }
    }

    public int Month
    {
        get { return _month; }
        set { _month = value; }
    }

    public int Day
    {
        get { return _day; }
        set { _day = value; }
    }

    public int Hour
    {
        get { return _hour; }
        set { _hour = value; }
    }

    public int Minute
    {
        get { return _minute; }
        set { _minute = value; }
    }

    public long Count
    {
        get { return _count; }
        set { _count = value; }
    }

    public long Size
    {
        get { return _size; }
        set { _size = value; }
    }
}
