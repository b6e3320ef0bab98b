using System;
using System.Timers;
using MelveVia.Migrate.Common;
using Medallion.Threading;
using Timer = System.Timers.Timer;

namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// One-shot timer that owns a single semaphore slot and frees it when the interval elapses after
/// Start.
/// </summary>
public class VaultSemaphoreTimer : Timer
{
    private readonly Action _runOnTimerStart;
    private readonly IDistributedSynchronizationHandle _semaphoreLockHandle;
    private readonly VaultRequestType _requestType;


    private string _timerId;

    public VaultSemaphoreTimer(double interval, IDistributedSynchronizationHandle semaphoreLockHandle,
        VaultRequestType requestType, Action<object, ElapsedEventArgs> runOnTimerElapsed, Action runOnTimerStart) :
        base(
            interval)
    {
        // interval is a double, so this check can never fail.
        ThrowIf.Argument.IsNull(interval);
        ThrowIf.Argument.IsNull(semaphoreLockHandle);
        ThrowIf.Argument.IsNull(requestType);
        ThrowIf.Argument.IsNull(runOnTimerElapsed);
        ThrowIf.Argument.IsNull(runOnTimerStart);

        _semaphoreLockHandle = semaphoreLockHandle;
        _requestType = requestType;
        _runOnTimerStart = runOnTimerStart;
        // Fires once; a second firing would dispose the handle again.
        AutoReset = false;
        Enabled = false;
        // The elapsed callback receives this timer as the sender, which the manager relies on to
        // find the slot.
        Elapsed += new ElapsedEventHandler(runOnTimerElapsed.Invoke);
        // A new GUID per timer keeps ids unique across timers in the list.
        TimerId = Guid.NewGuid().ToString();
    }

    public VaultRequestType RequestType => _requestType;

    /// <summary>
    /// Unique identifier of this timer.
    /// </summary>
    public string TimerId
    {
        get => _timerId;
        set => _timerId = value;
    }

    public bool HasTimer => Enabled;

    /// <summary>
    /// Releases the lock for the semaphore, allowing other threads to access the semaphore.
    /// This method should be called when access to the semaphore is no longer needed.
    /// </summary>
    public void ReleaseLock()
    {
        // Disposing the handle returns the slot to the semaphore.
        _semaphoreLockHandle.Dispose();
    }

    /// <summary>
    /// Runs the start action, then starts the timer that will release the lock on the semaphore. This hides the Start method of the Timer class.
    /// </summary>
    public new void Start()
    {
        // The start action runs first, so the manager's wait event is cleared before the timer can
        // possibly fire.
        _runOnTimerStart();
        base.Start();
    }
}
