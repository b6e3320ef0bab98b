using System;
using System.ServiceProcess;
using System.Threading.Tasks;

/// <summary>
/// The control half of <see cref="MigrationServiceController2"/>: starts, stops and restarts the
/// migration service through the service control manager, and reads its state for the heartbeat.
/// Each control call records the pending state first, then the state the service reaches.
/// </summary>
public sealed partial class MigrationServiceController2 : IDisposable
{
  /// <inheritdoc/>
  public void Start()
  {
    lock (syncRoot) {
      UpdateState(ServiceControllerStatus.StartPending);
      try {
        using var service = new ServiceController(StringResolver.GetString(1124920810));
        if (service.Status != ServiceControllerStatus.Running) {
          service.Start();
          service.WaitForStatus(ServiceControllerStatus.Running, longDelay);
        }
        UpdateState(ServiceControllerStatus.Running);
      } catch (Exception ex) {
        logger.Error(ex, "Failed to start {ServiceName} on {MachineName}", StringResolver.GetString(1124920810), machineName);
        throw;
      }
    }
  }

  /// <inheritdoc/>
  public void Stop()
  {
    lock (syncRoot) {
      UpdateState(ServiceControllerStatus.StopPending);
      try {
        using var service = new ServiceController(StringResolver.GetString(1124920810));
        if (service.Status != ServiceControllerStatus.Stopped) {
          service.Stop();
          service.WaitForStatus(ServiceControllerStatus.Stopped, longDelay);
        }
        UpdateState(ServiceControllerStatus.Stopped);
      } catch (Exception ex) {
        logger.Error(ex, "Failed to stop {ServiceName} on {MachineName}", StringResolver.GetString(1124920810), machineName);
        throw;
      }
    }
  }

  /// <inheritdoc/>
  public void Restart()
  {
    Stop();
    Task.Delay(shortDelay).Wait();
    Start();
  }

  /// <summary>
  /// Reads the migration service's state from the service control manager; null when it cannot be
  /// read (the service is not installed, or there is no service control manager).
  /// </summary>
  private ServiceControllerStatus? GetServiceStatus()
  {
    try {
      using var service = new ServiceController(StringResolver.GetString(1124920810));
      return service.Status;
    } catch (Exception ex) {
      logger.Warn(ex, "Cannot read the state of {ServiceName} on {MachineName}", StringResolver.GetString(1124920810), machineName);
      return null;
    }
  }
}
