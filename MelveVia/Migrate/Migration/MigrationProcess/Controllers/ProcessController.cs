/*
 * Runs migration items (users, keyed by ImportName) as separate worker processes wrapped in
 * MigrateProcessWrapper, and tracks them in one shared map guarded by _locker. A start or restart
 * request goes to StartMigrateUser, which loads the item's statistics, runs an item-state check
 * with the Google services on Gmail and Workspace imports, builds the worker's argument dictionary
 * and registers and starts the wrapper. A background watch thread, created on the first
 * StartMigrateItem call, polls every 2.5 seconds for exited workers. It turns their exit codes
 * into final states, then either restarts a crashed item or reports it through the callback and
 * drops it from the map. The stop and kill methods end workers, and the stop flags they set tell
 * the watch thread how to classify each exit. Dispose sets _disposed, which ends the watch loop.
 */
#region Namespaces

using System.Diagnostics;
using System.Reflection;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.MigrationProcess.CheckItemState;
using MelveVia.Migrate.Migration.MigrationProcess.Interfaces;
using MelveVia.Migrate.Migration.MigrationProcess.Utils;
using Microsoft.Extensions.Options;
using NLog;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Extensions;
using ObbeNo.MigrationInterface.Grpc;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.SharePoint;
using Thread = System.Threading.Thread;

#endregion

namespace MelveVia.Migrate.Migration.MigrationProcess.Controllers;

public sealed class ProcessController : IProcessController, IDisposable
{
    /// <summary>
    /// Feature switches; only FeatureFailureItemsRetryEnabled is read here, when building worker
    /// arguments.
    /// </summary>
    private readonly IFeaturesConfiguration _featuresConfiguration;
    /// <summary>
    /// One hydrator serves every item; HydrateUserStats calls it again for each item started.
    /// </summary>
    private readonly UserStatisticsHydrator _userStatsHydrator = new();
    private readonly Configuration _configuration;
    private readonly string _configLocation;
    private readonly IOptions<ServiceConfig> _options;
    private readonly UpdateUserDelegate _callback;
    /// <summary>
    /// Live workers keyed by ImportName. Entries are added in StartMigrateUserProcess and removed
    /// by the watch thread, StopAll, KillMigrationProcess or a failed start. Most reads and writes
    /// happen under _locker.
    /// </summary>
    private readonly Dictionary<string, MigrateProcessWrapper> _currentlyProcessingItems = new();
    /// <summary>
    /// Guards _currentlyProcessingItems and _currentlyStoppingItems. Monitor locks are re-entrant,
    /// so nested calls on the same thread (Dispose to StopAll, watch thread to RestartUser) do not
    /// deadlock.
    /// </summary>
    private readonly object _locker = new();
    /// <summary>
    /// Used only so that two concurrent first calls to StartMigrateItem cannot both create a watch
    /// thread.
    /// </summary>
    private readonly object _watchLocker = new();
    private readonly IDbAccess _statsDbAccess;

    private Thread? _watchThread;
    private bool _disposed;
    /// <summary>
    /// The three Google services are built once in PreparingToMigrate. They stay null on non-Google
    /// imports, in system address book mode, or when creating them throws.
    /// </summary>
    private GoogleAdminService? _adminService;
    private GoogleAdminService? _exportAdminService;
    private GoogleCalendarResourceService? _calendarResourceService;
    /// <summary>
    /// Cached result of the settings lookup; it stays null until a load succeeds, so a failed load
    /// is tried again on the next call.
    /// </summary>
    private bool? _featureDummyPlatformEnabled;

    private IStatisticsManager _statisticsManager;
    private readonly IArchiveStatisticMigrationRepository _archiveRepository;

    private bool? _featureThrottlingNotificationsEnabled;
    /// <summary>
    /// When true, StartMigrateUser only runs the item-state check and launches no worker, and the
    /// watch thread skips all exit-code handling.
    /// </summary>
    private bool _checkUsersItemsOnly;
    /// <summary>
    /// Set by StopAll and cleared by no member here, so after a stop-all StartMigrateUser and
    /// StartMigrateUserProcess refuse every later start.
    /// </summary>
    private bool _stopAll;
    /// <summary>
    /// Ids stopped one at a time. The watch thread treats their exit as a requested stop rather
    /// than a crash, then removes them unless the stop is part of a shutdown.
    /// </summary>
    private readonly HashSet<string> _currentlyStoppingItems = new();
    /// <summary>
    /// True when the stop-all is part of a shutdown; the watch thread then leaves statistics of
    /// stopped items untouched.
    /// </summary>
    private bool _stopAllShutdown;
    private bool _systemAddressBook;
    private Guid _customerId;
    private string? _configurationName;
    private DateTime? _migrationStartDate;
    /// <summary>
    /// Tick counter for CollectGarbage, advanced once per watch-loop pass.
    /// </summary>
    private long _expireCount;

    public ProcessController(
        IFeaturesConfiguration featuresConfiguration,
        Configuration configuration,
        IStatisticsManager statisticsManager,
        bool checkUsersOnly,
        bool systemAddressBook,
        string configLocation,
        IOptions<ServiceConfig> serviceConfig,
        UpdateUserDelegate callback,
        IArchiveStatisticMigrationRepository archiveRepository)
    {
        // The injected dependencies are required, but callback and configLocation are not checked;
        // a null callback is tolerated later by UpdateUserPremigrationStatus.
        _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _statisticsManager = statisticsManager ?? throw new ArgumentNullException(nameof(statisticsManager));
        _options = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
        _archiveRepository = archiveRepository ?? throw new ArgumentNullException(nameof(archiveRepository));
        // Must be set before PreparingToMigrate runs below, because CreateGoogleAdminServices
        // skips all service creation in system address book mode.
        SystemAddressBook = systemAddressBook;
        CheckUsersItemsOnly(checkUsersOnly);
        _callback = callback;
        _configLocation = configLocation;
        // Separate database access bound to the UserStatistics type, used by GetStateFromDb.
        _statsDbAccess = DbAccessFactory.Create(configuration, typeof(MelveVia.Migrate.Migration.Core.UserStatistics));
        // The return value is ignored; PreparingToMigrate always returns true.
        PreparingToMigrate();
    }

    private static readonly Logger Logger = LogManager.GetLogger("migrationLog");

    /// <summary>
    /// Stops every worker and then sets _disposed under the same lock. The watch loop only tests
    /// _disposed after a full pass, so it can run one more pass (up to about 2.5 seconds) before
    /// ending.
    /// </summary>
    public void Dispose(bool isShutdown)
    {
        lock (_locker)
        {
            StopAll(isShutdown);
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(false);
    }

    /// <summary>
    /// The matching user configuration gets the pre-migration failure flag before the start. If no
    /// configuration has this ImportName, nothing is flagged and null is passed on.
    /// </summary>
    public void StartMigrateItem(string id, bool preMigrationStepFail, ParallelMigrationType parallelMigrationType = ParallelMigrationType.Full, bool retryFailedItemsMode = false)
    {
        lock (_watchLocker)
        {
            // The check runs inside _watchLocker, so only the first caller creates and starts the
            // watch thread.
            if (_watchThread == null)
            {
                _watchThread = new Thread(WatchForComplete) { Name = "WatchForComplete Thread" };
                _watchThread.Start();
            }
        }

        var user = _configuration.UserConfigurations.FirstOrDefault(u => u.ImportName == id);
        if (user != null)
        {
            user.PreMigrationStepFail = preMigrationStepFail;
        }
        StartMigrateUser(_adminService, _exportAdminService, _calendarResourceService, user, parallelMigrationType: parallelMigrationType, retryFailedItemsMode: retryFailedItemsMode);
    }

    private bool CheckUsersItemsOnly()
    {
        return _checkUsersItemsOnly;
    }

    private void CheckUsersItemsOnly(bool checkUserOnly)
    {
        _checkUsersItemsOnly = checkUserOnly;
    }

    private bool IsStopAll()
    {
        return _stopAll;
    }

    private void SetStopAll(bool stopAll)
    {
        _stopAll = stopAll;
    }

    private bool IsStopAllShutdown()
    {
        return _stopAllShutdown;
    }

    private void StopAllShutdown(bool stopAllShutdown)
    {
        _stopAllShutdown = stopAllShutdown;
    }

    /// <summary>
    /// Sets the stop flags before taking the lock, so any start that reaches
    /// StartMigrateUserProcess afterwards sees _stopAll and returns. Every worker that has not
    /// exited is killed and stopped as Full. For SharePoint imports through the online migration
    /// API, the tracked ids are sent to central storage first. Then the map is cleared.
    /// </summary>
    public void StopAll(bool isShutdown)
    {
        SetStopAll(true);
        StopAllShutdown(isShutdown);

        lock (_locker)
        {
            foreach (var item in _currentlyProcessingItems.Keys)
            {
                if (!_currentlyProcessingItems[item].HasExited)
                {
                    _currentlyProcessingItems[item].Kill(ParallelMigrationType.Full);
                    _currentlyProcessingItems[item].Stop(ParallelMigrationType.Full);
                }
            }

            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePoint && _configuration.SharePointOnlineMigrationApi)
            {
                // This must run before Clear below, because it reads the keys of the map.
                SafeActionUtil.Execute(() => CentralisedObjectManager<InternalSharePointMigrationApiImportJob>.SendObjectsToCentralStorage(_configuration, _currentlyProcessingItems.Keys, true));
            }

            // Cleared entries are never seen by the watch thread, so these items get no final
            // state update and no callback from it.
            _currentlyProcessingItems.Clear();
        }
    }

    /// <summary>
    /// Returns false when the id is not tracked. A Full stop marks the id as stopping, kills it and
    /// returns true at once. Any other type returns true only if the wrapper reports it has exited
    /// after the kill, and only then records the id as stopping. The entry stays in the map either
    /// way, so the watch thread finishes the exit handling.
    /// </summary>
    public bool StopMigrateItem(string id, ParallelMigrationType parallelMigrationType)
    {
        bool stopped = false;

        lock (_locker)
        {
            if (_currentlyProcessingItems.ContainsKey(id))
            {
                if (parallelMigrationType == ParallelMigrationType.Full)
                {
                    stopped = true;

                    if (!_currentlyStoppingItems.Contains(id))
                    {
                        _currentlyStoppingItems.Add(id);
                    }

                    FullStopMigrateItem();
                }
                else
                {
                    stopped = FullStopMigrateItem().HasExited;

                    if (stopped && !_currentlyStoppingItems.Contains(id))
                    {
                        _currentlyStoppingItems.Add(id);
                    }
                }
            }

            return stopped;
        }

        // Local function that reads the id and type of the enclosing call; the caller has already
        // checked that the key exists.
        MigrateProcessWrapper FullStopMigrateItem()
        {
            var item = _currentlyProcessingItems[id];
            if (!item.HasExited)
            {
                item.Kill(parallelMigrationType);
                item.Stop(parallelMigrationType);
            }

            return item;
        }
    }

    public void RestartMigrateItem(string id, string slaveId, bool enableTrace = false, ParallelMigrationType parallelMigrationType = ParallelMigrationType.Full, bool retryFailedItemsMode = false)
    {
        RestartUser(id, slaveId: slaveId, enableTrace: enableTrace, parallelMigrationType: parallelMigrationType, retryFailedItemsMode: retryFailedItemsMode);
    }

    public bool SystemAddressBook
    {
        get => _systemAddressBook;
        set => _systemAddressBook = value;
    }

    /// <summary>
    /// Read without taking _locker.
    /// </summary>
    public int CurrentlyProcessingItemsCount => _currentlyProcessingItems.Count;

    /// <summary>
    /// Builds a snapshot of each tracked item's id, active worker count and start time in UTC. If
    /// reading the start time throws, the error is logged and the current UTC time is reported
    /// instead.
    /// </summary>
    public List<SecondaryServiceProcessingItem> CurrentlyProcessingItems
    {
        get
        {
            var result = new List<SecondaryServiceProcessingItem>();
            foreach (var currentlyProcessingItem in _currentlyProcessingItems)
            {
                var item = new SecondaryServiceProcessingItem
                {
                    Id = currentlyProcessingItem.Key,
                    ActiveProcessWorkers = currentlyProcessingItem.Value.ActiveWorkersCount,
                };
                try
                {
                    item.StartTimeUtc = currentlyProcessingItem.Value.StartTime.ToUniversalTime();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error getting metric on start time, {ImportName}", currentlyProcessingItem.Key);
                    item.StartTimeUtc = DateTime.UtcNow;
                }
                result.Add(item);
            }
            return result;
        }
    }

    public Guid CustomerId
    {
        get => _customerId;
        set => _customerId = value;
    }
    public string? ConfigurationName
    {
        get => _configurationName;
        set => _configurationName = value;
    }

    public DateTime? MigrationStartDate
    {
        get => _migrationStartDate;
        set => _migrationStartDate = value;
    }

    /// <summary>
    /// Creates the Google services only for Gmail and Workspace imports; it always returns true.
    /// </summary>
    public bool PreparingToMigrate()
    {
        if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GMail || _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkSpace)
        {
            CreateGoogleAdminServices(ref _adminService, ref _exportAdminService, ref _calendarResourceService);
        }

        return true;
    }

    /// <summary>
    /// Writes straight into the controller's fields through ref. The import admin service uses the
    /// Gmail domain and admin with false as the last argument. The export service is built only
    /// when the export platform is also Google, with the export domain and true.
    /// </summary>
    private void CreateGoogleAdminServices(
        ref GoogleAdminService? adminService,
        ref GoogleAdminService? exportAdminService,
        ref GoogleCalendarResourceService? calendarResourceService)
    {
        if (!SystemAddressBook)
        {
            try
            {
                adminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain, _configuration.GMailAdminName, false);
                if (_configuration.MigrationPlatform == MigrationPlatformExport.GMail || _configuration.MigrationPlatform == MigrationPlatformExport.GoogleWorkSpace)
                {
                    exportAdminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);
                }
            }
            catch (Exception)
            {
                // A failure in either admin-service call resets both services to null, so an
                // import service is never kept without its export service. A calendar failure is
                // handled on its own.
                adminService = null;
                exportAdminService = null;
            }
            try
            {
                calendarResourceService = new GoogleCalendarResourceService(_configuration, _configuration.GMailAdminName, false);
            }
            catch (Exception)
            {
                calendarResourceService = null;
            }
        }
    }

    /// <summary>
    /// Copies the current flags into a check configuration. Stopped is taken at call time, so a
    /// stop-all issued later does not affect a check already running.
    /// </summary>
    private void CheckItemsState(GoogleAdminService? adminService, GoogleAdminService? exportAdminService, GoogleCalendarResourceService? calendarResourceService, UserConfiguration user)
    {
        var itemStateCfg = new ItemStateCheckConfiguration
        {
            CheckItemsOnly = CheckUsersItemsOnly(),
            SystemAddressBook = SystemAddressBook,
            Stopped = IsStopAll(),
            Configuration = _configuration
        };


        var itemStateService = new ItemStateCheckService(adminService, exportAdminService, calendarResourceService);
        var itemStateHelper = new ItemStateCheckHelper(
            configuration: itemStateCfg,
            itemStateCheckService: itemStateService,
            statisticsManager: _statisticsManager);
        itemStateHelper.CheckItemsState(user);
    }

    /// <summary>
    /// Runs inside a logging scope named after the item. It loads statistics, may check the item's
    /// state, starts a worker unless check-only mode, a pre-migration failure or a stop-all
    /// prevents it, then reloads statistics and reports the outcome through the callback. Any
    /// exception while starting is recorded as an Aborted status instead of propagating.
    /// </summary>
    private void StartMigrateUser(
        GoogleAdminService? adminService,
        GoogleAdminService? exportAdminService,
        GoogleCalendarResourceService? calendarResourceService,
        UserConfiguration? user,
        bool remigrate = false,
        string? currentSkipItemId = null,
        string? slaveId = null,
        bool enableTrace = false,
        ParallelMigrationType parallelMigrationType = ParallelMigrationType.Full,
        bool retryFailedItemsMode = false)
    {
        using (ScopeContext.PushProperty("migrationLog", $"Migration {user?.ImportName}"))
        {
            var userStats = new MelveVia.Migrate.Migration.Core.UserStatistics(_configuration, true, true);
            if (userStats != null)
            {
                userStats.Load(user!.ImportName);
            }

            // Hydrate statistics from central DB if hybrid mode is enabled ("useHybridDb": true)
            // IMPORTANT: This must happen fresh for each user processed, even within the same service process
            // to avoid using stale statistics from a previous user
            if (HydrateUserStats(user!.ImportName) && userStats != null)
            {
                // The second Load picks up what the hydrator just copied from the central
                // database.
                userStats.Load(user.ImportName);
            }

            if (_configuration.IsExchangeWsImport())
            {
                // For Exchange web-service imports, status and state come from a second statistics
                // object built from the item name.
                var exchangeStats = new MelveVia.Migrate.Migration.Core.UserStatistics(user.ImportName, _configuration, true);
                userStats.UpdateStatus(exchangeStats.Status, exchangeStats.State);
            }

            try
            {
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GMail || _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkSpace)
                {
                    CheckItemsState(adminService, exportAdminService, calendarResourceService, user);
                }

                if (SystemAddressBook)
                {
                    // System address book runs ignore any pre-migration step failure, so the
                    // worker start below is not blocked.
                    user.PreMigrationStepFail = false;
                }

                if (!CheckUsersItemsOnly() && !user.PreMigrationStepFail && !IsStopAll())
                {
                    // A restart marks the item "Restarting" with state Starting and, when a slave
                    // id is given, stores it on the statistics before the worker starts.
                    if (remigrate && userStats != null)
                    {
                        userStats.UpdateStatus("Restarting", MigrationState.Starting);
                        if (!string.IsNullOrEmpty(slaveId))
                        {
                            userStats.SlaveId = slaveId;
                            userStats.UpdateItem("SlaveId", userStats.SlaveId);
                        }
                    }

                    var workerPath = RegistryHelper.GetMigrationWorkerInstallationPath();
                    if (string.IsNullOrEmpty(workerPath))
                    {
                        // Caught by the handler below, which records it as an Aborted status on
                        // the item.
                        throw new Exception("Migration worker installation path not found");
                    }

                    var processWrapper = new MigrateProcessWrapper(BuildArgs(user.ImportName, remigrate, currentSkipItemId, enableTrace), userStats, workerPath, user, _configuration, _archiveRepository);

                    // Workers run at BelowNormal priority. This call returns silently when a
                    // stop-all has begun, and the processed count below is still increased in that
                    // case.
                    StartMigrateUserProcess(user, processWrapper, ProcessPriorityClass.BelowNormal, parallelMigrationType, retryFailedItemsMode, remigrate);
                    // Skipped when the start throws, because the exception jumps to the catch.
                    _configuration.UserProcessedCount++;
                }
            }
            catch (Exception ex)
            {
                // This also catches the duplicate-item exception and rethrown start failures from
                // StartMigrateUserProcess.
                Logger.Warn(ex, "Error creating SecondaryService to process this item, {Message}", ex.Message);
                if (userStats != null)
                {
                    userStats.UpdateStatus(string.Format("Error starting item: {0}", ex.Message), MigrationState.Aborted);
                }
            }

            // Reloads statistics after the start attempt. Only a terminal state maps to a
            // ResultStatus. For example, a restart that set Starting reports success false with
            // Unknown unless the state is already terminal by now.
            var msgStatus = ResultStatus.Unknown;
            if (userStats != null)
            {
                userStats.Load(user.ImportName);
            }
            var processFinished = userStats != null && IsFinishedState(userStats.State);
            if (userStats != null && processFinished)
            {
                msgStatus = userStats.State switch
                {
                    MigrationState.Completed => ResultStatus.Ok,
                    MigrationState.Aborted => ResultStatus.Aborted,
                    MigrationState.Failed => ResultStatus.Failed,
                    MigrationState.Stopped => ResultStatus.Stopped,
                    _ => msgStatus
                };
            }
            UpdateUserPremigrationStatus(user.ImportName, processFinished, (int)msgStatus);
        }
    }

    /// <summary>
    /// Returns whether hydration ran, so the caller knows a reload is needed. When the hybrid
    /// database is off, it does nothing and returns false.
    /// </summary>
    private bool HydrateUserStats(string userId)
    {
        if (!_configuration.UseHybridDb)
            return false;
        _userStatsHydrator.HydrateFromCentral(_configuration, userId);
        return true;
    }

    /// <summary>
    /// Terminal states are Aborted, Failed, Stopped and Completed. Anything else counts as still
    /// running or unknown.
    /// </summary>
    private static bool IsFinishedState(MigrationState migrationState)
    {
        return migrationState is MigrationState.Aborted or MigrationState.Failed or MigrationState.Stopped or MigrationState.Completed;
    }

    /// <summary>
    /// Holds _locker for the whole start, so the watch thread cannot scan the map half-updated. It
    /// returns without starting when a stop-all has begun. It throws if the id is already tracked.
    /// The entry is added before Start so the failure path can remove it, and the exception is then
    /// rethrown to StartMigrateUser.
    /// </summary>
    private void StartMigrateUserProcess(
        UserConfiguration user,
        MigrateProcessWrapper migrateProcess,
        ProcessPriorityClass priorityClass,
        ParallelMigrationType parallelMigrationType,
        bool retryFailed,
        bool remigrate)
    {
        lock (_locker)
        {
            if (_stopAll)
            {
                return;
            }

            if (_currentlyProcessingItems.ContainsKey(user.ImportName))
                throw new Exception("Item already being process: " + user.ImportName);
            try
            {
                _currentlyProcessingItems[user.ImportName] = migrateProcess;
                Logger.Debug("entering Start");
                migrateProcess.Start(parallelMigrationType, retryFailed, remigrate);
                Logger.Debug("exiting Start");
            }
            catch (Exception ex)
            {
                if (_currentlyProcessingItems.ContainsKey(user.ImportName))
                {
                    _currentlyProcessingItems.Remove(user.ImportName);
                }

                Logger.Debug("exiting Start - catching exception (inner)");
                Logger.Warn(ex, "Error starting process, {Error}", ex.Message);
                throw;
            }
        }
    }

    private void UpdateUserPremigrationStatus(string id, bool success, int messageCode)
    {
        UpdateUserPremigrationStatus(new List<string> { id }, success, messageCode);
    }

    /// <summary>
    /// The third callback argument is always false here. A null callback is skipped, and exceptions
    /// thrown by the callback are logged at debug level and not rethrown.
    /// </summary>
    private void UpdateUserPremigrationStatus(List<string> ids, bool success, int messageCode)
    {
        try
        {
            if (_callback != null)
            {
                _callback(ids, success, false, messageCode);
            }
        }
        catch (Exception ex)
        {
            Logger.Debug("error invoking Callback:[{Error}]", string.Join(",", ids), ex.Message);
        }
    }

    /// <summary>
    /// Builds the worker's named arguments. Flags are passed as keys with empty values, so presence
    /// alone switches them on. For example, a restart with a skip id and trace yields Name, File,
    /// AssemblyName, the two metric intervals, skipId, IsRestarted and LogLevel set to Trace.
    /// </summary>
    private Dictionary<string, string> BuildArgs(string userId, bool remigrate, string? skipId, bool enableTrace)
    {
        var result = new Dictionary<string, string>
        {
            ["Name"] = userId,
            ["File"] = _configLocation,
            ["AssemblyName"] = Assembly.GetExecutingAssembly().GetName().Name!,
            ["redisMetricsLoggingIntervalSeconds"] = _options.Value.RedisMetricsLoggingIntervalSeconds.ToString(),
            ["ramMetricsLoggingIntervalSeconds"] = _options.Value.RamMetricsLoggingIntervalSeconds.ToString(),
        };

        if (_featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            result["FeatureFailureItemsRetryEnabled"] = string.Empty;
        }

        // Both feature lookups are cached after their first successful settings load and are false
        // when the load fails.
        if (IsDummyMigrationPlatformFeatureEnabled())
        {
            result["FeatureDummyPlatformEnabled"] = string.Empty;
        }

        if (IsMigrationNotificationsFeatureEnabled())
        {
            result["FeatureThrottlingNotificationsEnabled"] = string.Empty;
        }

        if (skipId != null)
        {
            result["skipId"] = skipId;
        }

        if (SystemAddressBook)
        {
            result["ProcessSystemAddressBook"] = string.Empty;
        }

        if (remigrate)
        {
            result["IsRestarted"] = string.Empty;
        }

        if (enableTrace)
        {
            result["LogLevel"] = DebugLevel.Trace.ToString();
        }

        return result;
    }

    /// <summary>
    /// Runs until Dispose. Each pass waits 2.5 seconds, possibly flushes memory, then handles under
    /// _locker every worker that has exited. _disposed is tested only at the end of each pass, so
    /// the loop always completes at least one pass.
    /// </summary>
    private void WatchForComplete()
    {
        do
        {
            // This thread runs for the lifetime of this process, so pause
            Thread.CurrentThread.Join(2500);
            CollectGarbage();

            lock (_locker)
            {
                try
                {
                    // Snapshot taken with ToList because the loop below removes entries from the
                    // map.
                    var exitedProcessIds = _currentlyProcessingItems.Keys.Where(id => _currentlyProcessingItems[id].HasExited).ToList();

                    foreach (var id in exitedProcessIds)
                    {
                        bool autoRestart = false;
                        string? skipId = null;
                        // Statistics are fetched even in check-only mode, where they go unused.
                        var userStats = _statisticsManager.GetUserStatistics(_configuration, id);
                        var resultCode = 0;

                        if (!CheckUsersItemsOnly())
                        {
                            Logger.Debug("{ImportName} HasExited", id);
                            resultCode = _currentlyProcessingItems[id].ExitCode;

                            // A requested stop is not a crash. Outside shutdown the item is marked
                            // "Notified" with state Failed and leaves the stopping set. During a
                            // shutdown its id stays in the set.
                            if (IsStopAll() || _currentlyStoppingItems.Contains(id))
                            {
                                if (!IsStopAllShutdown())
                                {
                                    Logger.Warn("Item [{ImportName}] was stopped", id);
                                    userStats.UpdateStatus("Notified", MigrationState.Failed);
                                    _currentlyStoppingItems.Remove(id);
                                }
                            }
                            else if (resultCode is 1 or < 0 or 255 || !IsFinishedState(_currentlyProcessingItems[id].GetState()))
                            {
                                // Crash test: exit code 1, 255 or any negative value, or a wrapper
                                // state that is not terminal. For example, exit code 0 with the
                                // wrapper still reporting a non-terminal state is treated as a
                                // crash and gets the emergency Failed state.
                                var emergencyState = MigrationState.Failed;
                                var emergencyMessage = "worker process exited unexpectedly";

                                _currentlyProcessingItems[id].SetEmergencyState(emergencyState, emergencyMessage);

                                // Auto-restart happens only when the last processed item can be
                                // read back. That id becomes skipId for the new worker.
                                if (_configuration.AutoRestartCrashedUsers)
                                {
                                    skipId = InternalProcessingItem.Get(_configuration, id);
                                    Logger.Debug("Checking last processed item. [{ImportName}] [{SkipId}]", id, skipId);

                                    if (skipId != null)
                                    {
                                        autoRestart = true;
                                    }
                                }
                            }

                            // This overwrites the state from the exit code, including for stopped
                            // or crashed items. Codes with no matching ResultStatus member give
                            // None.
                            userStats.State = ResultCodeToMigrationState(resultCode);

                            _currentlyProcessingItems[id].SetFinalState();
                        }

                        // Cache clearing and removal happen in every mode, so the id is free for
                        // RestartUser below.
                        _currentlyProcessingItems[id].ClearCache();
                        _currentlyProcessingItems.Remove(id);

                        if (autoRestart)
                        {
                            Logger.Debug("Attempting to restart import. [{ImportName}]", id);
                            // Called while still holding _locker. Because the entry was just
                            // removed, RestartUser starts a fresh worker with remigrate set and
                            // re-enters the same lock.
                            RestartUser(id, skipId);
                        }
                        else
                        {
                            Logger.Debug("Item [{ImportName}] processed. Sending notification if not sent by worker.", id);
                            // Reports success true with the raw exit code as the message code,
                            // whatever the outcome.
                            UpdateUserPremigrationStatus(id, true, resultCode);
                        }
                    }

                    exitedProcessIds.Clear();
                }
                catch (Exception ex)
                {
                    // One failure ends the handling of the remaining exited ids for this pass;
                    // they are picked up again on the next pass.
                    Logger.ErrorToEventLog(ex, $"WatchForComplete error: {ex.Message}");
                }
            }
        } while (!_disposed);
    }

    private MigrationState ResultCodeToMigrationState(int resultCode)
    {
        // Casts the integer exit code to ResultStatus and maps the four known results to matching
        // states.
        return ((ResultStatus)resultCode) switch
        {
            ResultStatus.Ok => MigrationState.Completed,
            ResultStatus.Stopped => MigrationState.Stopped,
            ResultStatus.Failed => MigrationState.Failed,
            ResultStatus.Aborted => MigrationState.Aborted,
            _ => MigrationState.None,
        };
    }

    /// <summary>
    /// Loads the item's statistics through the separate database access. Any exception gives None.
    /// </summary>
    private MigrationState GetStateFromDb(string? id)
    {
        try
        {
            var userStats = new MelveVia.Migrate.Migration.Core.UserStatistics(_configuration, false);
            _statsDbAccess.Load(userStats, id);

            Logger.Debug("Big Monitoring - Setting the state of the User:{User}, to:{State}", id, userStats.State);
            return userStats.State;
        }
        catch
        {
            // Unknown state
        }

        return MigrationState.None;
    }

    /// <summary>
    /// Flushes memory every 16th call, about every 40 seconds at 2.5 seconds per pass. The counter
    /// rises from 0 to 15 over 15 calls, the 16th call sees 15, flushes and resets to 0, and the
    /// cycle repeats. Exceptions are ignored.
    /// </summary>
    private void CollectGarbage()
    {
        try
        {
            if (_expireCount > 0 && _expireCount % 15 == 0)
            {
                MemoryUtils.FlushMemory(true);
                _expireCount = 0;
            }
            else
            {
                _expireCount++;
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// For a tracked item that is already running for this type, it warns and returns. A tracked,
    /// non-running item of a partial type is restarted inside its wrapper. A tracked, non-running
    /// Full item gets no action. An untracked id is looked up by exact ImportName and started anew
    /// as a remigration, and an unknown id does nothing.
    /// </summary>
    public void RestartUser(string userId, string? skipId = null, string? slaveId = null, bool enableTrace = false, ParallelMigrationType parallelMigrationType = ParallelMigrationType.Full, bool retryFailedItemsMode = false)
    {
        if (_currentlyProcessingItems.TryGetValue(userId, out var worker))
        {
            if (worker.IsRunning(parallelMigrationType))
            {
                Logger.Warn("Process is already running for {UserId}", userId);
                return;
            }

            if (parallelMigrationType != ParallelMigrationType.Full)
            {
                worker.Restart(parallelMigrationType, retryFailedItemsMode);
                return;
            }
        }
        else
        {
            var user = _configuration.UserConfigurations.FirstOrDefault(u => userId.Equals(u.ImportName));
            if (user != null)
            {
                Logger.Info("Processing {UserId}", userId);
                StartMigrateUser(_adminService, _exportAdminService, _calendarResourceService, user, remigrate: true, currentSkipItemId: skipId, slaveId: slaveId, enableTrace: enableTrace, parallelMigrationType: parallelMigrationType, retryFailedItemsMode: retryFailedItemsMode);
            }
        }
    }

    /// <summary>
    /// Kills the worker and removes it at once, so the watch thread never sees this exit. The item
    /// gets no final state and no callback. Exceptions are logged, not rethrown.
    /// </summary>
    public void KillMigrationProcess(string id)
    {
        try
        {
            Logger.Trace("Killing process for [{Id}]", id);
            lock (_locker)
            {
                if (_currentlyProcessingItems.ContainsKey(id) && !_currentlyProcessingItems[id].HasExited)
                {
                    _currentlyProcessingItems[id].Kill(ParallelMigrationType.Full);
                    _currentlyProcessingItems.Remove(id);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to stop the Migration Process");
        }
    }

    /// <summary>
    /// Reads the setting once through GlobalSettings using the configured database provider. If the
    /// load throws, the error is logged and the cached value, false when nothing is cached, is
    /// returned.
    /// </summary>
    private bool IsDummyMigrationPlatformFeatureEnabled()
    {
        try
        {
            if (!_featureDummyPlatformEnabled.HasValue)
            {
                GlobalSettings settings = new(_configuration.SqlConnectionString, _configuration.DatabaseProvider);
                settings.Load();
                _featureDummyPlatformEnabled = settings.FeatureDummyPlatformEnabled;
            }
            return _featureDummyPlatformEnabled.Value;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error getting Dummy Platform Feature enabled");
        }

        return _featureDummyPlatformEnabled.GetValueOrDefault();
    }

    private bool IsMigrationNotificationsFeatureEnabled()
    {
        try
        {
            if (!_featureThrottlingNotificationsEnabled.HasValue)
            {
                // Unlike the dummy-platform lookup, this one takes its database provider from
                // ConfigurationDatabaseProvider rather than the configuration.
                GlobalSettings settings = new(_configuration.SqlConnectionString, MelveVia.Migrate.Common.Utils.ConfigurationDatabaseProvider.GetDatabaseProvider());
                settings.Load();
                _featureThrottlingNotificationsEnabled = settings.FeatureThrottlingNotificationsEnabled;
            }
            return _featureThrottlingNotificationsEnabled.Value;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error getting Dummy Platform Feature enabled");
        }

        return _featureThrottlingNotificationsEnabled.GetValueOrDefault();
    }
}
