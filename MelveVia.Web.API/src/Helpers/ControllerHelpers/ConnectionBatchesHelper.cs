/*
 * Creates, lists, updates, copies, retags and deletes connection batches, which are stored as
 * configuration entries tied to a project and to a source and a destination platform connection.
 * Write paths first run repository checks that throw not-found or conflict exceptions, then
 * persist through the repositories and call the primary migration service client. That client is
 * built once in the constructor and shared by every method. The overview and delete paths combine
 * stored rows with live state from that client (running migrations and the environment scan
 * status), and the gRPC calls are awaited or blocked on synchronously.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Enums;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Notification;
using ObbeNo.Domain.Platforms;
using ObbeNo.Domain.Utils;
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

/// <summary>
/// Holds no per-request state: every method reads the current user from the user info provider at
/// call time, so one instance can serve many requests.
/// </summary>
public class ConnectionBatchesHelper : IConnectionBatchesHelper
{
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
    private readonly IConnectionFactory _connectionFactory;
    private readonly INotificationPublisher _notificationPublisher;
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
    private readonly IProjectConnectionRepository _projectConnectionRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IConfigurationFileRepository _configurationFileRepository;
    private readonly IToolsService _toolsService;
    private readonly IAllowedActionsHelper _allowedActionsHelper;
    private readonly IMigrationItemScopeResolver _migrationItemScopeResolver;

    /// <summary>
    /// Each stored dependency is null-checked here. The gRPC clients factory is not stored; it is
    /// only used once to build the migration service client.
    /// </summary>
    public ConnectionBatchesHelper(IProjectConnectionRepository projectConnectionRepository,
        IUserInfoProvider userInfoProvider, IConfigurationRepository configurationRepository,
        IGrpcClientsFactory grpcClientsFactory, IProjectRepository projectRepository,
        IPlatformConnectionRepository platformConnectionRepository,
        IConnectionConfigurationHelper connectionConfigurationHelper,
        IConnectionFactory connectionFactory, INotificationPublisher notificationPublisher, IConfigurationFileRepository configurationFileRepository, IToolsService toolsService, IAllowedActionsHelper allowedActionsHelper, IMigrationItemScopeResolver migrationItemScopeResolver)
    {
        _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
        _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        _allowedActionsHelper = allowedActionsHelper ?? throw new ArgumentNullException(nameof(allowedActionsHelper));
        _migrationItemScopeResolver = migrationItemScopeResolver ?? throw new ArgumentNullException(nameof(migrationItemScopeResolver));
        // The factory needs its own check because its null-coalescing cannot happen inline: it is
        // dereferenced on the next line rather than assigned.
        ThrowIf.Argument.IsNull(grpcClientsFactory);

        _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
    }

    /// <summary>
    /// Every validation runs before any write, so a missing project or connection, a duplicate
    /// name, or an unlinked source and destination pair throws before anything is persisted. The
    /// new id is generated up front because it serves as the entry id, the application name, the
    /// database name passed to the migration service and the target of the merged connection files.
    /// </summary>
    public Guid CreateConnectionBatch(CreateConnectionBatchRequest request)
    {
        ThrowIf.Argument.IsNull(request);

        ValidateProjectExists(request.ProjectId);
        ValidateConnectionBatchUniqueName(request.ProjectId, request.BatchName);
        ValidateSourceConnectionExists(request.SourceConnectionId);
        ValidateDestinationConnectionExists(request.DestinationConnectionId);
        ValidateProjectSourceDestinationInformation(request.ProjectId, request.SourceConnectionId, request.DestinationConnectionId);

        var configurationId = Guid.NewGuid();
        var configuration = _connectionConfigurationHelper.MergeConnectionsToConfiguration(request.SourceConnectionId, request.DestinationConnectionId, _userInfoProvider.CurrentUser.CustomerId, configurationId);
        // A null phase in the request keeps whatever phase the merged configuration already
        // carries.
        configuration.MigrationPhase = request.MigrationPhase ?? configuration.MigrationPhase;
        configuration.SqlConnectionString = _connectionFactory.ConnectionString;
        configuration.DatabaseProvider = _connectionFactory.DatabaseProvider;
        // Batches created here are always flagged for multi-server migration, whatever the merged
        // connections say.
        configuration.MultiServerMigration = true;

        configuration.ApplicationName = configurationId.ToString();
        configuration.ConfigurationName = request.BatchName;
        configuration.LastMigrationStartTime = DateTimeUtility.EpochTime;

        // With centralised logging on, the trace level is forced to the deepest package level,
        // overriding the merged value.
        if (configuration.CentralisedLogging)
        {
            configuration.TraceLevel = DebugLevel.PACKAGE_DEEP;
        }

        // The entry stores the request's phase as given, which may be null, while the serialized
        // configuration holds the fallback chosen above. The entry starts with status "Ready".
        var configurationEntry = new ConfigurationEntry
        {
            Id = configurationId,
            Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configurationId),
            Description = String.Empty,
            Name = request.BatchName,
            ProjectId = request.ProjectId,
            SourceConnectionId = request.SourceConnectionId,
            DestinationConnectionId = request.DestinationConnectionId,
            Status = "Ready",
            MigrationPhase = request.MigrationPhase,
            MigrationItemsBatchType = request.MigrationItemsBatchType,
            Tags = request.Tags
        };

        // Order matters: the entry is inserted first, then a database named after the entry id is
        // requested for the customer, and the connection files are merged under the same id last.
        _configurationRepository.Insert(configurationEntry, _userInfoProvider.CurrentUser.UserId);

        _primaryMigrationServiceClient.CreateDatabase(configurationEntry.Id.ToString(), _userInfoProvider.CurrentUser.CustomerId.ToString(), false);

        _connectionConfigurationHelper.MergeConnectionFiles(request.SourceConnectionId, request.DestinationConnectionId, configurationId);

        return configurationEntry.Id;
    }

    /// <summary>
    /// Checks run in this order: the batch must exist (not found), must have no running migration
    /// (conflict), and must not be the target of the current environment scan (conflict). The
    /// actual removal is delegated to the tools service as an event.
    /// </summary>
    public void DeleteConnectionBatch(DeleteConnectionBatchRequest request)
    {
        ThrowIf.Argument.IsNull(request);

        ValidateEntityExists(request.ConfigurationId);
        // Blocks on the asynchronous scan-state call. The state is read before the running check
        // but only compared afterwards.
        var environmentMigrationScanStatusModel = _primaryMigrationServiceClient.GetEnvironmentScanState().Result;

        if (IsConfigurationRunning(request.ConfigurationId))
        {
            throw new ConflictException("The connection batch is currently running one or more migrations and cannot be deleted.");
        }

        // A null scan model means no scan is reported, so deletion is allowed.
        if (environmentMigrationScanStatusModel != null && environmentMigrationScanStatusModel.ConfigurationId == request.ConfigurationId)
        {
            throw new ConflictException("Cannot delete connection batch while an environment migration scan is in progress.");
        }

        _toolsService.DeleteConfigBatch(new DeleteConfigBatchEvent
        {
            ConfigurationId = request.ConfigurationId,
            CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            UserId = _userInfoProvider.CurrentUser.UserId,
        });
    }

    /// <summary>
    /// Groups the project's overview rows by project and destination, then by source connection.
    /// Within each source, rows whose configuration id is Guid.Empty are dropped from Batches, so a
    /// source with no batch still appears with an empty list. For example, rows for sources 3 and 5
    /// where only 5 has a batch give two sources, and source 3 has no batches. Sources are sorted
    /// by platform id then name; batches are sorted by name, with a null name shown as "Default".
    /// </summary>
    public async Task<GetProjectBatchesOverviewResponse> GetProjectConnectionBatchesOverview(GetProjectConnectionBatchesOverviewRequest request)
    {
        ThrowIf.Argument.IsNull(request);
        var projectConnectionBatchesOverviewEntries = _projectConnectionRepository.GetProjectConnectionOverviewData(request.ProjectId, _userInfoProvider.CurrentUser.CustomerId);

        // Both gRPC results are fetched once and reused for every row, instead of one call per
        // batch.
        var environmentScanStatus = await _primaryMigrationServiceClient.GetEnvironmentScanState();
        Dictionary<string, MigrationProcessState> grpcBatchesOverallState = await _primaryMigrationServiceClient.GetRunningOverallMigrations();
        // Only the first project/destination group is returned; when the repository returns no
        // rows, an empty response object is returned instead of null.
        return projectConnectionBatchesOverviewEntries
            .GroupBy(s => new { s.ProjectId, s.ProjectName, s.LicenseKey, s.DestinationPlatformId, s.DestinationConnectionId, s.DestinationDomain, s.DestinationName })
            .Select(g =>
                new GetProjectBatchesOverviewResponse
                {
                    ProjectId = g.Key.ProjectId,
                    LicenseKey = g.Key.LicenseKey,
                    ProjectName = g.Key.ProjectName,
                    DestinationConnection = new DestinationConnectionBatchesOverview
                    {
                        Id = g.Key.DestinationConnectionId,
                        Name = g.Key.DestinationName,
                        Domain = g.Key.DestinationDomain,
                        PlatformId = g.Key.DestinationPlatformId,
                        PlatformName = g.Key.DestinationPlatformId.ToString()
                    },
                    SourceConnections = g
                        .GroupBy(g2 => new { g2.SourceConnectionId, g2.SourceDomain, g2.SourceName, g2.SourcePlatformId })
                        .Select(gg =>
                            new SourceConnectionBatchesOverview
                            {
                                Id = gg.Key.SourceConnectionId,
                                Name = gg.Key.SourceName,
                                Domain = gg.Key.SourceDomain,
                                PlatformId = gg.Key.SourcePlatformId,
                                PlatformName = gg.Key.SourcePlatformId.ToString(),
                                DomainScanRunning = IsEnvironmentScanInProgress(g.Key.ProjectId, gg.Key.SourceConnectionId, environmentScanStatus),
                                IsBatchScanSupported = IsAdvancedDetectionAvailableForSourcePlatform(gg.Key.SourcePlatformId),
                                AllowedActions = _allowedActionsHelper.BuildAllowedActionsModel(gg.Key.SourcePlatformId, g.Key.DestinationPlatformId),
                                Batches = gg
                                    .Where(s => s.ConfigurationId != Guid.Empty)
                                    .Select(s => new BatchItemBatchesOverview
                                    {
                                        ConfigurationId = s.ConfigurationId,
                                        Name = s.BatchName ?? "Default",
                                        CreatedOn = s.CreatedOn,
                                        MigrationPhase = s.MigrationPhase,
                                        MainBatchType = s.MainBatchType,
                                        IsBatchScanRunning = IsBatchScanInProgress(s.ConfigurationId, environmentScanStatus),
                                        Tags = s.Tags ?? string.Empty,
                                        State = GetBatchState(s.ConnectionBatchLatestMigrationProcessState, s.ConfigurationId, grpcBatchesOverallState),
                                    })
                                    .OrderBy(s => s.Name)
                                    .ToList()
                            })
                            .OrderBy(s => s.PlatformId)
                            .ThenBy(s => s.Name)
                            .ToList()
                })
            .FirstOrDefault() ?? new GetProjectBatchesOverviewResponse();
    }

    /// <summary>
    /// Partial update: each null field in the request keeps the stored value, so a request carrying
    /// only tags changes nothing else. Throws not found when the id is unknown.
    /// </summary>
    public Guid UpdateConnectionBatch(UpdateConnectionBatchRequest request)
    {
        ThrowIf.Argument.IsNull(request);

        var configurationEntry = ValidateEntityExists(request.ConfigurationId);
        configurationEntry.Name = request.BatchName ?? configurationEntry.Name;
        configurationEntry.MigrationPhase = request.MigrationPhase ?? configurationEntry.MigrationPhase;
        configurationEntry.Tags = request.Tags ?? configurationEntry.Tags;

        _configurationRepository.Update(configurationEntry, _userInfoProvider.CurrentUser.UserId);

        return configurationEntry.Id;
    }

    /// <summary>
    /// The new batch is built in steps: the repository copies the chosen migration items into a new
    /// configuration and returns its id, then the configuration data is copied and stored under
    /// that id, the source's configuration files are re-inserted for it, a database is requested,
    /// and a customer notification is published.
    /// </summary>
    public Guid CopyToNewBatch(CopyToNewBatchRequest request)
    {
        ThrowIf.Argument.IsNull(request);
        // An empty id list is rejected before any lookup.
        if (!request.MigrationItemIds.Any())
        {
            throw new BadRequestException("MigrationItemIds cannot be empty");
        }

        Guid existingConfigurationId = request.ConfigurationId;

        // The resolver is called for its throwing behaviour only; its result is not used here.
        _migrationItemScopeResolver.ResolveOrThrow(existingConfigurationId, request.MigrationItemIds);

        // The entry was already resolved above, so a missing entry here is treated as a database
        // fault, not a not-found.
        var existingEntry = _configurationRepository.GetById(existingConfigurationId) ?? throw new DatabaseException();
        Guid projectId = existingEntry.ProjectId;

        // Uniqueness is checked within the source batch's project, because the new batch joins
        // that project.
        ValidateConnectionBatchUniqueName(projectId, request.NewBatchName);

        Guid newConfigurationId = _configurationRepository
            .CopyMigrationItemsToNewBatchConfiguration(existingEntry.Id, request.MigrationItemIds, request.NewBatchName, (int)request.Type, _userInfoProvider.CurrentUser.UserId, request.Tags);

        var newConfiguration = ConfigurationUtils.CopyConfigurationForNewBatch(existingEntry.Configuration, existingEntry.Id, newConfigurationId, request.NewBatchName);

        _configurationRepository.UpdateConfigurationData(newConfigurationId, newConfiguration, _userInfoProvider.CurrentUser.UserId);

        var configurationFiles = _configurationFileRepository.GetConfigurationFiles(existingEntry.Id);

        foreach (var configurationFile in configurationFiles)
        {
            // The loaded file objects are reused: only their configuration id is repointed before
            // each is inserted again.
            configurationFile.ConfigurationId = newConfigurationId;
            _configurationFileRepository.Insert(configurationFile, _userInfoProvider.CurrentUser.UserId, true);
        }

        _primaryMigrationServiceClient.CreateDatabase(newConfigurationId.ToString(), _userInfoProvider.CurrentUser.CustomerId.ToString(), false);

        // The first argument collection is empty; the new batch name is passed in the second
        // collection.
        _notificationPublisher.PublishCustomerInfoNotification("New connection batch created",
                                                            "Connection batch created from existing batch {0}",
                                                            MetaType.CONNECTION_BATCH_COPY_TO_NEW_BATCH,
                                                            [],
                                                            [request.NewBatchName]);

        return newConfigurationId;
    }

    /// <summary>
    /// Tags are stored as one comma-and-space separated string, e.g. ["wave1", "finance"] becomes
    /// "wave1, finance". The batch id is not checked for existence here.
    /// </summary>
    public void UpdateConfigurationBatchTags(UpdateBatchTagsRequest request)
    {
        ThrowIf.Argument.IsNull(request);
        _configurationRepository.UpdateConfigurationTags(request.ConfigurationId, string.Join(", ", request.Tags));
    }

    /// <summary>
    /// Returns the stored entry so callers can both validate and modify it with one repository
    /// read.
    /// </summary>
    private ConfigurationEntry ValidateEntityExists(Guid entityId)
    {
        var connectionBatch = _configurationRepository.GetById(entityId);
        if (connectionBatch == null)
        {
            throw new NotFoundException($"The connection batch can not be found for the given id: {entityId}");
        }
        return connectionBatch;
    }

    /// <summary>
    /// Blocks on the gRPC call. Keys are compared as strings against Guid.ToString(), which gives
    /// the lowercase hyphenated form, so a key only matches when it is written in that form.
    /// </summary>
    private bool IsConfigurationRunning(Guid configurationId)
    {
        var migrations = _primaryMigrationServiceClient.GetRunningOverallMigrations().Result;
        return migrations.Any(k => k.Key.ToString() == configurationId.ToString());
    }

    /// <summary>
    /// True only when a scan state exists, its status is in progress (a null status is replaced by
    /// the enum's default value first), and it targets this exact configuration.
    /// </summary>
    private bool IsBatchScanInProgress(Guid configurationId, EnvironmentMigrationScanStatusModel? environmentScanState)
    {
        return environmentScanState is { } status
            && status.Status.GetValueOrDefault().IsInProgress()
            && status.ConfigurationId == configurationId;
    }

    /// <summary>
    /// The export platform value is first mapped to a source platform, because the scan
    /// availability check works on source platforms.
    /// </summary>
    private static bool IsAdvancedDetectionAvailableForSourcePlatform(MigrationPlatformExport sourcePlatformId)
    {
        var mappedSourcePlatform = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(sourcePlatformId);
        return EnvironmentScanUtil.CheckIsEnvironmentScanAvailable(mappedSourcePlatform);
    }

    /// <summary>
    /// Answers whether the in-progress scan belongs to this project and this source connection. It
    /// does a repository lookup of the scanned configuration on each call, and the overview calls
    /// it once per source group.
    /// </summary>
    private bool IsEnvironmentScanInProgress(Guid projectId,
        int sourceConnectionId,
        EnvironmentMigrationScanStatusModel? environmentScanState)
    {
        if (environmentScanState is not { } statusModel)
        {
            return false;
        }

        // No scan, a scan that is not in progress, or a scan without a configuration id all count
        // as no scan for this source.
        if (!statusModel.Status.GetValueOrDefault().IsInProgress() || statusModel.ConfigurationId is null || statusModel.ConfigurationId == Guid.Empty)
        {
            return false;
        }

        var configInfo = _configurationRepository.GetShortInfo(statusModel.ConfigurationId.Value);

        return configInfo.ProjectId == projectId && configInfo.SourceConnectionId == sourceConnectionId;
    }

    /// <summary>
    /// The live gRPC state overrides the stored state unless the live state is READY. For example,
    /// stored COMPLETED with live DATA_MOVED gives RUNNING, while stored FAILED with live READY
    /// stays FAILED. The three intermediate phases and ERRORS all map to RUNNING. Any state not
    /// listed throws.
    /// </summary>
    private static BatchState GetBatchState(MigrationProcessState? batchState, Guid configurationId, Dictionary<string, MigrationProcessState> grpcBatchesOverallState)
    {
        var finalMigrationProcessState = batchState;
        if (grpcBatchesOverallState.TryGetValue(configurationId.ToString(), out var grpcState) && grpcState != MigrationProcessState.READY)
        {
            finalMigrationProcessState = grpcState;
        }

        if (finalMigrationProcessState.HasValue)
        {
            return finalMigrationProcessState.Value switch
            {
                MigrationProcessState.READY => BatchState.NOT_STARTED,
                MigrationProcessState.SCHEMAS_MIGRATED => BatchState.RUNNING,
                MigrationProcessState.DATA_MOVED => BatchState.RUNNING,
                MigrationProcessState.DATA_POST_UPDATES => BatchState.RUNNING,
                MigrationProcessState.COMPLETED => BatchState.COMPLETED,
                MigrationProcessState.STOPPED => BatchState.STOPPED,
                MigrationProcessState.FAILED => BatchState.FAILED,
                MigrationProcessState.ERRORS => BatchState.RUNNING,
                _ => throw new ArgumentOutOfRangeException()
            };
        }


        // No stored state and no non-READY live state means the batch has never been started.
        return BatchState.NOT_STARTED;
    }

    /// <summary>
    /// Only checks existence; whether the connection can act as a source is not checked here.
    /// </summary>
    private void ValidateSourceConnectionExists(int sourceConnectionId)
    {
        var platformConnection = _platformConnectionRepository.GetById(sourceConnectionId);
        if (platformConnection == null)
        {
            throw new NotFoundException($"The source platform connection can not be found for the given id: {sourceConnectionId}");
        }
    }

    /// <summary>
    /// The default `new()` for a Guid is Guid.Empty, so no batch is excluded unless an id is
    /// passed. The callers here never pass one. Names compare case-insensitively with the invariant
    /// culture, so "Wave 1" clashes with "wave 1". Rows with a null or empty name never clash.
    /// </summary>
    private void ValidateConnectionBatchUniqueName(Guid projectId, string batchName, Guid configurationId = new())
    {
        var projectConnectionSummaryEntries = _projectConnectionRepository.GetProjectConnectionOverviewData(projectId, _userInfoProvider.CurrentUser.CustomerId);

        var projectHasExistingBatchWithSameName = projectConnectionSummaryEntries
            .Where(s => configurationId == Guid.Empty || s.ConfigurationId != configurationId)
            .Any(s => !String.IsNullOrEmpty(s.BatchName) && s.BatchName.Equals(batchName, StringComparison.InvariantCultureIgnoreCase));

        if (projectHasExistingBatchWithSameName)
        {
            throw new ConflictException($"A connection batch already exists with the name: {batchName} for the project: {projectId}");
        }
    }

    /// <summary>
    /// The pair must appear together in one connection of a summary for this project; having the
    /// source and destination in separate connections does not pass. A failure is reported as a
    /// conflict rather than as not found.
    /// </summary>
    private void ValidateProjectSourceDestinationInformation(Guid projectId, int sourceId, int destinationId)
    {
        var projectConnectionSummaryEntries = _projectConnectionRepository.GetProjectConnectionSummaries(_userInfoProvider.CurrentUser.CustomerId, false);

        var projectSourceDestinationExists = projectConnectionSummaryEntries.Any(s =>
            s.ProjectId == projectId && s.Connections.Any(s => s.SourceConnection?.Id == sourceId && s.DestinationConnection?.Id == destinationId));

        if (!projectSourceDestinationExists)
        {
            throw new ConflictException($"No project connection exists with source: {sourceId} and destination: {destinationId} for the project: {projectId}");
        }
    }

    /// <summary>
    /// Throws not found so that batch creation stops before the connection checks run.
    /// </summary>
    private void ValidateProjectExists(Guid projectId)
    {
        var project = _projectRepository.GetById(projectId);
        if (project == null)
        {
            throw new NotFoundException($"The project can not be found for the given id: {projectId}");
        }
    }

    /// <summary>
    /// Mirrors the source check above, with a message that names the destination.
    /// </summary>
    private void ValidateDestinationConnectionExists(int destinationConnectionId)
    {
        var platformConnection = _platformConnectionRepository.GetById(destinationConnectionId);
        if (platformConnection == null)
        {
            throw new NotFoundException($"The destination platform connection can not be found for the given id: {destinationConnectionId}");
        }
    }
}
