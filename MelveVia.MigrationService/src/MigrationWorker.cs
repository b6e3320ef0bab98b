using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using ObbeNo.Common.Extensions;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.DbManager.Interfaces;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Crypto;
#if NOT_YET_BUILT
using ObbeNo.Domain.EventLogging.Interfaces;
#endif
using ObbeNo.Domain.Extensions;
#if NOT_YET_BUILT
using ObbeNo.Domain.HealthCheck;
#endif
using ObbeNo.Domain.Settings;
using ObbeNo.Domain.Utils;
using ObbeNo.Localization;
using ObbeNo.MasterService.ServiceSettings;
using ObbeNo.MigrationInterface;
using ObbeNo.MigrationInterface.Grpc;
using ObbeNo.ResultsProvider;
#if NOT_YET_BUILT
using ObbeNo.ToolsService.Common;
using MelveVia.Grpc.Common.Grpc.Common;
#endif
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
#if NOT_YET_BUILT
using MelveVia.Grpc.Common.Services;
#endif
using MelveVia.Grpc.Services.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
#if NOT_YET_BUILT
using MelveVia.Migrate.Common.Configs.Grpc;
#endif
using MelveVia.Migrate.Common.Exceptions;
#if NOT_YET_BUILT
using MelveVia.Migrate.Common.Models;
#endif
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.MetricsLogging;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.Report;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public sealed class MigrationWorker : BackgroundService
{
    private readonly IOptions<ServiceConfig> _serviceConfig;
    private readonly IOptions<FeatureSettings> _featureSettings;
    private readonly IPrimaryServiceGuard _primaryServiceGuard;
    private readonly IConfigurationDbManager _configurationDbManager;
    private readonly IDomainStatisticsSqlDbManager _domainStatisticsSqlDbManager;
    private readonly IDomainSqlDbManager _domainSqlDbManager;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IMigrationProcessInternalRepository _migrationProcessInternalRepository;
    private readonly IPrimaryMigrationService _primaryMigrationService;
    private readonly ISecondaryService _secondaryMigrationService;
    private readonly IEventsPublisher _eventsPublisher;
    private readonly IGrpcServicesFactory _grpcServicesFactory;
    private readonly IIdleConnectionRepository _idleConnectionRepository;
    private readonly IMigrationServicesRepository _migrationServicesRepository;
    private readonly IServiceSettingsResolver _serviceSettingsResolver;
    private readonly ICryptoManager _cryptoManager;
    private readonly IMetricsLogger _metricsLogger;
    private readonly IPeriodicMetricsScheduler _metricsScheduler;
    private readonly IVaultSemaphorePostgreSqlHelper _vaultSemaphoreHelper;
    private readonly TimeSpan OUTDATED_RECORDS_CLEANUP_INTERVAL = TimeSpan.FromHours(10);

    private CancellationTokenSource _cleanupCancellationTokenSource;
    private CancellationTokenSource _idleConnectionsCancellationTokenSource;
    private CancellationTokenSource _ramMetricsCancellationTokenSource;
    private CancellationTokenSource _redisMetricsCancellationTokenSource;
    private ManualResetEventSlim manualResetEvent;
    private CancellationTokenSource _pendingProcessorCancellationTokenSource;
    private CancellationTokenSource _retryExecuteTokenSource;
    /// <summary>
    /// Generated once per worker instance and passed to the pending-operations processor.
    /// </summary>
    private Guid migrationLogicalServiceId = Guid.NewGuid();
    private int onStartingSignalDelay;
    private IGrpcPrimaryMigrationService grpcPrimaryMigrationService;
    private IGrpcSecondaryMigrationService grpcSecondaryMigrationService;
    private IGrpcResultsLogsService grpcResultsLogsService;
    private bool mgmStarted;

    public MigrationWorker(IOptions<ServiceConfig> serviceConfig, IOptions<FeatureSettings> featureSettings, IPrimaryServiceGuard primaryServiceGuard, IConfigurationDbManager configurationDbManager, IDomainStatisticsSqlDbManager domainStatisticsSqlDbManager, IConnectionFactory connectionFactory, IMigrationProcessInternalRepository migrationProcessInternalRepository, IPrimaryMigrationService primaryMigrationService, ISecondaryService secondaryMigrationService, IEventsPublisher eventsPublisher, IGrpcServicesFactory grpcServicesFactory, IIdleConnectionRepository idleConnectionRepository, IMigrationServicesRepository migrationServicesRepository, IServiceSettingsResolver serviceSettingsResolver, ICryptoManager cryptoManager, IMetricsLogger metricsLogger, IPeriodicMetricsScheduler metricsScheduler, IVaultSemaphorePostgreSqlHelper vaultSemaphoreHelper, IDomainSqlDbManager domainSqlDbManager)
    {
        _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
        _featureSettings = featureSettings ?? throw new ArgumentNullException(nameof(featureSettings));
        _primaryServiceGuard = primaryServiceGuard ?? throw new ArgumentNullException(nameof(primaryServiceGuard));
        _configurationDbManager = configurationDbManager ?? throw new ArgumentNullException(nameof(configurationDbManager));
        _domainStatisticsSqlDbManager = domainStatisticsSqlDbManager ?? throw new ArgumentNullException(nameof(domainStatisticsSqlDbManager));
        _domainSqlDbManager = domainSqlDbManager ?? throw new ArgumentNullException(nameof(domainSqlDbManager));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _migrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
        _primaryMigrationService = primaryMigrationService ?? throw new ArgumentNullException(nameof(primaryMigrationService));
        _secondaryMigrationService = secondaryMigrationService ?? throw new ArgumentNullException(nameof(secondaryMigrationService));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _grpcServicesFactory = grpcServicesFactory ?? throw new ArgumentNullException(nameof(grpcServicesFactory));
        _idleConnectionRepository = idleConnectionRepository ?? throw new ArgumentNullException(nameof(idleConnectionRepository));
        _migrationServicesRepository = migrationServicesRepository ?? throw new ArgumentNullException(nameof(migrationServicesRepository));
        _serviceSettingsResolver = serviceSettingsResolver ?? throw new ArgumentNullException(nameof(serviceSettingsResolver));
        _cryptoManager = cryptoManager ?? throw new ArgumentNullException(nameof(cryptoManager));
        _metricsLogger = metricsLogger ?? throw new ArgumentNullException(nameof(metricsLogger));
        _metricsScheduler = metricsScheduler ?? throw new ArgumentNullException(nameof(metricsScheduler));
        _vaultSemaphoreHelper = vaultSemaphoreHelper ?? throw new ArgumentNullException(nameof(vaultSemaphoreHelper));
        manualResetEvent = new ManualResetEventSlim(false);
        // Read once at construction; later changes to the option do not alter the retry spacing.
        onStartingSignalDelay = _serviceConfig.Value.DelayBetweenStartAttemptsMilliseconds;
    }

    private static readonly Logger _logger = LogManager.GetLogger("MigrationService");

    protected override async Task ExecuteAsync(CancellationToken stopSignalToken)
    {
        try
        {
            if (_serviceConfig.Value.RunPrimaryService)
            {
                EnsureDatabasesUpToDate();
                UpdateDatabases();
                _logger.Info("Registering as primary service");
                _primaryServiceGuard.RegisterPrimaryService(true);
            }

            // The whole configuration object is serialized into the log at startup.
            _logger.Info("Loaded configuration: \r{0}\r", JsonSerializer.Serialize(_serviceConfig.Value));

            _logger.Info("Performing compatibility checks...");
            ValidateGeneralizationState();
            // Subscribed after the generalization check, so an unhandled exception raised during
            // that check is not written to the crash file by this handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            StartInternetExplorerService();
            // Runs before the guard check below, so matching processes on this machine are killed
            // before it is decided whether a primary service runs elsewhere.
            CheckPrimaryServiceRunning();
            if (_serviceConfig.Value.RunPrimaryService && _primaryServiceGuard.IsThereRunningPrimaryService())
            {
                // This changes the shared options value in place. From here on ApplyConfig and
                // StopProcesses read RunPrimaryService as false, so this instance starts and stops
                // only the secondary side.
                _serviceConfig.Value.RunPrimaryService = false;
                _logger.Warn("Another instance of the Primary Service is already running. Only the Secondary Service component will execute here.");
                _logger.WarnToEventLog("Another instance of the Primary Service is already running. Only the Secondary Service component will execute here.");
            }
            WaitUntilPrimaryServiceIsStarted();

            // Blocks until the host signals stop. Cancellation lands in the
            // OperationCanceledException handler, and the finally block then runs StopServices on
            // every exit path, including startup failures.
            await Task.Delay(Timeout.Infinite, stopSignalToken);
        }
        catch (OperationCanceledException)
        {
            _logger.InfoToEventLog("Service migration services were prepared for shutting down.");
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to start services");
            _logger.ErrorToEventLog(e, "Failed to start services");
            throw;
        }
        finally
        {
            StopServices();
        }
    }

    private void WaitUntilPrimaryServiceIsStarted()
    {
        // Starts the retry loop without awaiting it. Each ApplyConfig attempt in that loop sets
        // manualResetEvent, which releases one Wait below.
        ThreadsExtension.NoWaiting(InitStatusVerifier());

        int attempt;
        // Counts completed attempts, successful or not, and stops after MaxStartAttempts or once
        // mgmStarted is true. Only this wait is bounded. The background retry loop keeps calling
        // ApplyConfig every onStartingSignalDelay milliseconds until an attempt succeeds or
        // StopServices cancels it.
        for (attempt = 0; !mgmStarted && attempt < _serviceConfig.Value.MaxStartAttempts; attempt++)
        {
            _logger.Info("Attempt {0} of starting migration services", attempt + 1);
            manualResetEvent.Wait();
            // Reset right after Wait, so the next iteration blocks until the following attempt
            // signals. A Set arriving between Wait and Reset is lost, and that iteration then
            // waits for the attempt after it.
            manualResetEvent.Reset();
        }
    }

    private async Task InitStatusVerifier()
    {
        _retryExecuteTokenSource = new CancellationTokenSource();
        // Yields only after the token source has been assigned. The caller therefore returns at
        // once, and a cancel from CheckForApiStartAttempt or StopServices sees a non-null source.
        await Task.Yield();

        while (!_retryExecuteTokenSource.IsCancellationRequested)
        {
            CheckForApiStartAttempt();
            // After a successful start the token is already cancelled, so this delay throws
            // OperationCanceledException. That ends the task rather than leaving the loop through
            // its condition.
            await Task.Delay(onStartingSignalDelay, _retryExecuteTokenSource.Token);
        }
    }

    private void CheckForApiStartAttempt()
    {
        if (!mgmStarted)
        {
            try
            {
                ApplyConfig();
                // Set only after ApplyConfig returns without throwing. A partly applied
                // configuration that threw is tried again from the start on the next tick.
                mgmStarted = true;
                _retryExecuteTokenSource?.Cancel();
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Exception while checking for service API status.");
            }
            finally
            {
                // Signalled on success and failure alike, so the waiting loop counts every
                // attempt.
                manualResetEvent.Set();
            }
        }
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        try
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Creates the Logs folder under the common application data path first, so the append
            // below does not fail on a missing directory.
            Directory.CreateDirectory($"{folder}{Path.DirectorySeparatorChar}{VersionHelper.GetCloudMigratorAppFolder()}{Path.DirectorySeparatorChar}Logs");
            folder += $"{Path.DirectorySeparatorChar}{VersionHelper.GetCloudMigratorAppFolder()}{Path.DirectorySeparatorChar}Logs{Path.DirectorySeparatorChar}UnhandledExceptions.txt";

            var ex = e.ExceptionObject as Exception;
            var sb = new StringBuilder("---");
            sb.AppendLine();
            sb.AppendLine($"Process: {Process.GetCurrentProcess().ProcessName}");
            sb.AppendLine($"Version: {VersionHelper.GetInfoAppVersionString()}");
            sb.AppendLine($"Time: {DateTime.Now}");
            sb.AppendLine($"Host: {Environment.MachineName}");
            sb.AppendLine($"OS: {Environment.OSVersion}");
            sb.AppendLine($"64Bit: {Environment.Is64BitProcess}");
            sb.AppendLine("---");

            if (ex == null)
            {
                sb.AppendLine("Unknown exception was triggered");
            }
            else
            {
                sb.AppendLine($"Source: {ex.Source}");
                sb.AppendLine($"Method: {ex.TargetSite}");
                sb.AppendLine($"Code: {ex.HResult}");
                sb.AppendLine($"Message: {ex.Message}");
                sb.AppendLine(ex.StackTrace);

                _logger.ErrorToEventLog(ex, $"Unhandled exception in service: {ex.Message}");
            }

            // AppendAllText creates the file if it is missing. Each crash adds a block starting
            // with "---".
            File.AppendAllText(folder, sb.ToString());
        }
        catch (Exception)
        {
            //ignore
        }

        // Runs regardless of whether the crash details were written.
        StopProcesses(true);
    }

    private void EnsureDatabasesUpToDate()
    {
        try
        {
            _configurationDbManager.EnsureAllDatabasesUpToDate(false);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed checking/upgrading databases");
            // Reverts and then rethrows, so the caller still sees the original failure.
            _configurationDbManager.RevertToPreviousVersion();
            throw;
        }
    }

    private void UpdateDatabases()
    {
        try
        {
            _logger.Debug("Ensuring master DB is up to date...");
            _domainStatisticsSqlDbManager.EnsureDbUpToDate(false, false);
            _domainSqlDbManager.EnsureAllDatabasesUpToDate(false);
            _logger.Debug("Ensured master DB is up to date.");
        }
        catch (Exception e)
        {
            // Errors are logged only; callers continue as if the update succeeded.
            _logger.Error(e, "Failed to update master DB.");
        }
    }

    private void ValidateGeneralizationState()
    {
        int? generalizationState = null;
        // The check is retried using this manual configuration before the failure propagates and
        // ExecuteAsync gives up starting.
        var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 30000, 10000));
        retryExecuter.Execute(() =>
        {
            generalizationState = RegistryHelper.GetGeneralizationState();
            // A missing registry value (null) passes. Any other value than 7 throws, so the retry
            // repeats the check.
            if (generalizationState.HasValue && generalizationState.Value != 7)
            {
                throw new InvalidOperationException($"The machine generalization state is {generalizationState}. The service can only run once the machine has been completely generalized.");
            }

            _logger.Debug("Machine generalization state: {0}", generalizationState);
        }, "Checking machine generalization state", false, false);
    }

    private void ApplyConfig()
    {
        var startedServices = new List<string>();
        PrimaryServiceSettings primaryServiceSettings = null;
        if (_serviceConfig.Value.RunPrimaryService)
        {
            _logger.Info("Checking service settings...");
            _serviceSettingsResolver.CheckServiceSettings();
            _logger.Info("Loading settings for this service...");
            primaryServiceSettings = _serviceSettingsResolver.GetPrimaryServiceSettings();
            WebRequestHelper.SetSSLValidation(primaryServiceSettings.ValidateSslCerts);
            SetRedisSettings(primaryServiceSettings.RedisLocation);
            EnsureGlobalSettingsAreUpToDate();
            grpcPrimaryMigrationService?.Stop().Wait();
            grpcPrimaryMigrationService = _grpcServicesFactory.BuildGrpcPrimaryMigrationService();
            grpcPrimaryMigrationService.Start();
            _primaryMigrationService.Initialize();
            // The cleanup, idle-connection and metrics loops start only on the primary side, so
            // their token sources stay null on a secondary-only instance. StopServices therefore
            // cancels them with null-conditional calls.
            StartOutdatedRecordsCleanup();
            // Idle-connection tracking queries are issued only for PostgreSQL.
            if (_connectionFactory.DatabaseProvider == DatabaseProvider.PostgreSQL)
            {
                StartIdleConnectionTracker();
            }
            StartRedisMetricsLogger();
            _vaultSemaphoreHelper.TruncateLockTable();
            _logger.Info("Primary migration service configuration loaded.");
            startedServices.Add("Primary migration service configuration");
        }

        // The secondary part runs on any non-primary instance, and on a primary instance only when
        // its settings enable RunSecondaryService.
        if ((_serviceConfig.Value.RunPrimaryService && primaryServiceSettings?.RunSecondaryService == true) || !_serviceConfig.Value.RunPrimaryService)
        {
            // A non-primary instance loads settings keyed by this machine name. A primary instance
            // reuses the settings already loaded above.
            var secondarySetting = !_serviceConfig.Value.RunPrimaryService ? _serviceSettingsResolver.GetSecondaryServiceSettings(Environment.MachineName) : primaryServiceSettings ?? _serviceSettingsResolver.GetPrimaryServiceSettings();
            WebRequestHelper.SetSSLValidation(secondarySetting.ValidateSslCerts);
            _logger.Info("Secondary migration service configuration loaded.");
            grpcSecondaryMigrationService?.Stop().Wait();
            grpcSecondaryMigrationService = _grpcServicesFactory.BuildGrpcSecondaryMigrationService();
            grpcSecondaryMigrationService.Start();
            StartMigrationProcessPending(_serviceConfig.Value.RunPrimaryService, secondarySetting.MaxMigrationProcessesPerService);
            _logger.Info("Results/Logs migration service started.");
            startedServices.Add("Secondary migration service");
        }

        // Started in every configuration, after the primary and secondary parts, and told whether
        // this instance is primary.
        grpcResultsLogsService = _grpcServicesFactory.BuildResultsLogsService(_serviceConfig.Value.RunPrimaryService);
        grpcResultsLogsService.Start();
        _logger.InfoToEventLog($"{VersionHelper.GetCloudMigratorVersionName()} has started and the following services were loaded: {string.Join(",", startedServices)}");
    }

    private void EnsureGlobalSettingsAreUpToDate()
    {
        try
        {
            var globalSettings = new GlobalSettings(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
            globalSettings.Load();
            // Re-encryption runs when the stored version is empty or differs from the latest. The
            // new version is saved only after ReEncryptData reports success, so a failed run
            // leaves the old version and the whole upgrade is attempted again on the next start
            // attempt.
            if (string.IsNullOrEmpty(globalSettings.EncryptionVersion) || globalSettings.EncryptionVersion != GlobalConsts.LATEST_ENCRYPTION_VERSION)
            {
                globalSettings.CheckSchema();

                var result = _cryptoManager.ReEncryptData();
                // A false result becomes an exception so that ApplyConfig fails and mgmStarted
                // stays false.
                if (!result) { throw new ReEncryptionFailedException(); }

                globalSettings.EncryptionVersion = GlobalConsts.LATEST_ENCRYPTION_VERSION;
                globalSettings.Save();

                // Runs only after the new encryption version is saved.
                _migrationProcessInternalRepository.Cleanup();

                _logger.Debug("Upgraded DB to encryption version {0}", globalSettings.EncryptionVersion);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error while setting global settings.");
            throw;
        }
    }

    private void CheckPrimaryServiceRunning()
    {
        try
        {
            var processes = Process.GetProcesses();

            foreach (var process in processes)
            {
                var processFileName = string.Empty;

                try
                {
                    // MainModule access may throw, for example when the service account lacks
                    // rights. In that case the name stays empty and is still compared below; only
                    // a null module name is skipped.
                    processFileName = process.MainModule?.ModuleName;
                }
                catch
                {
                    //ignored - may have no access depending on account running the service
                }

                if (processFileName == null)
                {
                    continue;
                }

                // Processes named PRIMARY_SERVICE_PROCESS_NAME are always killed. Processes named
                // SERVICEPROCESS_NAME are killed only when this instance is configured as primary.
                if (Constants.PRIMARY_SERVICE_PROCESS_NAME.Equals(processFileName)
                    || (_serviceConfig.Value.RunPrimaryService && Constants.SERVICEPROCESS_NAME.Equals(processFileName)))
                {
                    KillProcess(process, processFileName);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure while enumerating processes is logged without rethrowing, so startup
            // continues.
            _logger.Error("Exception while shutting down process: {0}", ex.Message);
        }
    }

    internal static void KillProcess(Process process, string executableName)
    {
        try
        {
            _logger.Info("Shutting down Process {0}: {1}", executableName, process.Id);
            // A kill failure is logged as a warning and the scan moves on to the remaining
            // processes.
            process.Kill();
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, $"Failed to shut down process: {executableName}");
        }
    }

    private static void StartInternetExplorerService()
    {
        try
        {
            _logger.Debug("Starting Internet Explorer Service.");
            // Fire-and-forget: the net.exe process is not awaited and its exit code is not
            // checked. Only a failure to launch it is logged.
            Process.Start("net.exe",
                "start \"Internet Explorer ETW Collector Service\"");
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to start Internet Explorer Service: {0}", ex.Message);
        }
    }

    private void StartMigrationProcessPending(bool userPrimaryService, uint autostart)
    {
        _pendingProcessorCancellationTokenSource?.Cancel();
        _pendingProcessorCancellationTokenSource = new CancellationTokenSource();
        // The task is discarded, so an exception thrown by ExecutePendingOperationsForMigrations
        // is not observed here. LongRunning gives the loop its own thread instead of a pool
        // thread.
        _ = Task.Factory.StartNew(() => _migrationServicesRepository.ExecutePendingOperationsForMigrations(userPrimaryService, autostart, _pendingProcessorCancellationTokenSource.Token, migrationLogicalServiceId), TaskCreationOptions.LongRunning);
    }

    private void SetRedisSettings(string redisLocation)
    {
        try
        {
            var globalSettings = new GlobalSettings(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
            globalSettings.Load();
            globalSettings.CheckSchema();

            // Case-insensitive comparison. An empty or null location from the settings keeps the
            // stored value, while the installer URL, instance id and feature flag below are
            // rewritten on every call.
            if (!string.IsNullOrEmpty(redisLocation) && string.Compare(globalSettings.RedisLocation, redisLocation, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                globalSettings.RedisLocation = redisLocation;
                _logger.Debug("Updated redis in settings to {0}", redisLocation);
            }

            globalSettings.InstallerUrl = VersionHelper.BuildInstallerUrl();
            // The instance id is stored only in encrypted form.
            globalSettings.Inst = ConfigurationPreprocessor.EncryptKey(InstanceHelper.GetInstanceId());
            globalSettings.FeatureDummyPlatformEnabled = _featureSettings.Value.FeatureDummyPlatformEnabled;
            globalSettings.Save();
        }
        catch (Exception ex)
        {
            // Errors are logged but not rethrown, so a failed save does not stop ApplyConfig.
            _logger.Error(ex, "Error while setting redis settings");
        }
    }

    private void StopServices()
    {
        try
        {
            if (_serviceConfig.Value.RunPrimaryService)
            {
                // Published only by the primary instance, before any token is cancelled.
                _eventsPublisher.PublishSecondaryServiceStoppedEvent();
            }

            _logger.InfoToEventLog("Stopping migration processes");
            // Each loop is cancelled before its source is disposed. Loops still checking
            // IsCancellationRequested on a disposed source rely on that property not throwing
            // after disposal.
            _pendingProcessorCancellationTokenSource?.Cancel();
            _pendingProcessorCancellationTokenSource?.Dispose();
            _cleanupCancellationTokenSource?.Cancel();
            _cleanupCancellationTokenSource?.Dispose();
            _idleConnectionsCancellationTokenSource?.Cancel();
            _idleConnectionsCancellationTokenSource?.Dispose();
            _ramMetricsCancellationTokenSource?.Cancel();
            _ramMetricsCancellationTokenSource?.Dispose();
            _redisMetricsCancellationTokenSource?.Cancel();
            _redisMetricsCancellationTokenSource?.Dispose();
            _retryExecuteTokenSource?.Cancel();
            _retryExecuteTokenSource?.Dispose();
            // The gRPC services and migration services are stopped after the background loops are
            // cancelled.
            StopProcesses(true);
            // Disposed after the retry loop is cancelled, since CheckForApiStartAttempt calls Set
            // on it.
            manualResetEvent.Dispose();
            RedisConnectionHelper.Shutdown();
            _logger.InfoToEventLog("Migration services were stopped");
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed stopping migration services: {0}", e.Message);
            // Rethrown from the finally block of ExecuteAsync, where it replaces any exception
            // already propagating.
            throw;
        }
    }

    private void StopProcesses(bool isDisposing)
    {
        try
        {
            // On a primary instance this reads the settings again during shutdown, which can
            // throw. The outer handler catches that, so the secondary and primary stop steps are
            // both skipped, but the process still closes.
            if (!_serviceConfig.Value.RunPrimaryService || _serviceSettingsResolver.GetPrimaryServiceSettings().RunSecondaryService)
            {
                try
                {
                    grpcSecondaryMigrationService?.Stop();
                    // Only implementations of ISecondaryMigrationService are disposed; other
                    // ISecondaryService implementations are left as they are.
                    if (_secondaryMigrationService is ISecondaryMigrationService migrationService)
                    {
                        _logger.Info("Shutting down secondary service.");
                        migrationService.Dispose(isDisposing);
                    }
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Failed disposing secondary service.");
                }
            }

            if (_serviceConfig.Value.RunPrimaryService)
            {
                try
                {
                    grpcPrimaryMigrationService?.Stop();
                    if (_primaryMigrationService != null)
                    {
                        _logger.Info("Shutting down primary service.");
                        _primaryMigrationService.Dispose(isDisposing);
                    }
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Failed disposing primary service.");
                }
            }

            // The guard is disposed only if its implementation is IDisposable; otherwise the cast
            // yields null and nothing happens.
            DisposeObject(_primaryServiceGuard as IDisposable);
            grpcResultsLogsService?.Stop();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed disposing services. Service will close itself anyway.");
        }
    }

    private static void DisposeObject(IDisposable o)
    {
        o?.Dispose();
    }

    private void StartOutdatedRecordsCleanup()
    {
        _cleanupCancellationTokenSource = new CancellationTokenSource();
        _ = Task.Factory.StartNew(() => OutdatedRecordsCleanupLoop(), TaskCreationOptions.LongRunning);
    }

    private void StartIdleConnectionTracker()
    {
        _idleConnectionsCancellationTokenSource = new CancellationTokenSource();
        var loggingInterval = GetIdleLoggingInterval();
        _ = Task.Factory.StartNew(() => IdleConnectionTracker(loggingInterval), TaskCreationOptions.LongRunning);

        // The configured value is in minutes, for example 15 gives a 15-minute logging interval.
        TimeSpan GetIdleLoggingInterval() => TimeSpan.FromMinutes(_serviceConfig.Value.TrackPostgreIdleConnectionsInterval);
    }

    private void StartRedisMetricsLogger()
    {
        try
        {
            // The connection is fetched once and shared by every Redis memory sample. If fetching
            // it throws, neither metrics loop is started and the RAM and Redis token sources stay
            // null.
            var redisConnection = RedisConnectionHelper.GetCachedConnection(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider, "MigrationService", null);

            _ramMetricsCancellationTokenSource = new CancellationTokenSource();
            _redisMetricsCancellationTokenSource = new CancellationTokenSource();

            // Both intervals are configured in seconds.
            var ramInterval = TimeSpan.FromSeconds(_serviceConfig.Value.RamMetricsLoggingIntervalSeconds);
            var redisInterval = TimeSpan.FromSeconds(_serviceConfig.Value.RedisMetricsLoggingIntervalSeconds);

            _metricsScheduler.Start(() => LogRamUsage(), ramInterval, _ramMetricsCancellationTokenSource.Token);
            _metricsScheduler.Start(() => LogRedisMemory(redisConnection), redisInterval, _redisMetricsCancellationTokenSource.Token);
        }
        catch (Exception e)
        {
            _logger.Warn(e, "Unable to start redis metrics logger");
        }
    }

    private Task LogRamUsage()
    {
        _metricsLogger.LogProcessRamUsage();
        return Task.CompletedTask;
    }

    private Task LogRedisMemory(StackExchange.Redis.ConnectionMultiplexer redisConnection)
    {
        _metricsLogger.LogRedisMemoryUsage(redisConnection);
        return Task.CompletedTask;
    }

    private async Task OutdatedRecordsCleanupLoop()
    {
        _logger.Info("Outdated records cleanup scheduled every {0}", OUTDATED_RECORDS_CLEANUP_INTERVAL);

        while (!_cleanupCancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                // Waits before the first deletion, so the first cleanup happens one full interval
                // (10 hours) after start.
                await Task.Delay(OUTDATED_RECORDS_CLEANUP_INTERVAL, _cleanupCancellationTokenSource.Token);
                _migrationServicesRepository.DeleteOutdated(10);
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Outdated records cleanup task has been cancelled.");
                break;
            }
            catch (Exception ex)
            {
                // Other errors are logged and the loop continues with the next interval.
                _logger.Error(ex, "Error while deleting outdated records");
            }
        }

        _logger.Info("Outdated records cleanup stopped.");
    }

    private async Task IdleConnectionTracker(TimeSpan loggingInterval)
    {
        // Only connections idle longer than 60 minutes are listed individually; the total count
        // includes every idle connection.
        Func<IdleConnectionInfoEntry, bool> bigIdleConnectionPredicate = c => c.IdleTime > TimeSpan.FromMinutes(60);

        while (!_idleConnectionsCancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                var idleConnections = _idleConnectionRepository.GetIdleConnections();
                var filteredIdleConnections = idleConnections.Where(bigIdleConnectionPredicate).ToList();
                var sb = new StringBuilder("Idle connections:");
                sb.AppendLine();
                sb.AppendLine($"Total count: {idleConnections.Count}");
                if (filteredIdleConnections.Count > 0)
                {
                    sb.AppendLine($"Long idle connections [{filteredIdleConnections.Count}]");
                    foreach (var connection in filteredIdleConnections)
                    {
                        sb.AppendLine($"pid: {connection.Pid} username: {connection.UserName} appname: {connection.ApplicationName} query: {connection.Query}");
                    }
                }

                _logger.Debug(sb);
                // The wait comes after logging, so the first report is written right when tracking
                // starts.
                await Task.Delay(loggingInterval, _idleConnectionsCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Idle connection task has been cancelled.");
                break;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while monitoring connections");
            }
        }
    }
}
