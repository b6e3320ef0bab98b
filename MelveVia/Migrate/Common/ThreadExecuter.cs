using System;
using System.Collections.Generic;
using System.Threading;

namespace MelveVia.Migrate.Common {
public static class ThreadExecuter
{
    /// <summary>
    /// Blocks until every started item ends, then throws one AggregateException with all errors.
    /// After the first failure no further items are started, but those already running finish.
    /// </summary>
    public static void Parallel<T>(IEnumerable<T> items, Action<T> action, int maxParallelCount = 10, bool forceNewThreads = false)
    {
        object locker = new object();
        List<Exception> exs = new List<Exception>();

        // Starts at 1 for the caller itself, which drops its count once it stops starting items.
        int pendingThreadCount = 1;
        bool anotherAsyncProcessed = false;
        // Capacity 1: only the last one to finish (a worker or the caller) releases it, and the
        // caller waits on it exactly once.
        using (var waitForAllToFinish = new SemaphoreSlim(0, 1))
        using (var holdFromManyParallelThreads = new SemaphoreSlim(maxParallelCount))
        using (var etor = items.GetEnumerator())
        {
            anotherAsyncProcessed = etor.MoveNext();
            if (!anotherAsyncProcessed)
                return;

            // stitch up callback functions
            Action<T> workAndRelease = (t) =>
            {
                try
                {
                    action(t);
                }
                catch (Exception ex)
                {
                    lock (locker)
                    {
                        exs.Add(ex);
                    }
                }
                finally
                {
                    holdFromManyParallelThreads.Release();
                    int remaining = Interlocked.Decrement(ref pendingThreadCount);

                    // If the current thread that just finished is the last 
                    // or only thread then signal to the parent thread that 
                    // its time to move on and exit.
                    if (!anotherAsyncProcessed || HasFailure())
                    {
                        if (remaining == 0)
                            waitForAllToFinish.Release();
                    }
                }
            };

            // clickety click this is how we rock and roll
            while (anotherAsyncProcessed && !HasFailure())
            {
                T item = etor.Current;
                holdFromManyParallelThreads.Wait();
                // A failure may land while this thread waits for a slot, so check again before
                // starting another item.
                if (HasFailure())
                    break; // exit stage-left

                Interlocked.Increment(ref pendingThreadCount);
                // Advanced before the work is queued so a finishing worker sees whether more items
                // remain.
                anotherAsyncProcessed = etor.MoveNext();

                if (forceNewThreads)
                {
                    var thr = new Thread(new ThreadStart(() => workAndRelease(item)));
                    thr.Start();
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback((object _) => workAndRelease(item)));
                }
            }

            // wait for any pending threads that are in flight 
            if (Interlocked.Decrement(ref pendingThreadCount) == 0)
                waitForAllToFinish.Release();
            waitForAllToFinish.Wait();

            // rethrow the aggregated excpetions here in the parent
            // thread to unify parent and child thread exception scope.
            if (HasFailure())
                throw new AggregateException(exs);

            bool HasFailure()
            {
                lock (locker)
                {
                    return (exs.Count > 0);
                }
            }
        }
    }
}
}
