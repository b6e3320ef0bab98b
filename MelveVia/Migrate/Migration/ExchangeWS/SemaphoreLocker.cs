using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MelveVia.Migrate.Migration.ExchangeWS;

/// <summary>
/// Named in-process semaphores: work that meets its condition waits for a free slot of the named
/// semaphore, other work runs at once. The mail import uses it so that only one large batch
/// uploads at a time.
/// </summary>
public static class SemaphoreLocker
{
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Semaphores = new(StringComparer.Ordinal);

    /// <param name="name">the semaphore's name; with <paramref name="scope"/> it makes the key</param>
    /// <param name="slots">how many may run at once; zero or less means one</param>
    /// <param name="action">the work</param>
    /// <param name="condition">whether this call takes a slot; null means always</param>
    /// <param name="scope">a suffix separating semaphores of the same name (empty for none)</param>
    /// <param name="waitMilliseconds">how long to wait for a slot; -1 waits without limit</param>
    /// <exception cref="TimeoutException">no slot came free within the wait</exception>
    public static void LockAndExecute(string name, int slots, Action action, Func<bool> condition, string scope, int waitMilliseconds)
    {
        if (condition != null && !condition())
        {
            action();
            return;
        }

        var semaphore = Semaphores.GetOrAdd(name + scope, _ => new SemaphoreSlim(slots > 0 ? slots : 1));
        if (!semaphore.Wait(waitMilliseconds))
        {
            throw new TimeoutException($"No free slot of '{name}' within {waitMilliseconds} ms");
        }

        try
        {
            action();
        }
        finally
        {
            semaphore.Release();
        }
    }
}
