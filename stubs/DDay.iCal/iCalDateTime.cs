// Stand-in for the DDay.iCal package (not served): a date-time in a named time zone. The zone's rules come from
// the VTIMEZONE of the calendar it is associated with (parsed by the served Ical.Net).
namespace DDay.iCal;

public class iCalDateTime
{
    public iCalDateTime(DateTime value)
    {
        Value = value;
    }

    public iCalDateTime(DateTime value, string tzid)
    {
        Value = value;
        TZID = tzid;
    }

    public DateTime Value { get; }

    public string TZID { get; }

    public ICalendarObject AssociatedObject { get; set; }

    /// <summary>The STANDARD or DAYLIGHT part of the associated calendar's VTIMEZONE that is in force at this time, or null.</summary>
    public TimeZoneObservance? TimeZoneObservance
    {
        get
        {
            var zone = (AssociatedObject as iCalendar)?.Source?.TimeZones
                .FirstOrDefault(tz => string.Equals(tz.TzId, TZID, StringComparison.OrdinalIgnoreCase));
            if (zone == null)
            {
                return null;
            }

            Ical.Net.VTimeZoneInfo inForce = null;
            var onset = DateTime.MinValue;
            foreach (var info in zone.Children.OfType<Ical.Net.VTimeZoneInfo>())
            {
                if (info.DtStart == null)
                {
                    continue;
                }

                // The last onset of this part at or before the time; parts start over every year at most.
                foreach (var occurrence in info.GetOccurrences(info.DtStart, null))
                {
                    var start = occurrence.Period.StartTime.Value;
                    if (start > Value)
                    {
                        break;
                    }

                    if (start >= onset)
                    {
                        onset = start;
                        inForce = info;
                    }
                }
            }

            return inForce == null ? null : new TimeZoneObservance(new iCalTimeZoneInfo(new UTCOffset(inForce.OffsetTo.Offset)));
        }
    }

    /// <summary>The time in UTC: by the VTIMEZONE in force, else by the system zone of that name, else taken as UTC.</summary>
    public DateTime UTC
    {
        get
        {
            var local = DateTime.SpecifyKind(Value, DateTimeKind.Unspecified);
            var observance = TimeZoneObservance;
            if (observance != null)
            {
                return DateTime.SpecifyKind(local - observance.Value.TimeZoneInfo.OffsetTo.Offset, DateTimeKind.Utc);
            }

            if (!string.IsNullOrEmpty(TZID) && TimeZoneInfo.TryFindSystemTimeZoneById(TZID, out var system))
            {
                return TimeZoneInfo.ConvertTimeToUtc(local, system);
            }

            return DateTime.SpecifyKind(local, DateTimeKind.Utc);
        }
    }
}

public readonly struct TimeZoneObservance
{
    public TimeZoneObservance(iCalTimeZoneInfo timeZoneInfo)
    {
        TimeZoneInfo = timeZoneInfo;
    }

    public iCalTimeZoneInfo TimeZoneInfo { get; }
}

public class iCalTimeZoneInfo
{
    public iCalTimeZoneInfo(UTCOffset offsetTo)
    {
        OffsetTo = offsetTo;
    }

    public UTCOffset OffsetTo { get; }
}

/// <summary>An offset from UTC as a sign and whole parts.</summary>
public class UTCOffset
{
    public UTCOffset(TimeSpan offset)
    {
        Offset = offset;
    }

    public TimeSpan Offset { get; }

    public bool Positive => Offset >= TimeSpan.Zero;

    public int Hours => Math.Abs(Offset.Hours);

    public int Minutes => Math.Abs(Offset.Minutes);
}
