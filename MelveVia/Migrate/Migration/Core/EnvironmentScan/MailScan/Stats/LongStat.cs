/*
 * Wraps one 64-bit counter that several threads can read, increment or add to without locks,
 * because every access goes through Interlocked.
 */
using System.Threading;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

public class LongStat
{
    private long _longStat = 0L;

    public long Value => Interlocked.Read(ref _longStat);

    public void Increment()
    {
        Interlocked.Increment(ref _longStat);
    }


    /// <summary>
    /// The predicate runs first, so the test and the increment are two separate steps rather than
    /// one atomic step.
    /// </summary>
    public void IncrementIf(Func<bool> predicate)
    {
        if (!predicate())
            return;
        Increment();
    }


    public void Add(long value)
    {
        Interlocked.Add(ref _longStat, value);
    }


    public override string ToString()
    {
        return Value.ToString();
    }
}
