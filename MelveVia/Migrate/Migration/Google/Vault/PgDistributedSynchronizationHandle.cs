/*
 * Wraps a release action as a Medallion IDistributedSynchronizationHandle, so a using block or an
 * explicit Dispose frees a semaphore slot; the action runs at most once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Medallion.Threading;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class PgDistributedSynchronizationHandle : IDistributedSynchronizationHandle
{
    private static readonly Logger classLogger = LogManager.GetLogger("PgDistributedSynchronizationHandle");
    private readonly Action onDispose;
    private bool disposed;
    private readonly CancellationToken lostToken;

    public PgDistributedSynchronizationHandle(Action onDispose)
    {
        this.onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
    }

    public void Dispose()
    {
        if (disposed) return;

        // Release errors are logged and swallowed, and disposed is still set afterwards. A failed
        // release is therefore never retried through this handle, and Dispose never throws.
        try
        {
            onDispose();
        }
        catch (Exception ex)
        {
            classLogger.Warn(ex, "Semaphore release failed: {ex.Message}", ex.Message);
        }

        disposed = true;
    }

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }

    public CancellationToken HandleLostToken => lostToken;
}
