/*
 * Runs a migration by starting one worker process per user and watching those processes until
 * every one has exited. Process logs start-up data, resets shared state and then calls
 * ProcessInternal, which builds the user list, does platform setup, starts the volume-cap watch
 * and launches users no faster than MaxUserThreads allows. A monitor thread started from
 * ProcessInternal polls _processList and turns each exited process into a final status, a crash
 * restart or a removal. When the list is empty and dispatching has finished, it sets the final
 * state and calls EndMigration. Stop, StopUser and the volume-cap handler set stop flags and kill
 * processes, and the monitor reports the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.MigrationProcess.CheckItemState;
using MelveVia.Migrate.Migration.MigrationProcess.Interfaces;
using MelveVia.Migrate.Migration.MigrationProcess.Powershell;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ObbeNo.Common.Models.VolumeCap;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models.MigrationReadiness;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.VolumeSizeValidator;
using ObbeNo.MigrationInterface;
using RestSharp;
using NLog;
using TotalStatistics = MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics;

namespace MelveVia.Migrate.Migration.MigrationProcess.Controllers;

public partial class ThreadController : ThreadControllerBase, IThreadController
{
    #region Constants

    /// <summary>
    /// The monitor thread's name is built from this constant: "MigrationWorker.exe" plus "Monitor".
    /// </summary>
    public const string StrMigrationWorker = "MigrationWorker.exe";

    #endregion

    #region Fields

    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Holds the result of the last init script run. It is static, so every ThreadController in the
    /// process shares it, and ProcessInternal reads it right after RunInitScript.
    /// </summary>
    private static bool _blnScriptIsOk = true;

    private static readonly object _lockObject = new();

    /// <summary>
    /// Running worker processes, keyed by user import name, which is how StopUser, RestartUser and
    /// the monitor look them up. Stop paths and the monitor loop change or walk it under
    /// _processListLock.
    /// </summary>
    private readonly Dictionary<string, Process> _processList = new();

    private readonly object _processListLock = new();

    private readonly UpdateUserDelegate _updateDelegate;

    private readonly IVolumeSizeValidator _volumeSizeValidator;

    private readonly IStatisticsManager _statisticsManager;

    private readonly ThreadControllerParameters _parameters;

    /// <summary>
    /// Keeps the monitor loop alive while ProcessInternal is still launching users, even when
    /// _processList is briefly empty. It is cleared when dispatching ends or is stopped.
    /// </summary>
    private bool _bFirstTime = true;

    /// <summary>
    /// Backs IsAlive. The monitor clears it after its loop ends, and ProcessInternal clears it when
    /// it exits early.
    /// </summary>
    private bool _blnIsMigrationRunning = true;

    /// <summary>
    /// Created once, when ProcessInternal reaches the first user, so one monitor serves the whole
    /// run.
    /// </summary>
    private Thread _WorkerProcessThread;

    /// <summary>
    /// Counts monitor passes between memory flushes; see CheckMemoryUsage.
    /// </summary>
    private long _memoryCountCheck;
    private GoogleAdminService _gAdmin;
    private GoogleAdminService _gExportAdmin;
    private GoogleCalendarResourceService _gCalendarResource;

    /// <summary>
    /// The constructor always overwrites this with the configured export platform, so the
    /// initializer value never survives construction.
    /// </summary>
    private readonly MigrationPlatformExport _migrationPlatformExport = MigrationPlatformExport.ExchangeOnPremisePsh;
    /// <summary>
    /// Local time. The elapsed-time and duration calculations convert it to UTC before subtracting
    /// it from UtcNow.
    /// </summary>
    protected DateTime _startTime = DateTime.Now;

    /// <summary>
    /// Users whose stop came through StopUser. The monitor reads this set to report an exited
    /// process as stopped rather than crashed, then removes the entry.
    /// </summary>
    private readonly HashSet<string> _userMigrationStopRequested = new();

    #endregion

    #region Constructors

    /// <summary>
    /// Takes the callback, auto-start flag and services from the parameters and subscribes to
    /// volume status changes, so a storage cap being reached can stop this run.
    /// </summary>
    public ThreadController(ThreadControllerParameters parameters) : base(parameters.Configuration,
        parameters.TotalStatisticsSchema, parameters.StatisticsManager)
    {
        _parameters = parameters;
        _updateDelegate = _parameters.Callback;
        _migrationPlatformExport = _parameters.Configuration.MigrationPlatform;
        _autoStart = _parameters.AutoStart;
        _blnIsMigrationRunning = true;

        _volumeSizeValidator = _parameters.VolumeSizeValidator;
        _volumeSizeValidator.OnStatusChanged += OnVolumeStatusChanged;
        _statisticsManager = _parameters.StatisticsManager;
    }

    /// <summary>
    /// Reacts only when a status is Reached; any other status is ignored. Exceptions are logged and
    /// swallowed, so a failed stop does not propagate back into the validator that raised the
    /// event.
    /// </summary>
    private void OnVolumeStatusChanged(object? sender, VolumeStatusChangedEventArgs e)
    {
        try
        {
            _logger.Trace("[ThreadController.OnVolumeStatusChanged]");

            if (e == null) return;

            if (e.State?.Status != VolumeCapStatus.Reached) return;

            _logger.Warn("Max descendants storage size limit reached for [{ImportDomain}]", _configuration.ImportDomain);

            StopOnVolumeCapReached();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "[ThreadController.OnVolumeStatusChanged] - Failed to stop migration");
        }
    }

    #endregion

    #region Properties

    public override bool IsAlive => _blnIsMigrationRunning;

    /// <summary>
    /// True while users are still being created or any worker process entry remains, including
    /// processes that have exited but have not yet been collected by the monitor.
    /// </summary>
    public override bool HasExportUsers => CreatingUsers.Count > 0 || _processList.Count > 0;
    public override int CurrentlyProcessingUsersCount => _processList.Count;

    /// <summary>
    /// Example: a start of 10:00 local time in a UTC+2 zone becomes 08:00 UTC, so at 08:30 UTC the
    /// result is 30 minutes.
    /// </summary>
    public override TimeSpan ElapsedTime => DateTime.UtcNow - _startTime.ToUniversalTime();

    public VolumeCapState VolumeState => _parameters.VolumeSizeValidator.GetState(_configuration.ApplicationName);

    #endregion

    #region Methods

    /// <summary>
    /// Runs synchronously until every user has been handed to a worker process, because
    /// ProcessInternal blocks in its throttling loop. Finishing the run is left to the monitor
    /// thread.
    /// </summary>
    public override void Process(string key)
    {
        _cachedState = MigrationProcessState.Processing;
        base.Process(key);
        // Reset after base.Process, so elapsed times and ExportDuration are measured from this
        // run's start.
        _startTime = DateTime.Now;

        StartMigration(_configuration, _parameters.ReadinessRepository, isDesktop: _parameters.IsDesktop);

        CurrentlyProcessingUsers.Clear();

        // Auto-start is inverted here, so the flag passed to ClearAndCreate is true only when the
        // run was not auto-started.
        ClearAndCreate(_configuration, !_autoStart);

        ProcessInternal();
    }

    /// <summary>
    /// Marks the run as Failed with the volume-cap reason before killing processes. The monitor
    /// then reports each stopped user with the volume-cap status.
    /// </summary>
    private void StopOnVolumeCapReached()
    {
        StopReason = StopReason.Volume_Cap_Reached;
        _cachedState = MigrationProcessState.Failed;
        StopMigration();
    }

    /// <summary>
    /// A requested stop: the state becomes Stopping, and the monitor later settles it as Finished
    /// because the reason is Scheduled.
    /// </summary>
    public override void Stop()
    {
        StopReason = StopReason.Scheduled;
        _cachedState = MigrationProcessState.Stopping;
        StopMigration();
    }

    /// <summary>
    /// Setting the global stop flag makes ProcessInternal stop launching users and makes the
    /// monitor treat every later exit as a stop. Processes that have already exited are skipped so
    /// Kill is not called on them.
    /// </summary>
    private void StopMigration()
    {
        Core.Controller.Stop = true;

        lock (_processListLock)
        {
            foreach (var key in _processList.Keys)
                if (!_processList[key].HasExited)
                    _processList[key].Kill();
        }
    }

    /// <summary>
    /// Records the user first, so that when the killed process exits the monitor reports it as
    /// stopped and does not treat it as a crash and restart it. Both steps are done under the
    /// process lock that the monitor also uses.
    /// </summary>
    public override void StopUser(string userId)
    {
        lock (_processListLock)
        {
            if (!_userMigrationStopRequested.Contains(userId)) _userMigrationStopRequested.Add(userId);
            if (_processList.ContainsKey(userId) && !_processList[userId].HasExited) _processList[userId].Kill();
        }
    }

    /// <summary>
    /// Reads the Release value from the 32-bit registry view of the .NET Framework 4 Full setup
    /// key. "Unknown" is returned when the key or the value is missing.
    /// </summary>
    private static string GetNetFrameworkVersion()
    {
        using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                   .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
        {
            var release = key?.GetValue("Release");
            return release != null ? GetNetFrameworkVersionName((int)release) : "Unknown";
        }
    }

    /// <summary>
    /// Collects machine and readiness details, sends the start telemetry event when enabled and
    /// writes a start banner to the log. It is static so other callers can pass their own server
    /// count.
    /// </summary>
    public static void StartMigration(Configuration configuration,
        IMigrationReadinessRepository readinessRepository, int slaveCount = 1, bool isDesktop = false)
    {
        // Desktop runs use a fixed id that never parses as a GUID, so readiness is never loaded
        // for them.
        var appId = isDesktop ? "desktop" : configuration.ApplicationName;
        MigrationReadinessEntry readiness = null;
        if (Guid.TryParse(appId, out var appIdGuid) && readinessRepository is not null && isDesktop is false)
            readiness = readinessRepository.Get(appIdGuid);
        else
            _logger.Warn("Skipping readiness load — ApplicationName looks like a COM property name rather than a GUID. ApplicationName: {ApplicationName}",
                appId);
        var systemInfoHelper = new SystemInfoHelper();
        var netFrameworkVersion = GetNetFrameworkVersion();
        // The telemetry payload takes completion and warnings straight from the readiness entry.
        // The status and warning logged below are the values worked out in the next block.
        var startingData = MigrationStartingData.Create(configuration, readiness?.IsCompleted ?? false,
            readiness?.Warnings ?? MigrationReadinessWarning.None, netFrameworkVersion, systemInfoHelper.GetCpu(),
            systemInfoHelper.GetNumberOfCores(), systemInfoHelper.GetMaxClockSpeed(), systemInfoHelper.GetFreeSpace(),
            systemInfoHelper.GetTotalSpace(), systemInfoHelper.GetMemory(), systemInfoHelper.GetTimeZone(),
            systemInfoHelper.IsAdjustedForDaylightSavingTimeAutomatically());

        var status = MigrationReadinessStatus.Unknown;
        var warning = MigrationReadinessWarning.None;

        DateTime? dateUtc = null;
        try
        {
            if (readiness != null && isDesktop is false)
            {
                var configChangedOn = readiness.ConfigurationChangedOn;
                var completedDate = readiness.CompletedDate;

                // A configuration changed after the last readiness completion makes the result
                // stale. Example: changed at 10:00 and completed at 09:00 gives ResyncRequired,
                // with the warning left as None and no date logged.
                if (configChangedOn.HasValue && completedDate.HasValue && configChangedOn.Value > completedDate.Value)
                {
                    status = MigrationReadinessStatus.ResyncRequired;
                }
                else
                {
                    status = readiness.Status;
                    warning = readiness.Warnings;
                    dateUtc = readiness.CompletedDate;
                }
            }
        }
        catch (Exception readinessEx)
        {
            _logger.Warn(readinessEx, "Failed to parse readiness completed date for logging");
        }

        startingData.ServerCount = slaveCount;

        // The start event goes out only when checks-only mode is off and sending migration data is
        // enabled.
        if (!CheckUsersOnly && configuration.SendMigrationData)
            SendStartMigration(startingData, "/v1/started", "Start");

        _logger.Info("*************************************");
        _logger.Info("Application: {VersionName}, Version: {StartingDataVersion}",
            VersionHelper.GetCloudMigratorVersionName(), startingData.Version);
        _logger.Info("IsMigrationRunningAsMultiserver = {StartingDataIsMultiserver}", startingData.IsMultiserver);
        _logger.Info("CPU: {StartingDataCpuSpeed} GHz / {StartingDataCpuCores} Cores", startingData.CpuSpeed, startingData.CpuCores);
        _logger.Info("CPUClockSpeed: {StartingDataCpuClockSpeed} GHz", startingData.CpuClockSpeed);
        _logger.Info("Free memory: {StartingDataMemory} MB", startingData.Memory);
        _logger.Info("Free disk space: {StartingDataFreeDiskSpace} MB", startingData.FreeDiskSpace);
        _logger.Info("Total disk space: {StartingDataTotalDiskSpace} MB", startingData.TotalDiskSpace);
        _logger.Info("Start migration: {DateTime}", DateTime.Now);
        _logger.Info("TimeZone: {StartingDataTimeZone}", startingData.TimeZone);
        _logger.Info("AdjustForDaylightSavings: {StartingDataAdjustForDaylightSavings}", startingData.AdjustForDaylightSavings);
        _logger.Info("SourcePlatform : {StartingDataSourcePlatform}", startingData.SourcePlatform);
        _logger.Info("DestinationPlatform : {StartingDataDestinationPlatform}", startingData.DestinationPlatform);
        _logger.Info("License: {StartingDataLicense}", startingData.Domain);
        if (!string.IsNullOrEmpty(configuration.OriginalConfigLocation))
            _logger.Info("Config File {OriginalConfigLocation}", configuration.OriginalConfigLocation);

        _logger.Info("OperatingSystem: {StartingDataOperatingSystem}", startingData.OperatingSystem);
        _logger.Info("PlatformArchitecture: {StartingDataPlatformArchitecture}", startingData.PlatformArchitecture);
        _logger.Info("Net Framework Version: {StartingDataDotNetRuntime}", startingData.NetFrameworkVersion);
        _logger.Info("Readiness: {Status}", status);
        _logger.Info("Readiness Warning: {Warning}", warning);
        if (dateUtc != null)
            _logger.Info("Previous App ReadinessUtc: {DateUtc}", dateUtc.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
        _logger.Info("Trace Level: {DebugLevel}", configuration.TraceLevel);
        _logger.Info("*************************************");
    }

    /// <summary>
    /// Runs the finalize script for Exchange web-services imports, sends the completion telemetry
    /// and logs an end banner. A failing script is logged and does not stop the rest from running.
    /// </summary>
    public static void EndMigration(IStatisticsManager statisticsManager, Configuration configuration,
        TotalStatistics totalStats,
        bool checkUsersOnly, bool createUser, TimeSpan totalTime, StopReason stopReason, int slaveCount = 1)
    {
        try
        {
            if (configuration.IsExchangeWsImport())
                MigrationPowershellUtil.TryRunFinalizeScript(statisticsManager, configuration,
                    checkUsersOnly, createUser, true);
        }
        catch (Exception ex)
        {
            _logger.Error("Error running Post-Migration Finalize Scripts. {Message}", ex.Message);
        }

        // Total time is truncated to whole seconds; 90.7 seconds is sent as 90.
        if (!CheckUsersOnly && configuration.SendMigrationData)
        {
            var data = SetMigrationData(configuration, totalStats, (long)totalTime.TotalSeconds, slaveCount);
            SendStartMigration(data, "/v1/completed", "Stop");
        }

        _logger.Info("*************************************");
        _logger.Info("Application: {InfoAppVersionString}", VersionHelper.GetInfoAppVersionString());
        _logger.Info("Stop reason: {StopReason}", stopReason.ToString("f"));
        _logger.Info("End migration: {Now}", DateTime.Now.ToUniversalTime().ToString());
        _logger.Info("Time elapsed: {TotalTime}", totalTime);
        _logger.Info("*************************************");
    }

    /// <summary>
    /// Posts the data as a camel-cased JSON body on a new thread, so the caller is never held up by
    /// the 60-second timeout. Failures are only logged. The thread is not marked as a background
    /// thread, so a pending send can keep the process running until it completes.
    /// </summary>
    private static void SendStartMigration(object data, string uri, string type)
    {
        var worker = new Thread(() =>
        {
            try
            {
                _logger.Debug("[SendStartMigration] - Send {Type} event", type);

                var client = RestClientFactory.CreateRestClient(new RestClientOptions("https://telemetry.example")
                {
                    Timeout = TimeSpan.FromMilliseconds(60000),
                    UserAgent = VersionHelper.GetUserAgent()
                });
                var request = new RestRequest(uri, Method.Post);
                request.AddParameter("application/json",
                    JsonConvert.SerializeObject(data, new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    }),
                    ParameterType.RequestBody);
                var response = client.Execute(request);

                _logger.Debug("[SendStartMigration] Response to {Type} event: {ResponseStatusCode}", type,
                    response.StatusCode);
            }
            catch (Exception ex)
            {
                _logger.Warn("Failed to send {Type}. Information: {Message}", type, ex.Message);
            }
        });

        worker.Start();
    }

    /// <summary>
    /// Maps the run totals into the telemetry shape. A null license key becomes an empty string,
    /// and the architecture and online values are fixed.
    /// </summary>
    private static MigrationData SetMigrationData(Configuration configuration, TotalStatistics totalStats, long totalTime,
        int slaveCount)
    {
        return new MigrationData
        {
            DomainId = configuration.LicenseKey ?? string.Empty,
            Version = VersionHelper.GetAppVersion().ToString(),
            ElapsedTime = totalTime,
            TotalSize = totalStats.SizeImported,
            TotalAppointments = totalStats.AppointmentImportSuccess,
            TotalContacts = totalStats.ContactImportSuccess,
            TotalEmail = totalStats.EmailImportSuccess,
            TotalGroups = totalStats.GroupImportSuccess,
            TotalItems = totalStats.TotalImportSuccess,
            TotalItemsFailure = totalStats.TotalImportFailure,
            PlatformArchitecture = "x64",
            SourcePlatform = configuration.MigrationPlatform.ToString(),
            DestinationPlatform = configuration.MigrationPlatformImport.ToString(),
            ServerCount = slaveCount,
            Online = false
        };
    }

    /// <summary>
    /// Builds the user list, stops early on a stop request, an empty list or a failed init script,
    /// and otherwise launches each user through the overload that takes the Google services. It
    /// returns once every user is launched, skipped or cut off by a stop.
    /// </summary>
    protected void ProcessInternal()
    {
        UserConfiguration[] users;

        // The system address book is migrated as a single synthetic user named GlobalAddressList.
        if (SystemAddressBook)
        {
            users = new[]
            {
                new UserConfiguration(_configuration)
                {
                    ObjectType = UserType.ExchangeUsersOrMailContacts,
                    ExportName = "GlobalAddressList", ImportName = "GlobalAddressList"
                }
            };
        }
        else
        {
            var usersList =
                _configuration.ResolveUserConfigurations(_configuration.UserConfigurations, true);


            // When several sources may feed one target, users are de-duplicated by lower-cased
            // import name and the first one wins. Example: "Ann@x" and "ann@x" leave only "Ann@x".
            if (_configuration.IsMultipleSourceAllowed)
                usersList = usersList.GroupBy(x => x.ImportName.ToLower()).Select(x => x.First()).ToList();

            users = new UserConfiguration[usersList.Count];

            usersList.CopyTo(users);
        }

        // The monitor thread has not started yet at this point, so this path sets the final state
        // itself.
        if (Core.Controller.Stop || users.Length == 0)
        {
            _blnIsMigrationRunning = false;
            _cachedState = MigrationProcessState.Finished;
            return;
        }

        // Mark all statuses as started
        UpdateAllUserStatuses(users, "Starting", MigrationState.Initialized);

        // Office 365 targets need the Google admin services. Exchange web-services imports need a
        // successful init script, or every user is marked as an error and the run fails.
        switch (_configuration.MigrationPlatformImport)
        {
            case MigrationPlatformImport.Office365:
            case MigrationPlatformImport.Office365Gip:
                ResolveGoogleAdminServices(ref _gAdmin, ref _gExportAdmin, ref _gCalendarResource);
                break;
            default:
                if (_configuration.IsExchangeWsImport())
                {
                    string errorMessage = null;
                    RunInitScript(ref errorMessage);
                    if (!_blnScriptIsOk)
                    {
                        UpdateAllUserStatus("Init script failed: " + errorMessage, MigrationState.Error);
                        _blnIsMigrationRunning = false;
                        _cachedState = MigrationProcessState.Failed;
                        return;
                    }
                }
                break;
        }

        // A stop may have arrived during setup. A volume-cap stop counts as Failed; any other stop
        // counts as Canceled.
        if (Core.Controller.Stop)
        {
            _blnIsMigrationRunning = false;
            _cachedState = StopReason == StopReason.Volume_Cap_Reached
                ? MigrationProcessState.Failed
                : MigrationProcessState.Canceled;
            return;
        }

        // The volume watch starts only if at least one processed user also migrates documents.
        if (_configuration.UserConfigurations.Any(x => x.ProcessUser && x.ProcessDocuments))
        {
            _logger.Debug("[ThreadController.Process] Watching volume size.");
            _volumeSizeValidator.StartWatch(_configuration.ApplicationName,
                VolumeCapRequestParameters.BuildParameters(
                    DIProvider.Resolve<IServerLicenseVerifier>(),
                    _configuration));
        }

        foreach (var user in users)
        {
            if (_WorkerProcessThread == null)
            {
                _WorkerProcessThread = new Thread(ProcessOutstanding) { Name = $"{StrMigrationWorker}Monitor" };
                _WorkerProcessThread.Start();
            }

            // Users with ProcessUser off are skipped, but only after the monitor has been started.
            if (!user.ProcessUser) continue;

            // We will assume that they might be being migrated
            // This will prevent us accidentally doing finalize steps (that need user mailboxes to be finished)
            // before all CSV Users have been created
            CurrentlyProcessingUsers.TryAdd(user.ImportName, string.Empty);

            if (Core.Controller.Stop)
            {
                _bFirstTime = false;
                break;
            }

            // Waits in one-second steps until the monitor frees a slot. Example: with
            // MaxUserThreads 4 and four processes running, the next user waits until one of them
            // has exited and been collected.
            while (_processList.Count >= _configuration.MaxUserThreads)
            {
                Thread.Sleep(1000);

                if (!Core.Controller.Stop) continue;

                _bFirstTime = false;

                return;
            }

            // Every launch here passes a null skip id and no trace. RestartUser passes true and
            // its own values.
            StartMigration(_gAdmin, _gExportAdmin, _gCalendarResource, user, false, null, false);
        }

        // Clearing this lets the monitor loop end once the last process has been collected.
        _bFirstTime = false;
    }

    /// <summary>
    /// True only for SharedDrive, Spo and TeamsChannel users.
    /// </summary>
    private static bool HasToBeIncluded(UserConfiguration user)
    {
        return user.ObjectType == UserType.SharedDrive || user.ObjectType == UserType.Spo ||
               user.ObjectType == UserType.TeamsChannel;
    }

    /// <summary>
    /// Notifies the UI through the callback, then removes the users from CurrentlyProcessingUsers
    /// when asked. If the callback throws, the removal is skipped because both steps share one try
    /// block.
    /// </summary>
    private void UpdateStatus(List<string> users, bool remove)
    {
        try
        {
            _updateDelegate?.Invoke(users, remove, false, 0);

            if (remove)
                foreach (var user in users)
                    CurrentlyProcessingUsers.TryRemove(user, out _);
        }
        catch (Exception e)
        {
            _logger.Warn(e, "[UpdateStatus] Failed to update status. Information: {Message}", e.Message);
        }
    }

    /// <summary>
    /// The single-user form of the method above. Failures are logged at debug level only.
    /// </summary>
    private void UpdateStatus(string user, bool remove)
    {
        try
        {
            _updateDelegate?.Invoke(new List<string> { user }, remove, false, 0);

            if (remove)
                CurrentlyProcessingUsers.TryRemove(user, out _);
        }
        catch (Exception e)
        {
            _logger.Debug("[UpdateStatus] Failed to update status for {User}. Information: {Message}", user, e.Message);
        }
    }

    /// <summary>
    /// Builds the environment passed to a worker. Flag variables carry an empty value, so they act
    /// as switches that are either present or absent. Example: check-only, no trace, null request
    /// type and no retry feature gives four entries.
    /// </summary>
    private Dictionary<string, string> BuildMigrationEnvVars(string importName, bool checkUsersOnly,
        string requestType, bool enableTrace)
    {
        var vars = new Dictionary<string, string>
        {
            { EnvVariableBuilder.CMMIGRATIONTYPE, importName },
            { EnvVariableBuilder.CMCONFIGFILE, _configLocation },
            { EnvVariableBuilder.CMEXEFILE, Assembly.GetExecutingAssembly().GetName().Name }
        };

        if (requestType != null)
            vars.Add(EnvVariableBuilder.CMEXECUTETYPE, requestType);

        if (SystemAddressBook)
            vars.Add(EnvVariableBuilder.CMSYSTEMADDRESSBOOK, string.Empty);

        if (checkUsersOnly)
            vars.Add(EnvVariableBuilder.CMCHECKONLY, string.Empty);

        if (enableTrace)
            vars.Add(EnvVariableBuilder.CMDEBUGLEVEL, DebugLevel.Debug.ToString());

        // The indexer is used rather than Add, so an existing key is overwritten and Add cannot
        // throw on a duplicate.
        if (_parameters.FeaturesConfiguration.FeatureFailureItemsRetryEnabled)
            vars[EnvVariableBuilder.CMFORCEFAILURE] = string.Empty;

        return vars;
    }

    private void RunPreMigrationScript(UserConfiguration user)
    {
        MigrationPowershellUtil.TryRunPreMigrationScript(_parameters.StatisticsManager, _configuration, user,
            CheckUsersOnly);
    }

    /// <summary>
    /// Snapshots the stop flag when the configuration is built, so a stop that arrives later is not
    /// seen by this check.
    /// </summary>
    private void CheckUsersState(GoogleAdminService adminService, GoogleAdminService gExportAdmins,
        GoogleCalendarResourceService gCalendarResourceService, UserConfiguration user)
    {
        var itemStateCheckConfiguration = new ItemStateCheckConfiguration
        {
            CheckItemsOnly = CheckUsersOnly,
            SystemAddressBook = SystemAddressBook,
            Stopped = Core.Controller.Stop,
            Configuration = _configuration
        };

        var checkingService = new ItemStateCheckService(adminService, gExportAdmins, gCalendarResourceService);
        var checkItemS = new ItemStateCheckHelper(itemStateCheckConfiguration, checkingService,
            _parameters.StatisticsManager);
        checkItemS.CheckItemsState(user);
    }

    /// <summary>
    /// The outcome goes into the shared static flag. errorMessage is not assigned here.
    /// </summary>
    private void RunInitScript(ref string errorMessage)
    {
        _blnScriptIsOk = MigrationPowershellUtil.TryRunInitScript(_parameters.StatisticsManager, _configuration,
            CheckUsersOnly, true).Success;
    }

    /// <summary>
    /// Leaves the services null for the system address book. Admin services are built together and
    /// both reset to null on failure; the calendar resource service fails on its own, so one
    /// failure does not clear the others.
    /// </summary>
    private void ResolveGoogleAdminServices(ref GoogleAdminService adminService, ref GoogleAdminService gExportAdmin,
        ref GoogleCalendarResourceService gCalendarResource)
    {
        if (!SystemAddressBook)
        {
            try
            {
                adminService = GoogleAdminServiceFactory.GetAdminService(_configuration,
                    _configuration.GMailDomain, _configuration.GMailAdminName, false);

                // An export-side admin is needed only when the source is Google Cloud or Google
                // Cloud CSV.
                if (_configuration.MigrationPlatform is MigrationPlatformExport.GoogleCloud
                    or MigrationPlatformExport.GoogleCloudCsv)
                    gExportAdmin = GoogleAdminServiceFactory.GetAdminService(_configuration,
                        _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);
            }
            catch (Exception)
            {
                adminService = null;
                gExportAdmin = null;
            }

            try
            {
                gCalendarResource = new GoogleCalendarResourceService(_configuration, _configuration.GMailAdminName, false);
            }
            catch (Exception)
            {
                gCalendarResource = null;
            }
        }
    }

    /// <summary>
    /// Writes one row per user with the given status and state and that user's export name. One
    /// dictionary is reused, with only its name entry overwritten for each user. The callback is
    /// then called with replace set, so the UI reloads these users.
    /// </summary>
    private void UpdateAllUserStatuses(UserConfiguration[] usersList, string status, MigrationState state)
    {
        var idbAccess = DbAccessFactory.Create(_configuration!, typeof(UserStatistics));

        var nameColumn = UserStatistics.Columns.ExportDisplayName;

        var updates = new Dictionary<string, object>
        {
            { Comm.STATUS, status },
            { Comm.STATE, state.ToString() },
            { nameColumn, string.Empty }
        };

        foreach (var item in usersList)
        {
            updates[nameColumn] = item?.ExportName;
            idbAccess.BulkInsert(new List<string> { item.ImportName }, updates, new UserStatistics());
        }

        //Send replace status called to update statuses in the UI
        _updateDelegate?.Invoke(usersList.Select(x => x.ImportName).ToList(), false, true, 0);
    }

    /// <summary>
    /// Updates rows in one bulk call: every row when whenState is null, otherwise only rows whose
    /// STATE column equals whenState. The callback gets a null list with replace set.
    /// </summary>
    public void UpdateAllUserStatus(string status, MigrationState state, string whenState = null)
    {
        var idbAccess = DbAccessFactory.Create(_configuration!, typeof(UserStatistics));

        var updates = new Dictionary<string, object>
        {
            { Comm.STATUS, status },
            { Comm.STATE, state.ToString() }
        };
        if (whenState != null) idbAccess.BulkUpdate(updates, UserStatistics.Columns.STATE, whenState);
        else idbAccess.BulkUpdate(updates, null, null);

        //Send replace status called to update statuses in the UI
        _updateDelegate?.Invoke(null, false, true, 0);
    }

    /// <summary>
    /// Runs a script with legacy execution and check-only off. errorMessage is assigned only on
    /// failure and otherwise keeps its incoming value.
    /// </summary>
    public static bool ExecutePowerShellPipeline(IStatisticsManager statisticsManager, Configuration configuration,
        UserConfiguration user, string script, List<NameValueStringPair> replacementVars, string step,
        ref string errorMessage, bool throwException)
    {
        var parameters = new ExecutePowershellParameters
        {
            Configuration = configuration,
            MigrationItem = user,
            ReplacementVars = replacementVars,
            Script = script,
            Step = step,
            ThrowException = throwException,
            CheckUsersOnly = false,
            UseLegacyExecution = true
        };
        var result = MigrationPowershellUtil.ExecutePowerShellPipeline(statisticsManager, parameters, true, false, true);
        if (!result.Success) errorMessage = result.ErrorMessage;
        return result.Success;
    }

    /// <summary>
    /// Fills only end times and durations that are still empty, so values the worker already
    /// recorded are kept. The duration is measured from the controller's start, not from the user's
    /// own start; five minutes shows as "00:05:00".
    /// </summary>
    private void SetEndTimes(IUserStatistics userStats)
    {
        var now = DateTime.UtcNow;

        if (string.IsNullOrEmpty(userStats.ImportEndTime))
            userStats.ImportEndTime = now.ToString("yyyy-MM-dd HH:mm:ss");

        if (string.IsNullOrEmpty(userStats.ExportEndTime))
            userStats.ExportEndTime = now.ToString("yyyy-MM-dd HH:mm:ss");

        if (string.IsNullOrEmpty(userStats.ExportDuration))
            userStats.ExportDuration = (now - _startTime.ToUniversalTime()).ToString();
    }

    /// <summary>
    /// Monitor loop, run on its own thread. Every 2.5 seconds it collects exited processes under
    /// the process lock, records a final status for each, then either restarts the user or removes
    /// it. When nothing is left to watch it settles the run state and finishes the migration.
    /// </summary>
    private void ProcessOutstanding()
    {
        while (_processList.Count > 0 || _bFirstTime)
        {
            // Joining the current thread cannot complete, so this simply waits the full 2.5
            // seconds.
            Thread.CurrentThread.Join(2500);

            CheckMemoryUsage();

            lock (_processListLock)
            {
                var proList = new List<string>();

                // Exited keys are collected first and removed afterwards, because the dictionary
                // cannot be changed while its keys are being enumerated.
                foreach (var key in _processList.Keys)
                    if (_processList[key].HasExited)
                        proList.Add(key);

                for (var u = 0; u < proList.Count; u++)
                {
                    var needToRestart = false;
                    string restartSkipId = null;
                    var userStats = _statisticsManager.GetUserStatistics(_configuration, proList[u]);

                    if (!CheckUsersOnly)
                    {
                        _logger.Debug("User {Item} Process Complete", proList[u]);
                        var exitCode = _processList[proList[u]].ExitCode;

                        // A global stop or a per-user stop takes priority over the exit code, so
                        // killed processes are reported as stopped and never as crashes.
                        if (Core.Controller.Stop || _userMigrationStopRequested.Contains(proList[u]))
                        {
                            if (StopReason == StopReason.Volume_Cap_Reached)
                            {
                                _logger.Warn("Stopping migration for user because volume cap reached: {Item}", proList[u]);
                                userStats.UpdateStatus("Stopping", MigrationState.Failed);
                            }
                            else if (StopReason == StopReason.License_Expired)
                            {
                                _logger.Warn("[Import: {Item}] Stopping migration for user because {ReasonCode}", proList[u], MigrationDefaults.CsvCodeLicenseExpired);
                                userStats.UpdateStatus(MigrationDefaults.CsvCodeLicenseExpired, MigrationState.Failed);
                            }
                            else
                            {
                                _logger.Warn("Stopping migration for user: {Item}", proList[u]);
                                userStats.UpdateStatus("Stopping Job", MigrationState.Failed);
                            }

                            _userMigrationStopRequested.Remove(proList[u]);
                            SetEndTimes(userStats);
                        }
                        else if (exitCode == 1 || exitCode < 0 || exitCode == 255)
                        {
                            // Exit codes 1, 255 and any negative value are treated as a crash. A
                            // restart happens only when auto-restart is on and a stored skip id
                            // exists for the user.
                            userStats.UpdateStatus("Error. Review logs", MigrationState.Failed);

                            if (_configuration.AutoRestartCrashedUsers)
                            {
                                restartSkipId = InternalProcessingItem.Get(_configuration, proList[u]);
                                _logger.Debug("User appears to have crashed, restarting migration. {UserId} SkipId: {RestartSkipId}",
                                    proList[u], restartSkipId);

                                if (restartSkipId != null) needToRestart = true;
                            }

                            SetEndTimes(userStats);
                        }
                    }

                    // Removing the entry before restarting matters: RestartUser ignores any user
                    // that is still in the list.
                    _processList.Remove(proList[u]);

                    // A restarted user stays in CurrentlyProcessingUsers; every other user is
                    // removed from it and from the UI list.
                    if (needToRestart)
                    {
                        _logger.Debug("Restarting migration for {UserId}", proList[u]);
                        RestartUser(proList[u], restartSkipId);
                    }
                    else
                    {
                        _logger.Debug("Removing Status {UserId}", proList[u]);
                        UpdateStatus(proList[u], true);
                    }
                }

                proList.Clear();
            }
        }

        _blnIsMigrationRunning = false;

        // Volume-cap and license-expiry stops end as Failed. Every other reason, including a user
        // Stop, ends as Finished.
        switch (StopReason)
        {
            case StopReason.Volume_Cap_Reached:
            case StopReason.License_Expired:
                _cachedState = MigrationProcessState.Failed;
                break;
            default:
                _cachedState = MigrationProcessState.Finished;
                break;
        }

        // A non-GUID application name reads totals with a null id.
        var total = _parameters.TotalStatisticsReader.Get(Guid.TryParse(_configuration.ApplicationName, out var appId) ? appId : null);
        EndMigration(_statisticsManager, _configuration, total, CheckUsersOnly,
            _configuration.ExchangeWsCreateUsers, DateTime.Now - _startTime, StopReason);

        _volumeSizeValidator.StopWatch(_configuration.ApplicationName);
    }

    /// <summary>
    /// Ignored while the user still has a process entry. Otherwise the user's statistics are
    /// cleared and a new worker is started with the restart flag, the skip id and the trace choice.
    /// An import name with no exact, case-sensitive match does nothing.
    /// </summary>
    public override void RestartUser(string userId, string skipId = null, bool enableTrace = false)
    {
        if (_processList.Keys.Contains(userId))
        {
            _logger.Warn("User {User} is in progress. Restart ignored.", userId);
            return;
        }

        var configuration = _configuration.UserConfigurations.FirstOrDefault(x => userId.Equals(x.ImportName));
        if (configuration != null)
        {
            _statisticsManager.Remove(_configuration, userId);
            _logger.Info("User {User} is being restarted.", userId);
            StartMigration(_gAdmin, _gExportAdmin, _gCalendarResource, configuration, true, skipId, enableTrace);
        }
    }

    /// <summary>
    /// Flushes memory on every sixteenth call. The counter climbs from 0 to 15 over fifteen calls,
    /// and the next call flushes and resets it, which is about 40 seconds at the monitor's
    /// 2.5-second pace. Errors are ignored.
    /// </summary>
    private void CheckMemoryUsage()
    {
        try
        {
            if (_memoryCountCheck > 0 && _memoryCountCheck % 15 == 0)
            {
                MemoryUtils.FlushMemory(true);
                _memoryCountCheck = 0;
            }
            else
            {
                _memoryCountCheck++;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Checks thresholds from highest to lowest and returns the first match. Example: 461814 fails
    /// the 528040 test and passes the 461808 test, so it returns "4.7.2". Anything below the lowest
    /// threshold returns "Unknown".
    /// </summary>
    internal static string GetNetFrameworkVersionName(int release)
    {
        if (release >= 528040) return "4.8";
        if (release >= 461808) return "4.7.2";
        if (release >= 461308) return "4.7.1";
        if (release >= 460798) return "4.7";
        if (release >= 394802) return "4.6.2";
        if (release >= 394254) return "4.6.1";
        if (release >= 393295) return "4.6";
        if (release >= 379893) return "4.5.2";
        if (release >= 378675) return "4.5.1";
        if (release >= 378389) return "4.5";
        return "Unknown";
    }
    #endregion
}
