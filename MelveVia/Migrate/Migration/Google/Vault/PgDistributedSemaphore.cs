/*
 * Caps how many holders across processes may hold a named resource at once, using a row in the
 * DistributedSemaphore table whose CurrentCount is raised on acquire and lowered on release.
 * Acquire and TryAcquire go through TryAcquireCore, which chooses a single try, an endless poll or
 * a timed poll. Each try goes through the virtual TryAcquireOnce to TryAcquireOnceInternal. A
 * successful try keeps its database connection open and hands it to a
 * PgDistributedSynchronizationHandle, whose disposal calls Release on that same connection to
 * lower the count and close it. Serialization failures within one try are retried with growing
 * delays.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Medallion.Threading;
using Npgsql;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core.PostgreSql;

namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// PostgreSQL-based distributed semaphore implementation.
/// Limits the number of concurrent acquisitions for a named resource.
/// </summary>
public class PgDistributedSemaphore : IDistributedSemaphore
{
    private static readonly NLog.Logger classLogger = NLog.LogManager.GetLogger("PgDistributedSemaphore");
    private readonly Func<IDbConnectionWrapper> connectionFactory;
    /// <summary>
    /// Counts the serialization retries made by the latest single try. It is reset to zero at the
    /// start of each TryAcquireOnceInternal call and is shared by every caller of this instance.
    /// </summary>
    private int retryAttemptCount = 0;
    private readonly int maxRetryCount;
    private readonly string name;
    private readonly int maxCount;

    public int MaxRetryCount => maxRetryCount;

    public int RetryAttemptCount => retryAttemptCount;

    public string Name => name;
    public int MaxCount => maxCount;

    /// <summary>
    /// maxCount only seeds the row when it is first created. Later tries compare against the
    /// MaxCount stored in the table, so a different value passed for an existing name has no
    /// effect. maxCount must be positive, and maxRetryCount is the serialization-retry limit per
    /// try.
    /// </summary>
    public PgDistributedSemaphore(string name, int maxCount, Func<IDbConnectionWrapper> connectionFactory, int maxRetryCount = 10)
    {
        this.name = name ?? throw new ArgumentNullException(nameof(name));
        this.maxCount = maxCount;
        this.maxRetryCount = maxRetryCount;
        if (maxCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxCount), "MaxCount must be greater than zero.");
        }
        this.connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    /// <summary>
    /// The default timeout is TimeSpan.Zero, so a call with no arguments makes one try and returns
    /// null at once if the semaphore is full.
    /// </summary>
    public IDistributedSynchronizationHandle? TryAcquire(TimeSpan timeout = default, CancellationToken cancellationToken = default)
    {
        return TryAcquireCore(timeout, cancellationToken);
    }

    public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        // A null timeout means wait forever, so a null handle can only come from a finite timeout
        // running out; that case is turned into a TimeoutException.
        var handle = TryAcquire(timeout ?? Timeout.InfiniteTimeSpan, cancellationToken);
        if (handle is null) throw new TimeoutException("Could not acquire semaphore.");
        return handle;
    }

    /// <summary>
    /// Both async variants always throw, so callers must use the synchronous TryAcquire or Acquire.
    /// </summary>
    public ValueTask<IDistributedSynchronizationHandle?> TryAcquireAsync(TimeSpan timeout = default, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException("Async not supported in .NET Framework 4.8");
    }

    public ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException("Async not supported in .NET Framework 4.8");
    }

    public void Release(IDbConnectionWrapper connection)
    {
        ReleaseInternal(connection);
    }

    /// <summary>
    /// Makes one acquisition try, with its own serialization retries. Because this is virtual, an
    /// override changes the step that every polling loop in TryAcquireCore uses. On true, the
    /// caller owns the returned open connection and must pass it to Release.
    /// </summary>
    public virtual bool TryAcquireOnce(out IDbConnectionWrapper? acquiredConnection)
    {
        return TryAcquireOnceInternal(out acquiredConnection);
    }

    private IDistributedSynchronizationHandle? TryAcquireCore(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // This fixed pause between tries while the semaphore is full is separate from the growing
        // backoff used for serialization failures.
        var retryDelay = TimeSpan.FromMilliseconds(200);

        // Timeout.InfiniteTimeSpan is -1 ms, so it is the only negative value allowed through.
        if (timeout < TimeSpan.Zero && timeout != Timeout.InfiniteTimeSpan)
        {
            throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be zero, positive, or InfiniteTimeSpan.");
        }

        if (timeout == TimeSpan.Zero)
        {
            if (!TryAcquireOnce(out IDbConnectionWrapper? connection)) return null;
            // The lambda captures the connection that holds the slot, so disposing the handle
            // frees exactly that slot.
            return new PgDistributedSynchronizationHandle(() => Release(connection!));
        }

        if (timeout == Timeout.InfiniteTimeSpan)
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (TryAcquireOnce(out IDbConnectionWrapper? connection))
                {
                    return new PgDistributedSynchronizationHandle(() => Release(connection!));
                }

                Thread.Sleep(retryDelay);
            }
        }

        // Timed polling example: with a 500 ms timeout and fast tries, attempts run near 0, 200
        // and 400 ms. The elapsed time then passes 500 ms and null is returned. Slow database
        // calls mean fewer attempts, and a try that started before the deadline can finish after
        // it.
        var stopwatch = Stopwatch.StartNew();

        while (stopwatch.Elapsed < timeout)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (TryAcquireOnce(out IDbConnectionWrapper? connection))
            {
                return new PgDistributedSynchronizationHandle(() => Release(connection!));
            }

            Thread.Sleep(retryDelay);
        }

        return null; // timeout expired
    }

    private bool TryAcquireOnceInternal(out IDbConnectionWrapper? acquiredConnection)
    {
        // The connection is opened before the retry loop and reused by every transaction in it. It
        // is closed on every path except success, where ownership passes to the caller.
        var connection = connectionFactory();
        connection.Open();

        retryAttemptCount = 0;

        try
        {
            while (retryAttemptCount < MaxRetryCount)
            {
                // Serializable isolation plus the FOR UPDATE lock make the read-check-increment
                // sequence atomic against other processes. Conflicting transactions fail with
                // SQLSTATE 40001 and are retried below.
                using (IDbTransactionWrapper tx = connection.BeginTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // 1. Ensure the semaphore row exists
                        var ensureCommandWrapper = connection.CreateCommand(@"
                        INSERT INTO ""DistributedSemaphore"" (""Name"", ""CurrentCount"", ""MaxCount"")
                        VALUES (@Name, 0, @Max)
                        ON CONFLICT (""Name"") DO NOTHING;");
                        ensureCommandWrapper.AddParameter("Name", this.Name);
                        ensureCommandWrapper.AddParameter("Max", this.MaxCount);
                        // ON CONFLICT DO NOTHING lets the first caller for a name create the row
                        // with CurrentCount 0, without failing when the row already exists.
                        ensureCommandWrapper.ExecuteNonQuery();

                        // 2. Lock and inspect the row
                        var readCommandWrapper = connection.CreateCommand(@"
                        SELECT ""CurrentCount"", ""MaxCount""
                        FROM ""DistributedSemaphore""
                        WHERE ""Name"" = @Name
                        FOR UPDATE;");

                        readCommandWrapper.AddParameter("Name", Name);

                        using (var reader = readCommandWrapper.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                int currentCount = reader.GetInt32(0);
                                // The MaxCount stored in the row, not this instance's field,
                                // decides whether a slot is free.
                                int max = reader.GetInt32(1);
                                classLogger.Trace("Semaphore state before acquire: {Name} — CurrentCount = {CurrentCount}, MaxCount = {MaxCount}", Name, currentCount, max);

                                if (currentCount < max)
                                {
                                    // 3. Increment count and commit
                                    reader.Close();
                                    // The reader is closed just before this because a connection
                                    // cannot run a second command while a data reader is still
                                    // open on it.
                                    var updateCommandWrapper = connection.CreateCommand(@"
                                        UPDATE ""DistributedSemaphore""
                                        SET ""CurrentCount"" = ""CurrentCount"" + 1
                                        WHERE ""Name"" = @Name;");
                                    updateCommandWrapper.AddParameter("Name", Name);

                                    classLogger.Trace("Attempting to update semaphore: {Name}", Name);
                                    int rows = updateCommandWrapper.ExecuteNonQuery();

                                    // Committing makes the increment visible and releases the row
                                    // lock. The connection stays open because Release needs it
                                    // later.
                                    tx.Commit();

                                    acquiredConnection = connection;

                                    classLogger.Debug("Acquired semaphore: {Name} — Incremented CurrentCount to {NewCount}, Updated {Rows}", Name, currentCount + 1, rows);

                                    return true;
                                }

                                classLogger.Debug("Semaphore full: {Name} — CurrentCount = {CurrentCount}, MaxCount = {MaxCount}", Name, currentCount, max);
                            }
                            else
                            {
                                classLogger.Warn("No semaphore row found for name: {Name}", Name);
                            }
                        }

                        // When the semaphore is full or the row is missing, the transaction is
                        // rolled back, the connection closed and false returned without retrying.
                        // Waiting for a slot is left to the polling in TryAcquireCore.
                        tx.Rollback();
                        acquiredConnection = null;
                        SafeCloseConnection(connection);
                        return false;
                    }
                    catch (Exception ex) when (ex is PostgresException { SqlState: "40001" })
                    {
                        // Only serialization failures are retried here. Once the count reaches
                        // MaxRetryCount, the wrapping exception is thrown and passes through the
                        // outer catch, which logs it and closes the connection.
                        retryAttemptCount++;
                        if (retryAttemptCount >= MaxRetryCount)
                        {
                            throw new PgDistributedSemaphoreException($"Operation failed after {MaxRetryCount} attempts.", ex);
                        }
                        tx.Rollback();
                        // The backoff doubles from 400 ms: attempt 1 waits 2^1*200 = 400 ms,
                        // attempt 2 waits 800 ms, attempt 3 waits 1600 ms and attempt 4 waits 3200
                        // ms. Attempt 5 would wait 6400 ms but is capped at 5000 ms.
                        int delayMs = (int)Math.Min(Math.Pow(2, retryAttemptCount) * 200, 5000);

                        classLogger.Debug("Transaction failed due to serialization failure. Retry Attempt:{Attempt}. Retrying in {Delay}ms...", retryAttemptCount, delayMs);
                        Thread.Sleep(delayMs);
                    }
                    catch (Exception ex)
                    {
                        // Any other error is rethrown at once. The outer catch then closes the
                        // connection a second time, which SafeCloseConnection tolerates.
                        classLogger.Error(ex, "Unhandled error while trying to acquire semaphore: {Name}", Name);
                        tx.Rollback();
                        acquiredConnection = null;
                        SafeCloseConnection(connection);
                        throw;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // This also catches failures from BeginTransaction and the exhausted-retry exception,
            // so the connection is closed before any exception leaves this method.
            classLogger.Error(ex, "Error while acquiring semaphore: {Name}", Name);
            acquiredConnection = null;
            SafeCloseConnection(connection);
            throw;
        }

        // This is reached only if the loop never runs, that is when MaxRetryCount is zero or less.
        // Reaching the limit inside the loop throws instead.
        acquiredConnection = null;
        return false; // max retries exceeded
    }

    private void ReleaseInternal(IDbConnectionWrapper connection)
    {
        // The connection must be the one that took the slot, as handed out by a successful
        // TryAcquireOnce, and it must still be open.
        using (IDbTransactionWrapper tx = connection.BeginTransaction(IsolationLevel.Unspecified))
        {
            try
            {
                // The CurrentCount > 0 guard keeps the count from going below zero if releases
                // outnumber acquisitions.
                var command = connection.CreateCommand(@"
                UPDATE ""DistributedSemaphore""
                SET ""CurrentCount"" = ""CurrentCount"" - 1
                WHERE ""Name"" = @name AND ""CurrentCount"" > 0;");
                command.AddParameter("Name", Name);

                command.ExecuteNonQuery();
                tx.Commit();
            }
            catch (Exception ex)
            {
                classLogger.Error(ex, "Error while releasing semaphore: {Name}", Name);
                tx.Rollback();
                throw;
            }
        }
        // On success the connection is closed and disposed here, which ends the caller's ownership
        // of it.
        SafeCloseConnection(connection);
    }

    /// <summary>
    /// Close and Dispose are tried separately, so a failure in one does not skip the other. A null
    /// connection is ignored, which lets every failure path call this without checks.
    /// </summary>
    private static void SafeCloseConnection(IDbConnectionWrapper? connection)
    {
        try
        {
            connection?.Close();
        }
        catch (ObjectDisposedException)
        {
            // Already disposed — safe to ignore
        }

        try
        {
            connection?.Dispose();
        }
        catch
        {
            // Swallow any exceptions if already disposed or otherwise failed
        }
    }
}
