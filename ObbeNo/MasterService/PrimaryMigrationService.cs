/*
 * Coordinates multi-server migrations on the primary. Start builds a MigrationRun from the batch's
 * marked items and registers it; DispatchWaitingItems then pairs waiting items with the
 * secondaries the balancer picks and sends start calls over gRPC. The event handlers wired in
 * Initialize feed secondaries' item states, stops and heartbeats back into the runs. Each change
 * republishes the run's state, and a report that ends a run leads to OnRunEnded, which archives
 * the run and notifies the secondaries. Heartbeats and final item results both start a new
 * dispatch pass, so waiting items move as soon as room appears. Most other public members pass
 * straight through to repositories, token helpers and sub-services.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using Newtonsoft.Json;
using NLog;
using ObbeNo.Common.Models.VolumeCap;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.VolumeSizeValidator;
using ObbeNo.Domain.LargeFileUpload;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.MasterService.EnvironmentScan;
using ObbeNo.MasterService.MigrationHistory;
using ObbeNo.MasterService.Report;
using ObbeNo.MasterService.ScheduleMigration;
using ObbeNo.MasterService.ServiceSettings;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.MasterService;

/// <summary>
/// The primary migration service: starts a batch's run by handing its items (those marked to
/// migrate, by their import name) to the secondary services as they have room, follows the
/// items' states that the secondaries report, and stops, restarts and schedules runs. The
/// migration id is the batch's (configuration's) id.
/// </summary>
public class PrimaryMigrationService : IPrimaryMigrationService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(PrimaryMigrationService));

    private readonly IOverallMigrationsState _overallMigrationsState;
    private readonly IMigrationBalancer _migrationBalancer;
    private readonly IMigrationSlavesManager _slavesManager;
    private readonly IScheduleMigrationManager _scheduleMigrationManager;
    private readonly IEventsSubscriber _eventsSubscriber;
    private readonly IEventsPublisher _eventsPublisher;
    private readonly IServiceSettingsResolver _serviceSettingsResolver;
    private readonly IServiceSettingsDefaultsCache _serviceSettingsDefaultsCache;
    private readonly IEnvironmentScanService _environmentScanService;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IVolumeCapRequester _volumeCapRequester;
    private readonly IArchiveStatisticMigrationRepository _archiveRepository;
    private readonly IStatisticsAggregatorRepository _statisticsAggregatorRepository;
    private readonly IMicrosoftGraphTokenProvider _microsoftGraphTokenProvider;
    private readonly IOfficeCoExistenceService _officeCoExistenceService;
    private readonly IMigrationReadinessScanService _migrationReadinessScanService;
    private readonly IMigrationHistoryExporter _migrationHistoryExporter;
    private readonly IReportManager _reportManager;
    private readonly ILargeFileUploadManager _largeFileUploadManager;
    /// <summary>
    /// Serializes dispatch passes, so two triggers (for example a heartbeat and an item result)
    /// cannot both hand out the same room on one secondary.
    /// </summary>
    private readonly object _dispatchGate = new();
    /// <summary>
    /// Guards against wiring the handlers twice, which would process every event twice.
    /// </summary>
    private bool _initialized;

    public PrimaryMigrationService(IOverallMigrationsState overallMigrationsState, IMigrationBalancer migrationBalancer, IMigrationSlavesManager slavesManager,
        IScheduleMigrationManager scheduleMigrationManager, IEventsSubscriber eventsSubscriber, IEventsPublisher eventsPublisher,
        IServiceSettingsResolver serviceSettingsResolver, IServiceSettingsDefaultsCache serviceSettingsDefaultsCache, IEnvironmentScanService environmentScanService,
        IConfigurationRepository configurationRepository, IProjectRepository projectRepository, IMigrationItemRepository migrationItemRepository,
        IPlatformConnectionRepository platformConnectionRepository, IConnectionFactory connectionFactory,
        IVolumeCapRequester volumeCapRequester, IArchiveStatisticMigrationRepository archiveRepository, IStatisticsAggregatorRepository statisticsAggregatorRepository,
        IMicrosoftGraphTokenProvider microsoftGraphTokenProvider, IOfficeCoExistenceService officeCoExistenceService,
        IMigrationReadinessScanService migrationReadinessScanService, IMigrationHistoryExporter migrationHistoryExporter,
        IReportManager reportManager, ILargeFileUploadManager largeFileUploadManager)
    {
        _overallMigrationsState = overallMigrationsState ?? throw new ArgumentNullException(nameof(overallMigrationsState));
        _migrationBalancer = migrationBalancer ?? throw new ArgumentNullException(nameof(migrationBalancer));
        _slavesManager = slavesManager ?? throw new ArgumentNullException(nameof(slavesManager));
        _scheduleMigrationManager = scheduleMigrationManager ?? throw new ArgumentNullException(nameof(scheduleMigrationManager));
        _eventsSubscriber = eventsSubscriber ?? throw new ArgumentNullException(nameof(eventsSubscriber));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _serviceSettingsResolver = serviceSettingsResolver ?? throw new ArgumentNullException(nameof(serviceSettingsResolver));
        _serviceSettingsDefaultsCache = serviceSettingsDefaultsCache ?? throw new ArgumentNullException(nameof(serviceSettingsDefaultsCache));
        _environmentScanService = environmentScanService ?? throw new ArgumentNullException(nameof(environmentScanService));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
        _archiveRepository = archiveRepository ?? throw new ArgumentNullException(nameof(archiveRepository));
        _statisticsAggregatorRepository = statisticsAggregatorRepository ?? throw new ArgumentNullException(nameof(statisticsAggregatorRepository));
        _microsoftGraphTokenProvider = microsoftGraphTokenProvider ?? throw new ArgumentNullException(nameof(microsoftGraphTokenProvider));
        _officeCoExistenceService = officeCoExistenceService ?? throw new ArgumentNullException(nameof(officeCoExistenceService));
        _migrationReadinessScanService = migrationReadinessScanService ?? throw new ArgumentNullException(nameof(migrationReadinessScanService));
        _migrationHistoryExporter = migrationHistoryExporter ?? throw new ArgumentNullException(nameof(migrationHistoryExporter));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
        _largeFileUploadManager = largeFileUploadManager ?? throw new ArgumentNullException(nameof(largeFileUploadManager));
    }

    public void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        _eventsSubscriber.StateChanged += OnStateChanged;
        _eventsSubscriber.SecondaryMigrationServiceHeartbeatRaised += OnHeartbeat;
        _eventsSubscriber.SecondaryMigrationServiceStoppedRaised += OnSecondaryStopped;
        _eventsSubscriber.MigrationStoppedRaised += OnMigrationStopped;
        _eventsSubscriber.SecondaryServiceErrorRaised += OnSecondaryError;
        // The MigrationDue handler is attached before the scheduler is initialized, so it is in
        // place when the scheduler starts raising events.
        _scheduleMigrationManager.MigrationDue += OnScheduledMigrationDue;
        _scheduleMigrationManager.Initialize();
        Logger.Info("Primary migration service initialized");
    }

    public void Dispose(bool isShutdown)
    {
        // Only the scheduler is disposed. Active runs are logged and left as they are, and no stop
        // is sent to the secondaries.
        _scheduleMigrationManager.Dispose();
        foreach (var run in _overallMigrationsState.GetAll().Where(r => r.IsActive))
        {
            Logger.Info("Migration {0} is {1} while the primary service stops", run.MigrationId, run.State);
        }
    }

    public bool Start(StartMigrationRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The run is keyed by the string form of the resolved configuration id, not by the raw
        // request id, so later lookups must use that form.
        var configuration = ConfigurationFileWriter.GetConfiguration(_configurationRepository, request.MigrationId, out var configurationId);
        var migrationId = configurationId.ToString();
        // Only items marked Migrate join the run, each named by its import name, or by its export
        // name when the import name is empty. Example: ImportName "" with ExportName "a@x" gives
        // the item id "a@x". MigrationRun then drops empty names and names that repeat when case
        // is ignored.
        var itemIds = _migrationItemRepository.GetByConfigurationId(configurationId)
            .Where(i => i.Migrate)
            .Select(i => string.IsNullOrEmpty(i.ImportName) ? i.ExportName : i.ImportName)
            .ToList();

        // CustomerId falls back to Guid.Empty when the project is missing. Source and Destination
        // are null when a connection id is absent or unknown.
        var info = new MigrationStateInfo
        {
            StartTime = DateTime.UtcNow,
            LastDatetimeActivityUtc = DateTime.UtcNow,
            ConfigurationName = configuration.Name,
            CustomerId = _projectRepository.GetById(configuration.ProjectId)?.CustomerId ?? Guid.Empty,
            Source = GetConnectionName(configuration.SourceConnectionId),
            Destination = GetConnectionName(configuration.DestinationConnectionId)
        };
        // A batch with no marked items yields a run that is Completed at once. It is stored and
        // published but never passes through OnRunEnded, so it is not archived.
        var run = new MigrationRun(migrationId, info, itemIds);
        // Refused only while a run with this id is active. A finished run is replaced, so starting
        // a batch again discards the previous run's in-memory state.
        if (!_overallMigrationsState.TryAdd(run))
        {
            Logger.Warn("Migration {0} is already running", migrationId);
            return false;
        }

        Logger.Info("Migration {0} ({1}) started with {2} items", migrationId, configuration.Name, itemIds.Count);
        // The state is published before dispatch, so listeners see PreparingData before the first
        // assignment turns the run to Running.
        PublishState(run);
        DispatchWaitingItems();
        return true;
    }

    public void Stop(string migrationId)
    {
        var run = GetRun(migrationId);
        if (run == null)
        {
            return;
        }

        // Waiting items become Stopped at once. The call returns true only when no item was still
        // running, in which case the run is already Stopped.
        var ended = run.RequestStop(StopReason.UserStopMigration);
        PublishState(run);
        // The running secondaries are listed after the stop request, so only those that still hold
        // unfinished items are called. Their confirmations arrive through OnMigrationStopped.
        foreach (var serviceId in run.GetRunningServiceIds())
        {
            Send(serviceId, c => c.Stop(run.MigrationId, StopReason.UserStopMigration), $"stop migration {run.MigrationId}");
        }

        if (ended)
        {
            OnRunEnded(run);
        }
    }

    public void RestartMigrateItem(ItemToMigrate item)
    {
        // GetItemRun throws for an id that names no batch, for a batch that has no run here, and
        // for an item that is not in the run.
        var run = GetItemRun(item);
        var serviceId = run.GetServiceId(item.Id);
        if (serviceId == null)
        {
            // Not handed to a secondary yet, or never: it waits for one with room.
            run.Requeue(item.Id);
            DispatchWaitingItems();
            return;
        }

        // The item is marked running (None) before the call. If the run had ended, this reopens it
        // as Running, so the restarted item's results are counted.
        run.ItemStateChanged(item.Id, serviceId, ResultStatus.None);
        PublishState(run);
        // Only when the secondary cannot be reached is the item marked Failed. That can end the
        // run again, hence OnRunEnded.
        if (!Send(serviceId, c => c.RestartMigrateItem(WithMigrationId(item, run)), $"restart item {item.Id}")
            && run.ItemStateChanged(item.Id, serviceId, ResultStatus.Failed))
        {
            OnRunEnded(run);
        }
    }

    public void BulkRestartMigrationItems(BulkRestartMigrationItems items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // Each entry goes through RestartMigrateItem in turn, with its UserId as the item id. An
        // entry that throws (for example an item not in the run) leaves the rest of the list
        // untouched.
        foreach (var item in items.Items)
        {
            RestartMigrateItem(new ItemToMigrate
            {
                MigrationProcessId = items.MigrationProcessId,
                Id = item.UserId,
                EnableTrace = items.EnableTrace,
                RetryFailedItemsMode = items.RetryFailedItemsMode,
                ParallelMigrationType = item.ParallelMigrationType
            });
        }
    }

    public void StopMigrateItem(ItemToMigrate item)
    {
        var run = GetItemRun(item);
        var serviceId = run.GetServiceId(item.Id);
        if (serviceId == null)
        {
            // No secondary holds the item, so its Stopped result is recorded here directly, and
            // that can end the run.
            if (run.ItemStateChanged(item.Id, null, ResultStatus.Stopped))
            {
                OnRunEnded(run);
            }

            return;
        }

        // The secondary is asked to stop the item, and the outcome comes back later as a state
        // change. A failed call is only logged.
        Send(serviceId, c => c.StopMigrateItem(WithMigrationId(item, run)), $"stop item {item.Id}");
    }

    /// <summary>
    /// An unknown id gives None rather than an error, and the lookup ignores case.
    /// </summary>
    public MigrationProcessState GetMigrationProcessState(string applicationName) =>
        _overallMigrationsState.Get(applicationName)?.State ?? MigrationProcessState.None;

    public MigrationStateInfo GetMigrationProcessStateInfo(string applicationName) =>
        _overallMigrationsState.Get(applicationName)?.GetInfo() ?? new MigrationStateInfo { State = MigrationProcessState.None };

    /// <summary>
    /// The run's state with its volume cap, which the licence tracker gives for the batch's project:
    /// its licence key and domain, as the web API's volume-cap check asks it. A cap the tracker
    /// does not give is reported as unknown (Error).
    /// </summary>
    public MigrationStateInfoExtended GetMigrationProcessStateInfoExtended(string applicationName) => new()
    {
        MigrationStateInfo = GetMigrationProcessStateInfo(applicationName),
        VolumeCapState = GetVolumeCapState(applicationName)
    };

    /// <summary>
    /// Only a LicenseException becomes an Error cap. Any other failure, such as an id that names no
    /// batch, reaches the caller.
    /// </summary>
    private VolumeCapState GetVolumeCapState(string migrationId)
    {
        try
        {
            var projectId = ConfigurationFileWriter.GetConfiguration(_configurationRepository, migrationId, out _).ProjectId;
            // A missing project or licence sends an empty domain or licence key instead of failing
            // here.
            var parameters = new VolumeCapRequestParameters(_projectRepository.GetById(projectId)?.Domain ?? string.Empty,
                _projectRepository.GetLicense(projectId)?.LicenseKey ?? string.Empty, MelveVia.Migrate.Migration.Core.LicenseV2.LicenseType.Migrate);
            return _volumeCapRequester.GetVolumeState(parameters, false);
        }
        catch (LicenseException ex)
        {
            Logger.Warn("The volume cap of migration {0} is unknown: {1}", migrationId, ex.Message);
            return new VolumeCapState { Status = VolumeCapStatus.Error };
        }
    }

    public List<ActiveSecondaryServiceData> GetConnectedServers() => _slavesManager.GetServers();

    public SecondaryServiceStateResult GetSecondaryServiceState(string serviceId) =>
        _slavesManager.GetState(serviceId) ?? throw new ArgumentException($"The secondary service {serviceId} is not known.", nameof(serviceId));

    public Dictionary<string, MigrationProcessState> GetRunningOverallMigrations() =>
        _overallMigrationsState.GetAll().Where(r => r.IsActive).ToDictionary(r => r.MigrationId, r => r.State);

    /// <summary>
    /// The batch's database, created by the engine from the batch's stored configuration on this
    /// service's PostgreSQL server, in the split layout the engine's schema savers take: SQLite for
    /// the local half, the server for the batch's (and its import domain's) databases.
    /// </summary>
    public void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = false)
    {
        var configuration = ConfigurationFileWriter.GetConfiguration(_configurationRepository, configurationId.ToString(), out _);
        var batch = ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, configurationId, false);
        // The deserialized batch is pointed at this service's connection string, with SQLite as
        // the provider and the multi-server flag set, before its folders and database are created.
        batch.SqlConnectionString = _connectionFactory.ConnectionString;
        batch.DatabaseProvider = DatabaseProvider.SQLite3;
        batch.MultiServerMigration = true;
        FolderStructure.CreateRequiredFolders(batch, false);
        DatabaseCreator.CreateDatabase(batch);
        Logger.Info("The database of batch {0} is created", configurationId);
    }

    /// <summary>
    /// The OAuth token response (JSON) of the batch's Dropbox or Box administrator, into the
    /// batch's token cache where the platform's connector reads it (under the admin's address).
    /// </summary>
    public void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json)
    {
        ArgumentException.ThrowIfNullOrEmpty(adminEmail);
        ArgumentException.ThrowIfNullOrEmpty(json);
        var configuration = LoadConfiguration(configurationId);
        if (configuration.MigrationPlatform == MigrationPlatformExport.Dropbox)
        {
            var token = JsonConvert.DeserializeObject<DropboxOAuthCache>(json);
            // When the response carries only a lifetime, the absolute expiry is derived from now.
            // Example: ExpiresIn 14400 with no ExpiredAtUtc gives now plus 4 hours.
            if (token.ExpiredAtUtc == default && token.ExpiresIn > 0)
            {
                token.ExpiredAtUtc = DateTime.UtcNow.AddSeconds(token.ExpiresIn);
            }

            DropboxDatabaseHelper.SaveToken(configuration, adminEmail, token);
        }
        else if (configuration.MigrationPlatform == MigrationPlatformExport.Box || configuration.MigrationPlatformImport == MigrationPlatformImport.Box)
        {
            BoxTokenHelper.OAuth2TokenSave(configuration, adminEmail, JsonConvert.DeserializeObject<BoxOAuthCache>(json));
        }
        else
        {
            throw new ArgumentException($"The batch {configurationId} migrates neither from Dropbox nor from or to Box.", nameof(configurationId));
        }
    }

    /// <summary>
    /// The device code, user code and message of a Microsoft Graph device flow, into the batch's
    /// device flow cache.
    /// </summary>
    public void MicrosoftGraphDeviceFlowDataSave(Guid configurationId, string json)
    {
        ArgumentException.ThrowIfNullOrEmpty(json);
        var data = new MicrosoftGraphDeviceFlowOAuthCache(LoadConfiguration(configurationId));
        // PopulateObject sets only the properties present in the JSON on a cache already tied to
        // the batch. Id is set afterwards, so any Id in the JSON is overwritten with the batch id.
        JsonConvert.PopulateObject(json, data);
        data.Id = configurationId.ToString();
        data.Save();
    }

    /// <summary>
    /// A delegated Microsoft Graph token (the token response, JSON) where the token manager reads
    /// it back by its identifier: the batch's destination connection's when the batch runs on
    /// several servers, else the batch's token cache.
    /// </summary>
    public void MicrosoftGraphTokenOAuth2Save(Guid customerId, Guid configurationId, string tokenIdentifier, string json)
    {
        ArgumentException.ThrowIfNullOrEmpty(json);
        var token = JsonConvert.DeserializeObject<MicrosoftGraphToken>(json);
        // The token is always stored for the destination side of the batch, under the given
        // identifier.
        _microsoftGraphTokenProvider.SaveToken(LoadConfiguration(configurationId), PlatformType.Destination, tokenIdentifier, token);
    }

    public void ScheduleMigration(Guid configurationId)
    {
        // The configuration is looked up only as a check that the batch exists; the result is
        // discarded.
        ConfigurationFileWriter.GetConfiguration(_configurationRepository, configurationId.ToString(), out _);
        _scheduleMigrationManager.Schedule(configurationId);
    }

    public void CancelScheduleMigration(ScheduleType scheduleType, Guid configurationId) =>
        _scheduleMigrationManager.Cancel(scheduleType, configurationId);

    public void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId) => _reportManager.GenerateReport(configurationId, migrationItemId);

    public void GenerateFailureItemsReport(Guid configurationId, string migrationItemId) => _reportManager.GenerateFailureItemsReport(configurationId, migrationItemId);

    public void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest command) =>
        _migrationHistoryExporter.Export(command, _overallMigrationsState.GetAll().Any(r => r.IsActive));

    public ExportMigrationHistoryFromRedisToSqliteState CheckExportMigrationHistoryState() => _migrationHistoryExporter.State;

    public void StartEnvironmentScan(EnvironmentScanRequest request) => _environmentScanService.Start(request);

    public void StopEnvironmentScan(Guid configurationId) => _environmentScanService.Stop(configurationId);

    public EnvironmentMigrationScanStatusModel GetEnvironmentScanStatus() => _environmentScanService.GetStatus();

    /// <summary>
    /// The scan runs on after the call returns; its end is published to the web API.
    /// </summary>
    public void StartMigrationReadinessScan(MigrationReadinessScanRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The returned task is discarded, not awaited, so the call returns while the scan runs.
        _ = _migrationReadinessScanService.Start(request);
    }

    public void StopMigrationReadinessScan(MigrationReadinessScanRequest request) => _migrationReadinessScanService.Stop(request);

    public void StartOfficeCoExistenceProcess(StartOfficeCoExistence request) => _officeCoExistenceService.Start(request);

    public void StopOfficeCoExistenceProcess(StopOfficeCoExistence request) => _officeCoExistenceService.Stop(request);

    public UploadLargeFileStatus UploadLargeFile(UploadLargeFileRequest request) => _largeFileUploadManager.Upload(request);

    public PrimaryServiceSettingsDefaults GetPrimaryServiceSettingsDefaults() => _serviceSettingsDefaultsCache.GetPrimaryDefaults();

    public SecondaryServiceSettingsDefaults GetSecondaryServiceSettingsDefaults(string secondaryId) => _serviceSettingsDefaultsCache.GetSecondaryDefaults(secondaryId);

    /// <summary>
    /// Hands waiting items to the secondaries that have room, run by run in the order they
    /// started.
    /// </summary>
    private void DispatchWaitingItems()
    {
        var assignments = new List<(MigrationRun Run, string ItemId, string ServiceId)>();
        lock (_dispatchGate)
        {
            // Settings and the server snapshot are read once per pass. The snapshot is then
            // updated locally as items are assigned.
            var busyFirst = _serviceSettingsResolver.GetPrimaryServiceSettings().AllocateMigrationItemsBusyFirst;
            var servers = _slavesManager.GetServers();
            // Active runs go oldest first, so an earlier run takes all the room it can before a
            // later run gets any.
            foreach (var run in _overallMigrationsState.GetAll().Where(r => r.IsActive).OrderBy(r => r.GetInfo().StartTime))
            {
                while (true)
                {
                    // The balancer picks from the same local list each time. A null pick means it
                    // found no secondary to use.
                    var server = _migrationBalancer.SelectSecondaryService(servers, busyFirst);
                    // The server is chosen before an item is taken, so no item leaves the queue
                    // without a server. A run with nothing waiting leaves its loop, and the free
                    // room passes to the next run.
                    if (server == null || !run.TryTakeWaitingItem(out var itemId))
                    {
                        break;
                    }

                    // The assignment is recorded three times: in the run, in the slaves manager's
                    // counter (which lasts until that secondary's next heartbeat), and in the
                    // local snapshot. The snapshot update makes the balancer's next pick in this
                    // pass see the new load.
                    run.ItemAssigned(itemId, server.MachineName);
                    _slavesManager.OnItemAssigned(server.MachineName);
                    server.RunningMigrationsCount++;
                    server.LastMigrationStartTimeUtc = DateTime.UtcNow;
                    assignments.Add((run, itemId, server.MachineName));
                }
            }
        }

        // The gate is released before any network call, so publishing and the gRPC start calls run
        // outside the lock. Distinct publishes each run's state once.
        foreach (var run in assignments.Select(a => a.Run).Distinct())
        {
            PublishState(run);
        }

        foreach (var (run, itemId, serviceId) in assignments)
        {
            var item = new ItemToMigrate { MigrationProcessId = run.MigrationId, Id = itemId };
            // A start that cannot be delivered marks the item Failed rather than putting it back
            // in line.
            if (!Send(serviceId, c => c.StartItemMigration(item), $"start item {itemId}"))
            {
                if (run.ItemStateChanged(itemId, serviceId, ResultStatus.Failed))
                {
                    OnRunEnded(run);
                }
            }
        }
    }

    private bool Send(string serviceId, Func<MelveVia.Grpc.Clients.Interfaces.ISecondaryMigrationServiceClient, Task> call, string what)
    {
        try
        {
            // Blocks on the async client call, so each Send waits for the secondary's answer. Any
            // exception, whether from building the client or from the call itself, becomes false
            // and a log entry.
            call(_slavesManager.GetClient(serviceId)).GetAwaiter().GetResult();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Secondary service {0} failed to {1}", serviceId, what);
            return false;
        }
    }

    private void OnStateChanged(object sender, StateChangedEventArgs e)
    {
        var run = _overallMigrationsState.Get(e.MigrationId);
        if (run == null)
        {
            Logger.Warn("State of item {0} reported for unknown migration {1}", e.ItemId, e.MigrationId);
            return;
        }

        // An item that failed on start but reports no result counts as Failed, so it counts as
        // finished.
        var result = e.FailedOnStart && e.ResultStatus == ResultStatus.None ? ResultStatus.Failed : e.ResultStatus;
        // ItemStateChanged ignores reports for items that are not in the run.
        var ended = run.ItemStateChanged(e.ItemId, e.ServiceId, result);
        PublishState(run);
        NotifyProgress(run);
        if (ended)
        {
            OnRunEnded(run);
        }

        // Only a final result frees room on a secondary, so only then is another dispatch pass
        // started.
        if (result != ResultStatus.None)
        {
            DispatchWaitingItems();
        }
    }

    private void OnMigrationStopped(object sender, MigrationStoppedEventArgs e)
    {
        var run = _overallMigrationsState.Get(e.MigrationId);
        // Every unfinished item the secondary held for this run becomes Stopped, which can end the
        // run.
        if (run != null && run.ServiceStopped(e.ServiceId, ResultStatus.Stopped))
        {
            OnRunEnded(run);
        }
    }

    private void OnHeartbeat(object sender, HeartbeatEventArgs e)
    {
        // Looked up before the heartbeat is recorded, to tell a first heartbeat from a repeat. A
        // secondary already known, even one that went offline, does not raise the services-updated
        // event again.
        var known = _slavesManager.GetState(e.SlaveName) != null;
        _slavesManager.OnHeartbeat(e);
        _serviceSettingsDefaultsCache.SetSecondaryDefaults(e.SlaveName, e.SecondaryServiceSettingsDefaults);
        if (!known)
        {
            Logger.Info("Secondary service {0} ({1}) connected", e.SlaveName, e.HostName);
            _ = _eventsPublisher.PublishSecondaryServicesUpdated();
        }

        // Every heartbeat starts a dispatch pass, since it may bring new room or a new secondary.
        DispatchWaitingItems();
    }

    private void OnSecondaryStopped(object sender, SecondaryMigrationServiceStoppedEventArgs e)
    {
        Logger.Warn("Secondary service {0} stopped", e.ServiceId);
        _slavesManager.OnServiceStopped(e.ServiceId);
        // Unlike OnMigrationStopped, a stop of the whole service marks its unfinished items
        // Failed, and it does so in every active run.
        foreach (var run in _overallMigrationsState.GetAll().Where(r => r.IsActive))
        {
            if (run.ServiceStopped(e.ServiceId, ResultStatus.Failed))
            {
                OnRunEnded(run);
            }
        }

        _ = _eventsPublisher.PublishSecondaryServicesUpdated();
    }

    private void OnSecondaryError(object sender, ErrorMessageEventArgs e) =>
        Logger.Error("Secondary service error {0}: {1} {2}", e.ExceptionType, e.ExceptionMessage, e.ExceptionStackTrace);

    private void OnScheduledMigrationDue(object sender, Guid configurationId)
    {
        // A due schedule goes through the same Start path as a user request. A batch that is
        // already running is only logged.
        if (!Start(new StartMigrationRequest { MigrationId = configurationId.ToString() }))
        {
            Logger.Warn("Scheduled migration {0} was already running", configurationId);
        }
    }

    private void OnRunEnded(MigrationRun run)
    {
        Logger.Info("Migration {0} ended: {1}", run.MigrationId, run.State);
        // Archiving comes before the final publish. ArchiveRun logs its own errors, so a failed
        // archive does not keep the secondaries from being notified.
        ArchiveRun(run);
        PublishState(run);
        // Every secondary that is not Offline is told the migration completed, including those
        // that ran none of its items and those of another version. A failed call is only logged.
        foreach (var server in _slavesManager.GetServers().Where(s => s.Status != SecondaryServiceStatus.Offline))
        {
            Send(server.MachineName, c => c.MigrationCompleted(run.MigrationId), $"complete migration {run.MigrationId}");
        }

        NotifyProgress(run);
    }

    /// <summary>
    /// Archives the ended run as api/Archive lists it: its times, platforms and end state (with the
    /// stop reason and the volume cap), and the statistics the engine kept in the batch's database;
    /// what its items migrated goes into the statistics of the batch's import domain.
    /// </summary>
    private void ArchiveRun(MigrationRun run)
    {
        try
        {
            // The run's id is resolved back to the batch to read its platforms and import domain.
            var entry = ConfigurationFileWriter.GetConfiguration(_configurationRepository, run.MigrationId, out var configurationId);
            var configuration = ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId, false);
            // A snapshot of the run's info, so the archive reflects one consistent state.
            var info = run.GetInfo();
            var archiveId = _archiveRepository.AddArchive(new ArchiveEntry
            {
                ConfigurationId = configurationId,
                StartDate = info.StartTime,
                CompletedDate = info.CompletedTime,
                SourcePlatform = configuration.MigrationPlatform.ToString(),
                DestinationPlatform = configuration.MigrationPlatformImport.ToString(),
                SerializedArchiveSummaryData = System.Text.Json.JsonSerializer.Serialize(new ArchiveSummaryData
                {
                    State = info.State, StopReason = info.StopReason, VolumeCap = GetVolumeCapState(run.MigrationId)
                })
            });
            // Domain statistics are added only when the batch has an import domain.
            if (!string.IsNullOrEmpty(configuration.ImportDomain))
            {
                _statisticsAggregatorRepository.AddRunStatistics(configuration.ImportDomain, run.MigrationId, info.StartTime, info.CompletedTime);
            }

            Logger.Info("Migration {0} is archived ({1})", run.MigrationId, archiveId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Migration {0} could not be archived", run.MigrationId);
        }
    }

    private void NotifyProgress(MigrationRun run)
    {
        // Ids that do not parse as a Guid are skipped. Completed is passed as true only for
        // Completed, not for Stopped or Error. Example: 7 of 10 items with a result gives 70
        // percent.
        if (Guid.TryParse(run.MigrationId, out var configurationId))
        {
            _scheduleMigrationManager.OnMigrationProgress(configurationId, run.State == MigrationProcessState.Completed, run.CompletedPercent);
        }
    }

    /// <summary>
    /// The publish task is discarded, so a failed publish is not seen here.
    /// </summary>
    private void PublishState(MigrationRun run) => _ = _eventsPublisher.PublishOverallStateChanged(run.MigrationId, run.State);

    /// <summary>
    /// The run of the migration; null when the batch exists but never ran here; an
    /// ArgumentException for an id that names no batch.
    /// </summary>
    private MigrationRun GetRun(string migrationId)
    {
        var run = _overallMigrationsState.Get(migrationId);
        if (run == null)
        {
            // Called only so that an id naming no batch throws; its result is discarded.
            ConfigurationFileWriter.GetConfiguration(_configurationRepository, migrationId, out _);
        }

        return run;
    }

    private MigrationRun GetItemRun(ItemToMigrate item)
    {
        ArgumentNullException.ThrowIfNull(item);
        var run = GetRun(item.MigrationProcessId)
                  ?? throw new InvalidOperationException($"Migration {item.MigrationProcessId} has not run on this service.");
        // The item id is matched ignoring case, as the run's dictionary does. A null id is checked
        // as an empty string, which matches no item.
        return run.Contains(item.Id ?? string.Empty) ? run : throw new ArgumentException($"The item {item.Id} is not part of migration {item.MigrationProcessId}.", nameof(item));
    }

    /// <summary>
    /// A copy that carries the run's own id rather than the caller's MigrationProcessId, which may
    /// differ from it in case or form.
    /// </summary>
    private static ItemToMigrate WithMigrationId(ItemToMigrate item, MigrationRun run) => new()
    {
        MigrationProcessId = run.MigrationId,
        Id = item.Id,
        EnableTrace = item.EnableTrace,
        PreMigrationStepFail = item.PreMigrationStepFail,
        ParallelMigrationType = item.ParallelMigrationType,
        RetryFailedItemsMode = item.RetryFailedItemsMode
    };

    /// <summary>
    /// The batch's stored configuration, with the batch's folders (where its local token caches
    /// are) made.
    /// </summary>
    private Configuration LoadConfiguration(Guid configurationId)
    {
        var entry = ConfigurationFileWriter.GetConfiguration(_configurationRepository, configurationId.ToString(), out _);
        var configuration = ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId, false);
        // The batch's folders are made before the configuration is returned, so the token caches
        // written by callers have a place to go.
        BatchFolders.Create(configuration);
        return configuration;
    }

    private string GetConnectionName(int? connectionId) =>
        connectionId.HasValue ? _platformConnectionRepository.GetById(connectionId.Value)?.Name : null;
}
