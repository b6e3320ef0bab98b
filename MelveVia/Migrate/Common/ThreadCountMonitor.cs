/*
 * Counts active workers with atomic increments and decrements, and lets a producer throttle itself
 * by polling until the count drops below a limit.
 */
using System;
using System.Threading;

namespace MelveVia.Migrate.Common;

public class ThreadCountMonitor {
    private volatile int _count;
    public int Count => _count;
    public int Increment() { return Interlocked.Increment(ref _count); }
    public int Decrement() { return Interlocked.Decrement(ref _count); }

    /// <summary>
    ///     Waits until thread count is back below max thread count
    /// </summary>
    /// <param name="maxThreadCount"></param>
    public void Wait(int maxThreadCount) {
        // Polls every 100 ms by joining the current thread with a timeout, which only pauses it.
        // With a limit of 4, the loop returns once the count falls to 3.
        if (maxThreadCount < 1) throw new ArgumentOutOfRangeException(nameof(maxThreadCount), "maxThreadCount must be greater than zero");
        while (_count >= maxThreadCount) Thread.CurrentThread.Join(100);
    }

    /// <summary>
    /// A limit of 1 waits until every increment has been matched by a decrement.
    /// </summary>
    public void WaitForCompletion() { Wait(1); }
}
