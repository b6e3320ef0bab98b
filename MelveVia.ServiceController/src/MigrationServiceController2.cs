using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Repositories.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class MigrationServiceController2 : IServiceController
{
  private readonly IMigrationServicesRepository servicesRepository;
  private readonly IConnectionFactory connectionFactory;
  private readonly string machineName;

  // Timing constants for service operations
  private readonly TimeSpan heartbeatInterval = TimeSpan.FromSeconds(30);
  private readonly TimeSpan shortDelay = TimeSpan.FromSeconds(10);
  private readonly TimeSpan longDelay = TimeSpan.FromMinutes(5);

  // Background heartbeat management
  private CancellationTokenSource heartbeatCancellation;
  private Task heartbeatTask;
  private ServiceControllerStatus? currentStatus;
  private DateTime lastUpdateUtc;
  private bool disposed;
  private bool upgrading;

  private Process upgradeProcess;

  public MigrationServiceController2(IMigrationServicesRepository repository, IConnectionFactory factory)
  {
    servicesRepository = repository ?? throw new ArgumentNullException(StringResolver.GetString(1124918622));
    connectionFactory = factory ?? throw new ArgumentNullException(StringResolver.GetString(1124918441));
    machineName = Environment.MachineName;
    StartHeartbeat();
  }

  private static readonly Logger logger = LogManager.GetLogger(StringResolver.GetString(1124918452));
  private static readonly object syncRoot = new();
  private static readonly object stateLock = new();

  public EventLogsPage GetEventLogs(string logName, int count = 50, EventLogLevel minLevel = EventLogLevel.Information)
  {
    try {
      return EventLogMapper.ReadEventLogs(StringResolver.GetString(1124920810), logName, count, minLevel);
    } catch (Exception ex) {
      logger.Error(ex, StringResolver.GetString(1124920344));
      throw;
    }
  }

  /// <inheritdoc/>
  public async Task Upgrade(string installerUrl, string targetVersion)
  {
    ThrowIf.Argument.IsEmpty(installerUrl, StringResolver.GetString(1124919413));
    ThrowIf.Argument.IsEmpty(targetVersion, StringResolver.GetString(1124919368));
    Version currentVersion;
    Version requestedVersion;
    lock (syncRoot) {
      if (upgrading)
        return;
      upgrading = true;
    }
    try {
      currentVersion = Version.Parse(VersionHelper.GetAppVersionString());
      requestedVersion = Version.Parse(targetVersion);
      if (currentVersion >= requestedVersion) {
        logger.Warn(StringResolver.GetString(1124919391), currentVersion, requestedVersion);
        upgrading = false;
        return;
      }
      // The installer is taken only from the origin (scheme, host and port) of the installer
      // address that the global settings hold.
      var settings = new GlobalSettings(connectionFactory.ConnectionString, connectionFactory.DatabaseProvider);
      settings.Load();
      if (!Uri.TryCreate(settings.InstallerUrl, UriKind.Absolute, out var settingsUrl) ||
          Uri.Compare(new Uri(installerUrl), settingsUrl, UriComponents.SchemeAndServer, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) != 0) {
        logger.Warn("The installer address {0} is not on the origin of the global settings' installer address {1}", installerUrl, settings.InstallerUrl);
        upgrading = false;
        return;
      }
      logger.Info(StringResolver.GetString(1124920274), machineName, currentVersion, requestedVersion);
      lastUpdateUtc = DateTime.UtcNow;
      servicesRepository.InsertOrUpdate(machineName, MigrationServiceState.Upgrading, VersionHelper.GetAppVersionString(), lastUpdateUtc);
      var installerPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + StringResolver.GetString(1124920186));
      logger.Info(StringResolver.GetString(1124920133), installerUrl, installerPath);
      await DownloadFileAsync(installerUrl, installerPath);
      logger.Info(StringResolver.GetString(1124919961));
      var arguments = StringResolver.GetString(1124920019) + connectionFactory.ConnectionString + StringResolver.GetString(1124919855);
      upgradeProcess = Process.Start(new ProcessStartInfo { FileName = installerPath, Arguments = arguments, UseShellExecute = false, CreateNoWindow = true });
      logger.Info(StringResolver.GetString(1124919863));
    } catch (Exception ex) {
      logger.Error(ex, StringResolver.GetString(1124919829));
      upgrading = false;
    }
  }

  /// <summary>
  /// Downloads the upgrade executable.
  /// </summary>
  private async Task DownloadFileAsync(string sourceUrl, string destinationPath)
  {
    using var client = new HttpClient();
    using var source = await client.GetStreamAsync(sourceUrl);
    using var destination = File.Create(destinationPath);
    await source.CopyToAsync(destination);
  }

  /// <summary>
  /// Updates the service state and persists it to the database.
  /// </summary>
  /// <param name="status">The new service state to set.</param>
  private void UpdateState(ServiceControllerStatus status)
  {
    if (upgrading)
      return;
    lock (stateLock) {
      try {
        lastUpdateUtc = DateTime.UtcNow;
        servicesRepository.InsertOrUpdate(machineName, (MigrationServiceState) status, VersionHelper.GetAppVersionString(), lastUpdateUtc);
        currentStatus = status;
      } catch (Exception ex) {
        logger.Error(ex, StringResolver.GetString(1124920440));
      }
    }
  }

  /// <summary>
  /// Records the initial service state and starts the background heartbeat management task.
  /// </summary>
  private void StartHeartbeat()
  {
    if (heartbeatTask is not null && !heartbeatTask.IsCompleted) {
      logger.Warn(StringResolver.GetString(1124921249), machineName, StringResolver.GetString(1124920810));
      return;
    }

    logger.Info(StringResolver.GetString(1124921325), machineName, StringResolver.GetString(1124920810));

    // Initialize cancellation token first
    heartbeatCancellation = new CancellationTokenSource();
    currentStatus = GetServiceStatus();
    if (currentStatus.HasValue) {
      UpdateState(currentStatus.Value); // Initialize service state in database
    }

    // Start background heartbeat task
    heartbeatTask = Task.Run(RunHeartbeatLoop);

    logger.Info(StringResolver.GetString(1124921137), machineName, StringResolver.GetString(1124920810), currentStatus);
  }

  /// <summary>
  /// Stops the background service management task and performs cleanup.
  /// This method waits for the task to complete before returning.
  /// </summary>
  private void StopHeartbeat()
  {
    lock (syncRoot) {
      if (heartbeatCancellation is null || heartbeatTask is null) {
        logger.Warn(StringResolver.GetString(1124921170), machineName, StringResolver.GetString(1124920810));
        return;
      }

      logger.Info(StringResolver.GetString(1124920986), machineName, StringResolver.GetString(1124920810));

      // Signal cancellation
      heartbeatCancellation.Cancel();

      // Wait for task to complete (with timeout)
      try {
        heartbeatTask.Wait(heartbeatInterval);
      } catch (AggregateException ex) when (ex.InnerExceptions.All(inner => inner is TaskCanceledException)) {
        // Expected when cancellation is requested
      }

      // Dispose resources
      heartbeatCancellation.Dispose();
      heartbeatCancellation = null;
      heartbeatTask = null;

      logger.Info(StringResolver.GetString(1124921054), machineName, StringResolver.GetString(1124920810));
    }
  }

  /// <summary>
  /// Background heartbeat management method that runs every thirty seconds to monitor service state.
  /// This method detects state changes and persists them to the database.
  /// </summary>
  /// <param name="stoppingToken">Cancellation token to stop the background task.</param>
  private async Task MonitorLoopAsync(CancellationToken stoppingToken)
  {
    logger.Info(Properties.Resources.Ew);
    var interval = heartbeatInterval; // Check every 30 seconds

    try {
      while (!stoppingToken.IsCancellationRequested) {
        try {
          // Check for state changes
          ServiceControllerStatus? status = GetServiceStatus();

          // If state has changed, update database
          if (status.HasValue && status != currentStatus) {
            logger.Info(Properties.Resources.Ex, status, currentStatus);
            UpdateState(status.Value); // Update database with new state
          }

          // Wait for next check interval or cancellation
          await Task.Delay(interval, stoppingToken);
        } catch (OperationCanceledException) {
          // Expected during shutdown
          break;
        }
      }
    } catch (Exception ex) {
      logger.Error(ex, Properties.Resources.Ey);
    }

    logger.Info(Properties.Resources.Ez);
  }

  /// <summary>
  /// Disposes the service controller and stops the background management task.
  /// </summary>
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  private void Dispose(bool disposing)
  {
    if (disposed)
      return;

    if (disposing)
      StopHeartbeat();

    disposed = true;
  }

  private Task RunHeartbeatLoop()
  {
    return MonitorLoopAsync(heartbeatCancellation.Token);
  }
}
