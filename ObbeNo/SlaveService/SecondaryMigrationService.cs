/*
 * Keeps one process controller per migration id, built on the first start or restart of one of its
 * items and reused by later calls. Stopping or completing a migration removes and disposes its
 * controller. The host's loop calls ExecutePendingOperations, which sends the heartbeat with each
 * controller's current items and then pushes the history queued in _historyToSend. Controllers
 * report item changes through OnItemsUpdated, which publishes them.
 */
using System.Collections.Concurrent;
using System.Net;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.MigrationProcess.Interfaces;
using Microsoft.Extensions.Options;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.MasterService.Events;
using ObbeNo.MasterService.ServiceSettings;
using ObbeNo.MigrationInterface;
using ObbeNo.MigrationInterface.Grpc;

namespace ObbeNo.SlaveService;

/// <summary>
/// The secondary migration service: runs the items the primary hands it, one worker process each,
/// through one process controller a migration, and reports each item's state to the primary.
/// </summary>
public partial class SecondaryMigrationService : ISecondaryMigrationService, ISecondaryService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(SecondaryMigrationService));

    private readonly IEventsPublisher _eventsPublisher;
    private readonly IOptions<ServiceConfig> _serviceConfig;
    private readonly IFeaturesConfiguration _featuresConfiguration;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IArchiveStatisticMigrationRepository _archiveRepository;
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IConfigurationFileRepository _configurationFileRepository;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Keyed case-insensitively by migration id. An entry exists only while the migration runs
    /// here, and its absence is how ExecutePendingOperations tells that a migration has ended.
    /// </summary>
    private readonly ConcurrentDictionary<string, IProcessController> _controllers = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds configurations of multi-server batches with SQLite history. It is filled when a
    /// controller is built and emptied by ExecutePendingOperations after the migration's last send.
    /// </summary>
    private readonly ConcurrentDictionary<string, Configuration> _historyToSend = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Serialises controller creation, so two items of one migration arriving together build a
    /// single controller.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// The service provider hands the engine's statistics manager to the half that builds the
    /// process controllers.
    /// </summary>
    public SecondaryMigrationService(IEventsPublisher eventsPublisher, IOptions<ServiceConfig> serviceConfig, IFeaturesConfiguration featuresConfiguration,
        IConfigurationRepository configurationRepository, IProjectRepository projectRepository, IArchiveStatisticMigrationRepository archiveRepository,
        IStorageLocationManager storageLocationManager, IServiceProvider serviceProvider, IMigrationItemRepository migrationItemRepository,
        IConfigurationFileRepository configurationFileRepository)
    {
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
        _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _archiveRepository = archiveRepository ?? throw new ArgumentNullException(nameof(archiveRepository));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
    }

    public void StartItemMigration(ItemToMigrate item)
    {
        ArgumentNullException.ThrowIfNull(item);
        Logger.Info("Starting item {0} of migration {1}", item.Id, item.MigrationProcessId);
        // Builds the migration's controller when this is its first item, and that build writes the
        // batch's configuration file.
        GetOrCreateController(item.MigrationProcessId)
            .StartMigrateItem(item.Id, item.PreMigrationStepFail, item.ParallelMigrationType, item.RetryFailedItemsMode);
    }

    public void StopMigrateItem(ItemToMigrate item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Unlike starting, stopping never creates a controller, so an item of an unknown migration
        // is ignored. A null migration id becomes an empty key, because ConcurrentDictionary
        // rejects null keys.
        if (_controllers.TryGetValue(item.MigrationProcessId ?? string.Empty, out var controller))
        {
            Logger.Info("Stopping item {0} of migration {1}", item.Id, item.MigrationProcessId);
            controller.StopMigrateItem(item.Id, item.ParallelMigrationType);
        }
    }

    public void RestartMigrateItem(ItemToMigrate item)
    {
        ArgumentNullException.ThrowIfNull(item);
        Logger.Info("Restarting item {0} of migration {1}", item.Id, item.MigrationProcessId);
        // A restart also creates the controller when it is missing, and passes this service's id
        // and the item's trace flag.
        GetOrCreateController(item.MigrationProcessId)
            .RestartMigrateItem(item.Id, EventsPublisher.ServiceId, item.EnableTrace, item.ParallelMigrationType, item.RetryFailedItemsMode);
    }

    public void Stop(string migrationId, StopReason stopReason = StopReason.None)
    {
        // Removing the controller before stopping it means later item calls for this migration
        // find no controller while its processes are stopped.
        if (_controllers.TryRemove(migrationId ?? string.Empty, out var controller))
        {
            Logger.Info("Stopping migration {0} ({1})", migrationId, stopReason);
            controller.StopAll(false);
            controller.Dispose(false);
        }

        // Published even when no controller was found; its returned value is discarded.
        _ = _eventsPublisher.PublishSecondaryServiceMigrationStopped(migrationId);
    }

    public void MigrationCompleted(string migrationId)
    {
        // Disposed without StopAll. The entry stays in _historyToSend, so the next pass sends its
        // history once more and then drops it.
        if (_controllers.TryRemove(migrationId ?? string.Empty, out var controller))
        {
            Logger.Info("Migration {0} completed", migrationId);
            controller.Dispose(false);
        }
    }

    public void KillMigrationItemProcess(string migrationId, string id)
    {
        if (_controllers.TryGetValue(migrationId ?? string.Empty, out var controller))
        {
            controller.KillMigrationProcess(id);
        }
    }

    /// <summary>
    /// Sums ActiveProcessWorkers over every item of every controller, so an item with 3 workers
    /// counts as 3.
    /// </summary>
    public int GetTotalActiveMigrationWorkers() =>
        _controllers.Values.Sum(c => c.CurrentlyProcessingItems.Sum(i => i.ActiveProcessWorkers));

    public void Dispose(bool isShutdown)
    {
        // Keys are copied first and each removal is checked, so a controller removed meanwhile by
        // Stop is not disposed twice.
        foreach (var migrationId in _controllers.Keys.ToList())
        {
            if (_controllers.TryRemove(migrationId, out var controller))
            {
                controller.Dispose(isShutdown);
            }
        }
    }

    /// <summary>
    /// One pass of the secondary's loop: its heartbeat to the primary (the items it runs, and the
    /// pending operation it is busy with), then that operation. The workers of a multi-server batch
    /// whose history location is SQLite keep the migration history in local files; it is sent to
    /// Redis, where the workers of every server read it. A migration that has ended here is sent a
    /// last time, then dropped.
    /// </summary>
    public void ExecutePendingOperations(bool usePrimaryService, uint maxMigrationProcesses, Guid migrationLogicalServiceId)
    {
        // The snapshot is taken before the heartbeat, so the heartbeat's pending operation matches
        // what this pass sends.
        var pending = _historyToSend.ToList();
        // The item map is built from the controllers at this moment; a migration started
        // afterwards is reported on the next pass.
        var heartbeat = BuildHeartbeat(usePrimaryService, maxMigrationProcesses, migrationLogicalServiceId,
            _controllers.ToDictionary(c => c.Key, c => c.Value.CurrentlyProcessingItems), _serviceConfig.Value);
        if (pending.Count > 0)
        {
            heartbeat.PendingOperation = PendingOperation.ProcessingMigrationHistory;
        }

        // Blocks until the heartbeat is published. If publishing throws, no history is sent on
        // this pass and _historyToSend keeps its entries.
        _eventsPublisher.PublishSecondaryServiceHeartbeat(heartbeat).GetAwaiter().GetResult();
        foreach (var (migrationId, configuration) in pending)
        {
            // Checked before sending, so a migration that ends during this send is sent once more
            // on the next pass.
            var ended = !_controllers.ContainsKey(migrationId);
            foreach (var user in configuration.UserConfigurations)
            {
                MigrationHistoryServerManager.SendToRedis(configuration, user.ImportName);
            }

            if (ended)
            {
                _historyToSend.TryRemove(migrationId, out _);
            }
        }
    }

    /// <summary>
    /// Reads the host name, machine name, time and version at each call. MaxUsers clamps the
    /// unsigned limit to int, so 3,000,000,000 becomes 2,147,483,647. PendingOperation starts as
    /// None, and ExecutePendingOperations raises it when history is waiting.
    /// </summary>
    public static HeartbeatEventArgs BuildHeartbeat(bool usePrimaryService, uint maxMigrationProcesses, Guid sessionId,
        Dictionary<string, List<SecondaryServiceProcessingItem>> state, ServiceConfig serviceConfig) => new()
    {
        SessionId = sessionId,
        SlaveName = EventsPublisher.ServiceId,
        HostName = Dns.GetHostName(),
        VmName = Environment.MachineName,
        Timestamp = DateTime.UtcNow,
        MaxUsers = (int)Math.Min(maxMigrationProcesses, int.MaxValue),
        State = state,
        Version = VersionHelper.GetAppVersionString(),
        IsPrimary = usePrimaryService,
        PendingOperation = PendingOperation.None,
        SecondaryServiceSettingsDefaults = ServiceSettingsDefaultsCache.GetOwnSecondaryDefaults(serviceConfig)
    };

    /// <summary>
    /// Reports the items a process controller starts or sees end: None while an item runs, its
    /// result once it has ended.
    /// </summary>
    public void OnItemsUpdated(string migrationId, List<string> ids, bool migrationComplete, int exitProcessCode)
    {
        foreach (var id in ids ?? new List<string>())
        {
            // A null list publishes nothing. The exit code is read as a ResultStatus value, and
            // while items still run every id gets None.
            var result = migrationComplete ? (ResultStatus)exitProcessCode : ResultStatus.None;
            // The last argument is true only for a completed item whose status is Aborted.
            _ = _eventsPublisher.PublishStateChanged(migrationId, id, result, migrationComplete && result == ResultStatus.Aborted);
        }
    }

    private IProcessController GetOrCreateController(string migrationId)
    {
        // A null or empty id throws here, before the lock, so StartItemMigration and
        // RestartMigrateItem reject items that have no migration.
        ArgumentException.ThrowIfNullOrEmpty(migrationId);
        lock (_gate)
        {
            if (_controllers.TryGetValue(migrationId, out var existing))
            {
                return existing;
            }

            IProcessController controller = null;
            // A partial method with no implementing declaration is not called, which leaves
            // controller null.
            CreateProcessController(migrationId, ref controller);
            if (controller == null)
            {
                throw new InvalidOperationException("This build has no process controller: worker processes cannot be started.");
            }

            // Stored only after a controller is built; if CreateProcessController throws, nothing
            // is stored and the next item of the migration tries again.
            _controllers[migrationId] = controller;
            return controller;
        }
    }

    /// <summary>
    /// Builds the process controller of a migration from its configuration: the other half of this
    /// class, which builds with the engine.
    /// </summary>
    partial void CreateProcessController(string migrationId, ref IProcessController controller);
}
