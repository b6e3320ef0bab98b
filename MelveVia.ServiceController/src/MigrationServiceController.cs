/*
 * Keeps a per-machine status row for the migration service in the database and changes that status
 * on request. The constructor requires an interactive session, then InitializeService writes the
 * current status and starts a background loop that rewrites it whenever it is over a minute old.
 * Start, Stop and Restart step through pending and final states under a shared lock, and each
 * write goes through UpdateServiceState, which also stamps the heartbeat time the loop reads.
 * Dispose cancels the loop and waits for it to end.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using ObbeNo.DataAccess.Repositories.Interfaces;
using NLog;

public sealed class MigrationServiceController : IServiceController, IDisposable
{
    private static readonly Logger _logger = LogManager.GetLogger(nameof(MigrationServiceController));
    /// <summary>
    /// Both locks are static, so every instance in the process shares them, and control calls on
    /// one controller wait for those on another.
    /// </summary>
    private static readonly object _controlLock = new object();
    private static readonly object _heartbeatLock = new object();

    private readonly IMigrationServicesRepository _migrationServicesRepository;
    private readonly string _machineName;
    
    /// <summary>
    /// Longest time StopService waits for the heartbeat task after cancelling it.
    /// </summary>
    private readonly TimeSpan _waitForStopTimeOut = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Poll interval of the heartbeat loop; each pass only checks the age of the last write.
    /// </summary>
    private readonly TimeSpan _pauseBetweenControl = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Back-off used by the heartbeat loop after an InvalidOperationException.
    /// </summary>
    private readonly TimeSpan _pauseBetweenHeartbeat = TimeSpan.FromMinutes(5);
    
    // internal control field
    private CancellationTokenSource _cts;
    private Task _heartbeatTask;
    
    /// <summary>
    /// Set before each database write whether or not the write succeeds, so a failing write is
    /// retried only after the one-minute age check passes again.
    /// </summary>
    private DateTime _lastHeartbeatServiceStatus;
    /// <summary>
    /// Starts as Running, the state InitializeService writes first; it changes only after a
    /// successful write.
    /// </summary>
    private ServiceControllerStatus _serviceStatus = ServiceControllerStatus.Running;
    
    private bool _disposed;

    public MigrationServiceController(IMigrationServicesRepository migrationServicesRepository)
    {
        _migrationServicesRepository = migrationServicesRepository
            ?? throw new ArgumentNullException(nameof(migrationServicesRepository));
        
        _machineName = Environment.MachineName;

        // Checked before InitializeService, so when it throws, no heartbeat task has been started
        // and no status has been written.
        if (!Environment.UserInteractive)
        {
            throw new InvalidOperationException("Only UI mode is supported");
        }
        
        InitializeService();
    }

    /// <summary>
    /// on UI use only
    /// </summary>
    public void Start()
    {
        // Holding the control lock for the whole sequence keeps a concurrent Stop or Restart from
        // interleaving its states with these; the caller blocks about five seconds.
        lock (_controlLock)
        {
            UpdateServiceState(ServiceControllerStatus.StartPending);
            
            Task.Delay(5000).Wait();
            
            UpdateServiceState(ServiceControllerStatus.Running);
        }
    }

    /// <summary>
    /// on UI use only
    /// </summary>
    public void Stop()
    {
        lock (_controlLock)
        {
            UpdateServiceState(ServiceControllerStatus.StopPending);
            
            Task.Delay(5000).Wait();
            
            UpdateServiceState(ServiceControllerStatus.Stopped);
        }
    }

    /// <summary>
    /// on UI use only
    /// </summary>
    public void Restart()
    {
        // Walks StopPending, Stopped, StartPending, Running with three five-second pauses, so the
        // caller blocks about fifteen seconds while holding the lock.
        lock (_controlLock)
        {
            UpdateServiceState(ServiceControllerStatus.StopPending);
            
            Task.Delay(5000).Wait();
            
            UpdateServiceState(ServiceControllerStatus.Stopped);
            
            Task.Delay(5000).Wait();
            
            UpdateServiceState(ServiceControllerStatus.StartPending);
            
            Task.Delay(5000).Wait();
            
            UpdateServiceState(ServiceControllerStatus.Running);
        }
    }

    /// <summary>
    /// returns error event logs
    /// </summary>
    /// <param name="serviceName"></param>
    /// <param name="rows"></param>
    /// <param name="minSeverityLevel"></param>
    public EventLogsPage GetEventLogs(
        string serviceName,
        int rows = 50,
        EventLogLevel minSeverityLevel = EventLogLevel.Error)
    {
        try
        {
            // Delegates to EventLogMapper with this class name, the caller's service name, the row
            // limit (50 by default) and the minimum level (Error by default).
            return EventLogMapper.ReadEventLogs(nameof(MigrationServiceController), serviceName, rows, minSeverityLevel);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to get loginfo");
            // Plain throw keeps the original stack trace for the caller after the failure is
            // logged.
            throw;
        }
    }
    
    /// <param name="std"></param>
    /// <param name="rfs"></param>
    public async Task Upgrade(string std, string rfs)
    {
        await Task.Delay(15000);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// update service status in db 
    /// </summary>
    /// <param name="newState"></param>
    private void UpdateServiceState(ServiceControllerStatus newState)
    {
        // Serializes writes from control calls and the heartbeat loop so the timestamp and the
        // stored status are written as a pair.
        lock (_heartbeatLock)
        {
            try
            {
                _lastHeartbeatServiceStatus = DateTime.UtcNow;
                // The status is converted by its numeric value, so Running (4) becomes the
                // MigrationServiceState whose value is 4; failures are logged and swallowed,
                // leaving _serviceStatus unchanged.
                _migrationServicesRepository.InsertOrUpdate(
                    _machineName,
                    (MigrationServiceState)(short)newState,
                    VersionHelper.GetAppVersionString(),
                    _lastHeartbeatServiceStatus);

                _serviceStatus = newState;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to update service status in database");
            }
        }
    }

    private void InitializeService()
    {
        // Returns early while a heartbeat task is still running, so a second call does not start a
        // second loop.
        if (_heartbeatTask != null && !_heartbeatTask.IsCompleted)
        {
            _logger.Warn("Heartbeat task already running for {MachineName} {ServiceName}",
                _machineName, nameof(MigrationServiceController));
            return;
        }
        
        _logger.Info("Starting heartbeat monitor for {MachineName} {ServiceName}", 
            _machineName, nameof(MigrationServiceController));
        
        _cts = new CancellationTokenSource();

        // Writes the initial status at once so the row and timestamp exist before the loop's first
        // age check.
        UpdateServiceState(_serviceStatus);

        _heartbeatTask = Task.Run(() => MonitorHeartbeatAsync(_cts.Token));

        _logger.Info("Heartbeat started on {MachineName} for {ServiceName} with status {ServiceStatus}",
	        _machineName, nameof(MigrationServiceController), _serviceStatus);
    }

    private void StopService()
    {
        lock (_controlLock)
        {
            // Nothing to stop if the monitor was never started or was already stopped, which makes
            // repeat calls harmless.
            if (_cts == null || _heartbeatTask == null)
            {
                _logger.Warn("Heartbeat task not found for {MachineName} {ServiceName}", 
                    _machineName, nameof(MigrationServiceController));
                
                return;
            }

            _logger.Info("Stopping heartbeat monitor for {MachineName} {ServiceName}", 
                _machineName, nameof(MigrationServiceController));

            _cts.Cancel();

            try
            {
                // Waits at most thirty seconds and continues on timeout; only an
                // AggregateException made up solely of TaskCanceledException is swallowed, others
                // propagate.
                _heartbeatTask.Wait(_waitForStopTimeOut);
            }
            catch (AggregateException ae) when (ae.InnerExceptions.All(x => x is TaskCanceledException))
            {
            }

            _cts.Dispose();
            // Clearing both fields lets the null check here treat the monitor as stopped on a
            // later call.
            _cts = null;
            _heartbeatTask = null;

            _logger.Info("Heartbeat monitor stopped for {MachineName} {ServiceName}", 
                _machineName, nameof(MigrationServiceController));
        }
    }

    /// <summary>
    /// Every _pauseBetweenControl refreshes the service status in the database
    /// when the last update is older than a minute.
    /// </summary>
    private async Task MonitorHeartbeatAsync(CancellationToken cancellationToken)
    {
        _logger.Debug("Heartbeat monitor started for {MachineName} {ServiceName}",
            _machineName, nameof(MigrationServiceController));

        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Passing the token ends the delay as soon as cancellation is requested, raising
                // OperationCanceledException, which leaves the loop.
                await Task.Delay(_pauseBetweenControl, cancellationToken);

                // Example: after a write at time zero, the checks at 10 through 60 seconds find it
                // not yet over a minute old, so the rewrite happens at about 70 seconds.
                if (_lastHeartbeatServiceStatus.AddMinutes(1) < DateTime.UtcNow)
                {
                    UpdateServiceState(_serviceStatus);
                }
            }
            catch (InvalidOperationException ie)
            {
                _logger.Warn("Failed to send heartbeat for {MachineName}. Error {Error}", 
                    _machineName, ie?.Message);

                try
                {
                    // Cancellation during this five-minute back-off ends the loop rather than
                    // starting another pass.
                    await Task.Delay(_pauseBetweenHeartbeat, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Heartbeat was canceled for {MachineName}", _machineName);
                break;
            }
            catch (Exception ex)
            {
                // Any other error is logged and the loop continues at the normal ten-second pace.
                _logger.Warn(ex, "Error during heartbeat for {MachineName}", _machineName);
            }
        }

        _logger.Debug("Heartbeat monitor was stopped for {MachineName}", _machineName);
    }

    private void Dispose(bool disposing)
    {
        // Makes repeated Dispose calls no-ops.
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            // Only done on the Dispose() path, since it takes the control lock and blocks on the
            // heartbeat task.
            StopService();
        }

        _disposed = true;
    }
}
