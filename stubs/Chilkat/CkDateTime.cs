// Stand-in for the Chilkat package (not served): the date-time value that mail dates pass through
// (EmailUtils, InternalMailMessage, Rfc822DateParser). RFC 822 parsing hands on to the served MimeKit.
using MimeKit.Utils;

namespace Chilkat;

public class CkDateTime
{
    public CkDateTime()
    {
    }

    internal CkDateTime(DateTimeOffset value)
    {
        Value = value;
    }

    /// <summary>DateTimeOffset.MinValue while nothing is set.</summary>
    internal DateTimeOffset Value { get; private set; } = DateTimeOffset.MinValue;

    public bool SetFromRfc822(string rfc822Str)
    {
        if (rfc822Str != null && DateUtils.TryParse(rfc822Str, out var value))
        {
            Value = value;
            return true;
        }

        return false;
    }

    /// <summary>The ticks of the time in this machine's zone when local is true, else in UTC; 0 while unset.</summary>
    public long GetAsDateTimeTicks(bool local)
    {
        if (Value == DateTimeOffset.MinValue)
        {
            return 0;
        }

        return local ? Value.ToLocalTime().DateTime.Ticks : Value.UtcDateTime.Ticks;
    }

    /// <summary>Takes the ticks as a time in this machine's zone when local is true, else as UTC.</summary>
    public bool SetFromDateTimeTicks(bool local, long ticks)
    {
        Value = local
            ? new DateTimeOffset(new DateTime(ticks, DateTimeKind.Local))
            : new DateTimeOffset(new DateTime(ticks, DateTimeKind.Utc));
        return true;
    }
}
