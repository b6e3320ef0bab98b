/*
 * Keeps a lock held in a Google Drive file alive by touching that file a minute after construction
 * and then a minute after each attempt. The constructor arms a one-shot timer only when a lock id
 * is given. UpdateLockState touches the file through ExecuteWithRetry, then re-arms the timer
 * while holding lockTimer.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using global::Google.Apis.Drive.v2;
using NLog;
using System.Net;

internal sealed class DriveGlobalLock : GlobalLock
{
    private readonly string? lockId;
    private readonly DriveService? service;
    private readonly Configuration configuration;
    /// <summary>
    /// Period -1 makes the timer fire once per arming, so each refresh starts only after the
    /// previous callback re-arms it.
    /// </summary>
    private System.Threading.Timer? timer;
    /// <summary>
    /// Guards the Change calls that re-arm the timer.
    /// </summary>
    private readonly object lockTimer = new object();
    private static Logger lockLog = LogManager.GetLogger("GoogleDriveLock");

    public DriveGlobalLock(Configuration configuration, DriveService service, string? lockId, string lockKey, System.Threading.Mutex mutex) : base(lockKey, mutex)
    {
        this.configuration = configuration;
        this.service = service;
        this.lockId = lockId;
        // 1-minute timer for updating lock status
        this.timer = lockId is null ? null : new System.Threading.Timer(UpdateLockState, null, 60000, -1);
    }

    private void UpdateLockState(object? arg)
    {
        // A null timer means no refresh was ever scheduled.
        if (this.timer != null)
        {
            try
            {
                lockLog.Trace("LOCK: Touching lock file: {LockId}", lockId);
                var request = this.service!.Files.Touch(lockId);
                request.Fields = "";
                // A 404 is tolerated and yields null rather than throwing.
                request.ExecuteWithRetry(this.configuration, [HttpStatusCode.NotFound], ReturnBehaviour.Null, fileId: lockId, callerMemberName: "UpdateLockState");
                lock (this.lockTimer)
                {
                    // The timer is re-armed after each attempt, so refreshing continues after
                    // a failure.
                    this.timer?.Change(60000, -1);
                }
            }
            catch (Exception ex)
            {
                // A failed touch is only logged, and the lock object stays as it is.
                lockLog.Warn("LOCK: Unable to update lock for file: {LockId}. {ExMessage}", lockId, ex.Message);
                lock (this.lockTimer)
                {
                    this.timer?.Change(60000, -1);
                }
            }
        }
    }
}
