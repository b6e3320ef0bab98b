/*
 * Rations Google Vault requests through two counted distributed semaphores that a subclass assigns
 * in its constructor: one for exports and downloads, and one for other request types.
 * GetSemaphoreLocks acquires a slot, wraps its handle in a one-shot 62-second timer kept in a
 * shared list, and returns the timer ids. StartTimer arms a timer by id; when it elapses,
 * RunOnTimerElapsed releases the slot and drops the timer. WaitOnTimersCompleting blocks until
 * that list empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Medallion.Threading;
using Medallion.Threading.Redis;
using NLog;
using StringUtil = MelveVia.Migrate.Common.StringUtil;
using Enums = MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Google.Vault;

public abstract class VaultSemaphoreManagerBase : IVaultSemaphoreManager
{
    protected static readonly Logger Logger = LogManager.GetLogger(nameof(VaultSemaphoreManagerBase));
    protected IDistributedSemaphore _semaphoreMatter;
    protected IDistributedSemaphore _semaphoreExport;
    private readonly ManualResetEventSlim _manualResetEvent;
    private readonly bool _isSemaphoreDisabled;
    private readonly List<VaultSemaphoreTimer> _timers = [];

    protected VaultSemaphoreManagerBase(Configuration configuration)
    {
        ThrowIf.Argument.IsNull(configuration);
        // True for every datastore method except None. Only then are the semaphores used and the
        // event created, so the None manager skips every acquire and returns empty lock lists.
        _isSemaphoreDisabled = configuration.GoogleVaultSemaphoreDatastoreMethod != Enums.GoogleVaultSemaphoreDatastoreMethod.None;

        if (_isSemaphoreDisabled)
        {
            // Starts signaled, so a wait with no started timers returns at once.
            _manualResetEvent = new ManualResetEventSlim(true);
        }
    }

    public List<string> GetSemaphoreLocks(VaultRequestType requestType)
    {
        List<IDistributedSynchronizationHandle> semaphoreHandles = [];

        // Export and Download share the export semaphore, which the shown subclasses size from the
        // configured concurrent export limit; any other type takes the matter semaphore.
        switch (requestType)
        {
            case VaultRequestType.Export:
            case VaultRequestType.Download:
                if (_isSemaphoreDisabled)
                {
                    semaphoreHandles.Add(_semaphoreExport.Acquire());
                }
                break;
            default:
                if (_isSemaphoreDisabled)
                {
                    semaphoreHandles.Add(_semaphoreMatter.Acquire());
                }
                break;
        }

        return BuildTimerList(semaphoreHandles, requestType);
    }

    public void StartTimer(string timerId)
    {
        ThrowIf.Argument.IsNull(timerId);

        if (_isSemaphoreDisabled)
        {
            VaultSemaphoreTimer timer = GetTimer(timerId);

            if (timer == null)
            {
                Logger.Error("Timer with Id {TimerId} could not be started because it was not found.", timerId);
                throw new GoogleVaultExportException("Requested semaphore timer not found.");
            }

            timer.Start();
            Logger.Trace("Starting {Request} release timer.", timer.RequestType);
        }
    }

    public void WaitOnTimersCompleting(int timeout = 62000)
    {
        if (_isSemaphoreDisabled)
        {
            // Waits at most timeout milliseconds (62000 by default, the same as the timer
            // interval), then disposes the event.
            _manualResetEvent?.Wait(timeout);
            _manualResetEvent?.Dispose();
        }
    }

    public VaultSemaphoreTimer GetTimer(string timerId)
    {
        ThrowIf.Argument.IsNull(timerId);
        // Returns null when no timer has this id, for example after it has elapsed and been
        // removed.
        return _timers.Find(t => t.TimerId.Equals(timerId));
    }

    /// <summary>
    /// Builds a list of timers based on distributed synchronization handles.
    /// This method creates timers using the provided handles and associates them with actions
    /// that manage semaphore locks during creation and monitoring.
    /// </summary>
    /// <param name="synchronizationHandles">A list of distributed synchronization handles based on the vault export runs.</param>
    /// <param name="requestType">Specifies the type of request</param>
    /// <returns>A list of unique identifiers for the created timers.</returns>
    private List<string> BuildTimerList(List<IDistributedSynchronizationHandle> synchronizationHandles, VaultRequestType requestType)
    {
        List<string> locks = [];

        foreach (IDistributedSynchronizationHandle handle in synchronizationHandles)
        {
            // The slot stays held until 62 seconds after StartTimer. The start action clears the
            // event, so waiters block until this timer releases its slot.
            VaultSemaphoreTimer timer = new(62000d, handle, requestType, RunOnTimerElapsed,
                () =>
                {
                    _manualResetEvent?.Reset();
                }
            );

            _timers.Add(timer);
            locks.Add(timer.TimerId);
        }

        return locks;
    }

    private void RunOnTimerElapsed(object timerObj, System.Timers.ElapsedEventArgs args)
    {
        VaultSemaphoreTimer timer = timerObj as VaultSemaphoreTimer;

        if (timer == null)
        {
            Logger.Error("Timer is null, unable to release semaphore lock.");
            return;
        }

        Logger.Trace("Release Semaphore Called for request {Type}.", timer.RequestType);
        timer.ReleaseLock();
        timer.Stop();
        timer.Dispose();
        // Only the last removal sets the event. For example, with two timers started, the first to
        // elapse leaves one in the list and waiters keep blocking.
        _timers.Remove(timer);

        if (!_timers.Any())
        {
            _manualResetEvent?.Set();
        }
    }
}
