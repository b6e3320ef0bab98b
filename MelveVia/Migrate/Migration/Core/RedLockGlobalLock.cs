/*
 * Extends GlobalLock with a RedLockNet distributed lock; disposing releases the distributed lock
 * first and then runs the base disposal.
 */
using NLog;
using RedLockNet;
using System.Threading;

namespace MelveVia.Migrate.Migration.Core;

sealed class RedLockGlobalLock(IRedLock redLock, string netMutexName, Mutex netInstanceMutex) : GlobalLock(netMutexName, netInstanceMutex)
{
    static readonly Logger _logger = LogManager.GetLogger("GlobalMutexTrace");
    readonly IRedLock _redLock = redLock;

    public override void Dispose()
    {
        _redLock.Dispose();
        base.Dispose();
    }
}
