/*
 * Handles the migration progress page: starting, stopping and restarting migrations, reading live
 * or archived statistics and summaries, and producing or downloading reports. Most public methods
 * first confirm the configuration exists through GetConfigurationEntryByIdOrThrow. State-changing
 * calls then ask the primary migration gRPC client for the process state before sending a command
 * through that same client. The only state shared between calls is the injected dependencies and
 * that one client, built in the constructor. Failures reach the caller as ConflictException,
 * NotFoundException, BadRequestException, DatabaseException or InternalServerErrorException.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Common.Constants;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Common.Operations;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Enums;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Helpers.Services;
using MelveVia.Web.API.Settings;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ObbeNo.Common.Models;
using ObbeNo.Common.Models.VolumeCap;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.MigrationValidation;
using ObbeNo.Domain.MigrationValidation.Interfaces;
using ObbeNo.Domain.RetryFailedItems;
using System.Text;
using System.Text.Json;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

/// <summary>
/// Holds no per-request state. Each method reads what it needs from repositories or the gRPC
/// client, then either returns a DTO or sends a command.
/// </summary>
public class ConnectionBatchesProgressHelper : IConnectionBatchesProgressHelper
{
    private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IConfigurationPreprocessor _configurationPreprocessor;
    private readonly IMigrationProcessRepository _migrationProcessRepository;
    private readonly IMigrationValidatorFactory<IMigrationStartValidator> _migrationValidatorFactory;
    private readonly IStatisticMigrationRepository _statisticMigrationRepository;
    private readonly IStatisticsHelper _statisticsHelper;
    private readonly ITotalStatisticsFactory _totalStatisticsFactory;
    private readonly IArchiveStatisticMigrationRepository _archiveStatisticMigrationRepository;
    private readonly IConfigurationProvider _configurationProvider;
    private readonly IMappingService _mappingService;
    private readonly IProjectRepository _projectRepository;
    private readonly IConfigurationReportRepository _configurationReportRepository;
    private readonly IMigrationSchedulingRepository _migrationSchedulingRepository;
    private readonly IFeaturesConfiguration _featuresConfiguration;
    private readonly IUserInfoProvider _userInfoProvider;
    /// <summary>
    /// Created once in the constructor from _grpcClientsFactory and reused by every method for
    /// state queries, commands and report generation.
    /// </summary>
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
    private readonly ILogger<ConnectionBatchesProgressHelper> _logger;
    private readonly IOptions<ApiSettings> _apiSettings;
    private readonly IGrpcClientsFactory _grpcClientsFactory;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IRetryFailedItemsGuardFactory _retryFailedItemsGuardFactory;

    /// <summary>
    /// Every dependency is required. A null argument throws ArgumentNullException here rather than
    /// failing later inside a request.
    /// </summary>
    public ConnectionBatchesProgressHelper(
        IConfigurationRepository configurationRepository,
        IConnectionConfigurationHelper connectionConfigurationHelper,
        IProjectRepository projectRepository,
        IUserInfoProvider userInfoProvider,
        ILogger<ConnectionBatchesProgressHelper> logger,
        IStatisticMigrationRepository statisticMigrationRepository,
        IConfigurationPreprocessor configurationPreprocessor,
        IGrpcClientsFactory grpcClientsFactory,
        IMigrationValidatorFactory<IMigrationStartValidator> migrationValidatorFactory,
        ITotalStatisticsFactory totalStatisticsFactory,
        MelveVia.Migrate.Common.Mappers.IMappingService mappingService,
        IMigrationProcessRepository migrationProcessRepository,
        IStatisticsHelper statisticsHelper,
        IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository,
        IConfigurationReportRepository configurationReportRepository,
        IMigrationSchedulingRepository migrationSchedulingRepository,
        IFeaturesConfiguration featuresConfiguration,
        IConfigurationProvider configurationProvider,
        IOptions<ApiSettings> apiSettings,
        IStorageLocationManager storageLocationManager,
        IRetryFailedItemsGuardFactory retryFailedItemsGuardFactory)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _statisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
        _configurationPreprocessor = configurationPreprocessor ?? throw new ArgumentNullException(nameof(configurationPreprocessor));
        _migrationValidatorFactory = migrationValidatorFactory ?? throw new ArgumentNullException(nameof(migrationValidatorFactory));
        _totalStatisticsFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));
        _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
        _migrationProcessRepository = migrationProcessRepository ?? throw new ArgumentNullException(nameof(migrationProcessRepository));
        _statisticsHelper = statisticsHelper ?? throw new ArgumentNullException(nameof(statisticsHelper));
        _archiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
        _configurationReportRepository = configurationReportRepository ?? throw new ArgumentNullException(nameof(configurationReportRepository));
        _migrationSchedulingRepository = migrationSchedulingRepository ?? throw new ArgumentNullException(nameof(migrationSchedulingRepository));
        _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _apiSettings = apiSettings ?? throw new ArgumentNullException(nameof(apiSettings));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _retryFailedItemsGuardFactory = retryFailedItemsGuardFactory ?? throw new ArgumentNullException(nameof(retryFailedItemsGuardFactory));

        // The factory is null-checked before it is used on the next line. A null factory therefore
        // raises ArgumentNullException instead of a NullReferenceException.
        _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
        // The client is built with the argument false. That flag is passed straight through and is
        // not interpreted anywhere in this class.
        _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
    }

    /// <summary>
    /// The existence lookup runs first, so an unknown id gives NotFound before any gRPC call is
    /// made.
    /// </summary>
    public async Task StopMigration(StopMigrationRequest request)
    {
        GetConfigurationEntryByIdOrThrow(request.ConfigurationId);
        // Stop uses the broader IsMigrationActive() check rather than the exact Active comparison
        // used by the item-level commands. Which process states allow stopping is therefore
        // decided by that extension.
        if (!(await MigrationProcessIsActive(request.ConfigurationId.ToString())))
            throw new ConflictException("Migration process is not active.");

        await _primaryMigrationServiceClient.Stop(request.ConfigurationId.ToString());
    }

    /// <summary>
    /// Cancels one migration item inside a running process. It is allowed only when the process
    /// state is exactly Active.
    /// </summary>
    public async Task CancelMigrationItem(CancelMigrationItemRequest request)
    {
        GetConfigurationEntryByIdOrThrow(request.ConfigurationId);
        if (!(await LastMigrationIsActiveAndComponentConnectionIsAlive(request.ConfigurationId.ToString())))
            throw new ConflictException("Migration process is not active.");

        // The import name from the request becomes the item Id. The process id is the
        // configuration id as a string, the same key used by every other gRPC call here.
        await _primaryMigrationServiceClient.StopMigrationItem(new ItemToMigrate
        {
            MigrationProcessId = request.ConfigurationId.ToString(),
            Id = request.MigrationItemImportName,
            ParallelMigrationType = request.ParallelMigrationType
        });
    }

    /// <summary>
    /// Restarts a single item. In retry-failed-items mode, the guard must first confirm that the
    /// item's current state actually allows a retry.
    /// </summary>
    public async Task RestartMigrationItem(RestartMigrationItemRequest request)
    {
        GetConfigurationEntryByIdOrThrow(request.ConfigurationId);
        if (!(await LastMigrationIsActiveAndComponentConnectionIsAlive(request.ConfigurationId.ToString())))
            throw new ConflictException("Migration process is not active.");

        if (request.RetryFailedItemsMode)
        {
            // The guard is created per configuration, so its decisions reflect that
            // configuration's last migration.
            var retryGuard = await _retryFailedItemsGuardFactory.CreateAsync(request.ConfigurationId);
            // Reads the state from the per-user statistic row for NotParallel, or from the
            // matching parallel row otherwise. A missing parallel row yields NotDefined, which the
            // guard then judges.
            var state = GetMigrationAssetStateOrThrow(request.ConfigurationId.ToString(), request.MigrationItemImportName, request.ParallelMigrationType);
            if (!retryGuard.CanRetryUser(request.MigrationItemImportName, state, request.ParallelMigrationType))
                throw new ConflictException("The user identified for the retry has not encountered errors in the last migration. Retrying the action is unnecessary.");
        }

        // RetryFailedItemsMode is forwarded as given. It only passed the guard above when it was
        // true.
        await _primaryMigrationServiceClient.RestartMigrateItem(new ItemToMigrate
        {
            MigrationProcessId = request.ConfigurationId.ToString(),
            Id = request.MigrationItemImportName,
            EnableTrace = request.EnableTrace,
            ParallelMigrationType = request.ParallelMigrationType,
            RetryFailedItemsMode = request.RetryFailedItemsMode
        });
    }

    /// <summary>
    /// Restarts every item whose statistic state is in the requested set. An empty set returns
    /// without any lookup or command, and without an error.
    /// </summary>
    public async Task RestartMigrationItemsByState(RestartMigrationItemsByStateRequest request)
    {
        GetConfigurationEntryByIdOrThrow(request.ConfigurationId);
        if (!(await LastMigrationIsActiveAndComponentConnectionIsAlive(request.ConfigurationId.ToString())))
            throw new ConflictException("Migration process is not active.");

        if (request.States.Any())
        {
            // The requested states are cast to MigrationState so they can be compared with the
            // State of each statistic row.
            var restartableStates = request.States.Select(s => (MigrationState)s).ToList();

            // Fetches the item statistics for the whole configuration in one call, with
            // int.MaxValue and 1 as the paging arguments, no search text, unspecified sort and no
            // state filter. The state filtering happens in memory below.
            var stats = _statisticMigrationRepository.GetMigrationItemsStatistics(request.ConfigurationId.ToString(), 
                int.MaxValue, 1, string.Empty, SortDirection.Unspecified, null, null);

            // The error is reported in two distinct cases: the configuration has no statistic rows
            // at all, or rows exist but none match the requested states.
            if (!stats.Items.Any())
                throw new ConflictException("There are no migration items that can be restarted with selected state(s).");

            // UserId of each statistic row is the import name sent to the migration service.
            var importNames = stats.Items
                .Where(x => restartableStates.Contains(x.State))
                .Select(x => x.UserId)
                .ToList();

            if (!importNames.Any())
                throw new ConflictException("There are no migration items that can be restarted with selected state(s).");

            // All bulk items are sent as NotParallel, so each matching user is restarted as a
            // whole rather than per parallel part.
            await _primaryMigrationServiceClient.BulkRestartMigrationItems(new BulkRestartMigrationItems
            {
                MigrationProcessId = request.ConfigurationId.ToString(),
                EnableTrace = request.EnableTrace,
                Items = importNames.Select(i => new BulkRestartMigrationItem(i, ParallelMigrationType.NotParallel)).ToList()
            });
        }
    }

    /// <summary>
    /// Retries every failed asset of the last migration in one bulk command. It combines item-level
    /// failures with per-part parallel failures, filters them through the retry guard and collapses
    /// each user to a single request.
    /// </summary>
    public async Task RetryFailedItemsBulk(RetryFailedItemsBulkRequest request)
    {
        GetConfigurationEntryByIdOrThrow(request.ConfigurationId);
        string mpId = request.ConfigurationId.ToString();

        if (!await LastMigrationIsActiveAndComponentConnectionIsAlive(mpId))
            throw new ConflictException("Migration process is not active.");

        // Parallel statistics already in the Failed state, each carrying its own
        // ParallelMigrationType.
        var statsFailed = _statisticMigrationRepository.GetParallelStatisticsByStates(
            mpId, new() { MigrationState.Failed }
        );
        var failedAssets = statsFailed.Select(p => (p.UserId, p.State, p.ParallelMigrationType)).ToList();

        // Item-level statistics filtered to Failed, with null paging arguments. These have no
        // parallel part, so each is tagged NotParallel below.
        var statsFailedItems = _statisticMigrationRepository.GetMigrationItemsStatistics(mpId,
            null, null, string.Empty, SortDirection.Unspecified, null, [MigrationState.Failed]).Items;
        var failedItemsAssets = statsFailedItems.Select(p => (p.UserId, p.State, ParallelMigrationType: ParallelMigrationType.NotParallel)).ToList();

        // Both sources must be empty for this early failure. A single failed row in either is
        // enough to continue to the guard.
        if (!failedAssets.Any() && !failedItemsAssets.Any())
            throw new ConflictException("There are no user identities with failed migration statistics that can be restarted.");

        // User ids that failed at item level. For these users any parallel entries are dropped
        // next, because the whole-user retry covers them.
        var failedItemsUserIds = failedItemsAssets.Select(p => p.UserId).ToHashSet();

        // Item-level entries come first, followed by parallel entries for users not already
        // present. Example: item failures [A] and parallel failures [(A, Contact), (B, Document),
        // (B, Mailbox)] give [(A, NotParallel), (B, Document), (B, Mailbox)].
        var retry =
            failedItemsAssets.Concat(
                failedAssets.Where(a => !failedItemsUserIds.Contains(a.UserId))
            ).ToList();

        var retryGuard = await _retryFailedItemsGuardFactory.CreateAsync(request.ConfigurationId);

        // Entries the guard rejects are removed, and the rest are grouped by user. A group holding
        // more than one entry becomes a single NotParallel restart. Continuing the example, with
        // all entries allowed, A stays (A, NotParallel) and B's two entries become (B,
        // NotParallel).
        var bulkItems = retry.Where(p => retryGuard.CanRetryUser(p.UserId, p.State, p.ParallelMigrationType))
            .Select(p => new BulkRestartMigrationItem(p.UserId, p.ParallelMigrationType))
            .GroupBy(p => p.UserId)
            .Select(p => p.Count() != 1 ? new BulkRestartMigrationItem(p.Key, ParallelMigrationType.NotParallel) : p.First()).ToList();

        // A second emptiness check is needed because the guard may reject every candidate that
        // passed the first check.
        if (!bulkItems.Any())
            throw new ConflictException("There are no user identities with failed migration statistics that can be restarted.");

        // Unlike RestartMigrationItemsByState, this sends RetryFailedItemsMode = true and no
        // EnableTrace value.
        await _primaryMigrationServiceClient.BulkRestartMigrationItems(new BulkRestartMigrationItems
        {
            MigrationProcessId = mpId,
            Items = bulkItems,
            RetryFailedItemsMode = true
        });
    }

    /// <summary>
    /// Collects the settings the progress page needs on load. The scheduled flag is true whenever a
    /// scheduling record exists for the configuration.
    /// </summary>
    public GetProgressPageInitSettingsResponse GetProgressPageInitSettings(GetProgressPageInitSettingsRequest request)
    {
        GetConfigurationEntryByIdOrThrow(request.ConfigurationId);

        var migrationScheduled = _migrationSchedulingRepository.Get(request.ConfigurationId);
        var isMigrationScheduled = migrationScheduled is not null;

        var retryFailedItemsMode = _featuresConfiguration.FeatureFailureItemsRetryEnabled;
        int autoRefreshPeriodSeconds = _apiSettings.Value.ProgressPageAutoRefreshPeriodSeconds;

        return new GetProgressPageInitSettingsResponse
        {
            IsMigrationScheduled = isMigrationScheduled,
            AutoRefreshPeriodSeconds = autoRefreshPeriodSeconds,
            RetryFailedItemsEnabled = retryFailedItemsMode,
        };
    }

    /// <summary>
    /// Fetches the item result and its warnings in parallel through two gRPC calls. The
    /// configuration is not looked up first.
    /// </summary>
    public async Task<GetMigrationItemDetailsResponse> GetMigrationItemDetails(GetMigrationItemDetailsRequest request)
    {
        var getItemResultWrapperTask = _primaryMigrationServiceClient.GetItemResultWrapper(new ItemDetailsRequest
        {
            MigrationId = request.ConfigurationId.ToString(),
            Id = request.ImportName,
            ParallelMigrationType = request.ParallelMigrationType
        });

        var getWarningsInfoTask = _primaryMigrationServiceClient.GetWarningsFromItemInfo(new WarningInfoRequest
        {
            MigrationProcessId = request.ConfigurationId.ToString(),
            MigrationAssetId = request.ImportName
        });

        // Both calls are already running at this point. WhenAll waits for both, and the awaits
        // that follow only unwrap results that have already completed.
        await Task.WhenAll(getItemResultWrapperTask, getWarningsInfoTask);

        var itemResultWrapper = await getItemResultWrapperTask;
        var warningsInfo = await getWarningsInfoTask;

        // A null result wrapper leaves StatusValue and ItemInfo null, while the warnings are
        // returned as received.
        return new()
        {
            StatusValue = itemResultWrapper?.StatusValue,
            ItemInfo = itemResultWrapper?.Info,
            Warnings = warningsInfo
        };

    }

    private static (string[]? ImportNames, string[]? ApplicationTypeImportNames) GetImportNamesFilter(ParallelMigrationType parallelMigrationType) =>
        parallelMigrationType switch
        {
            ParallelMigrationType.Contact => (["contacts"], null),
            ParallelMigrationType.Document => (["documents", "privatedocuments"], null),
            ParallelMigrationType.Mailbox => ([.. new string[] { "documents", "privatedocuments" }, "contacts"], null),
            _ => (null, null)
        };

    /// <summary>
    /// Returns totals and per-item statistics, taken from the live process when it is active and
    /// from the latest archive otherwise. Retry information is shaped differently in each case.
    /// </summary>
    public async Task<GetStatisticsResponse> GetStatistics(GetStatisticsRequest request)
    {
        GetConfigurationEntryByIdOrThrow(request.ConfigurationId);

        var configurationId = request.ConfigurationId.ToString();
        var isMigrationActive = await MigrationProcessIsActive(configurationId);
        // The guard is built up front because both branches consult it: per user when active, and
        // for the whole migration when not.
        var guard = await _retryFailedItemsGuardFactory.CreateAsync(request.ConfigurationId);

        List<MigrationItemStatisticsDto> migrationItemStatistics;
        TotalMigrationStatisticsDto totalMigrationStatistics;
        VolumeCapInfoDto? volumeCapInfo = null;
        RetryFailedItemsInfoDto? retryFailedItemsInfo = null;

        // Only the live branch can fill volumeCapInfo. For archived data it stays null.
        if (isMigrationActive) 
        {
            (totalMigrationStatistics, migrationItemStatistics, volumeCapInfo) = await _statisticsHelper.GetActualStatistics(
                request.ConfigurationId, request);

            // For each item, if the guard allows a whole-user retry, exactly one NotParallel entry
            // is produced. Otherwise one entry is produced per parallel part the guard allows.
            // Example: user U, not retryable as a whole, with parts Contact (retryable) and
            // Document (not), yields a single (U, Contact) entry.
            var retriableUsers = migrationItemStatistics.SelectMany(stat =>
                guard.CanRetryUser(stat.ImportName, stat.State, Grpc.Common.Models.Enums.ParallelMigrationType.NotParallel)
                    ? [new RetryableUser { UserId = stat.ImportName, ParallelMigrationType =
                        Grpc.Common.Models.Enums.ParallelMigrationType.NotParallel}]
                    : (stat.ParallelMigrationItemStatistics.Any()
                        ? stat.ParallelMigrationItemStatistics
                            .Where(s => guard.CanRetryUser(stat.ImportName, s.State, s.ParallelMigrationType))
                            .Select(s => new RetryableUser { UserId = stat.ImportName, ParallelMigrationType = s.ParallelMigrationType })
                        : [])
            ).ToList();

            retryFailedItemsInfo = new RetryFailedItemsInfoDto
            {
                RetriableUsers = retriableUsers
            };
        }
        else
        {
            // Falls back to the most recent archive of this configuration. With no archive, empty
            // statistics are returned instead of an error.
            var archiveId = _archiveStatisticMigrationRepository.GetLatestArchive(request.ConfigurationId)?.Id;

            if (!archiveId.HasValue)
            {
                totalMigrationStatistics = new TotalMigrationStatisticsDto();
                migrationItemStatistics = [];
            }
            else
            {
                (totalMigrationStatistics, migrationItemStatistics) = _statisticsHelper.GetStatisticsArchive(archiveId.Value, request);
            }

            // When no migration is running, the guard decides whether the whole migration may be
            // retried. It reports a denial reason through the out parameter for the page to show.
            bool retryFailedItemsModeCanBeUsed = guard.CanRetryMigration(out var retryDenialReason);

            retryFailedItemsInfo = new RetryFailedItemsInfoDto
            {
                RetryableMigration = new RetryableMigration
                {
                    CanRetry = retryFailedItemsModeCanBeUsed,
                    DenialReason = retryDenialReason
                }
            };
        }

        return new GetStatisticsResponse
        {
            TotalMigrationStatistics = totalMigrationStatistics,
            MigrationItemStatistics = migrationItemStatistics,
            VolumeCapInfo = volumeCapInfo,
            RetryFailedItemsInfo = retryFailedItemsInfo
        };
    }

    /// <summary>
    /// The steps run in a fixed order. First the stored configuration is refreshed from its
    /// connections and the connection files are merged. Then the project and the start validator
    /// are checked, and the process is prepared. Only after all of these does the start command go
    /// to the migration service.
    /// </summary>
    public async Task StartMigration(StartMigrationRequest request)
    {
        var configurationEntry = GetConfigurationEntryByIdOrThrow(request.ConfigurationId);
        // These assignments only enforce that both ids are present and throw otherwise. From here
        // on the .Value reads on both ids cannot fail.
        configurationEntry.SourceConnectionId = configurationEntry.SourceConnectionId
                                                ?? throw new DatabaseException("Configuration source connection is missing (null).");
        configurationEntry.DestinationConnectionId = configurationEntry.DestinationConnectionId
                                                ?? throw new DatabaseException("Configuration destination connection is missing (null).");

        // The runtime configuration is rebuilt from the two connections for the current user's
        // customer. The configuration name is copied on, so it becomes part of the serialized form
        // compared next.
        var configuration = _connectionConfigurationHelper.MergeConnectionsToConfiguration(configurationEntry.SourceConnectionId.Value, configurationEntry.DestinationConnectionId.Value, _userInfoProvider.CurrentUser.CustomerId, request.ConfigurationId);
        configuration.ConfigurationName = configurationEntry.Name;
        var serializedConfiguration = ConfigurationUtils.SerializeConfiguration(configuration, configurationEntry.Id);
        // The entry is written back only when the freshly serialized configuration differs from
        // the stored one. This avoids an update on every start.
        if (serializedConfiguration != configurationEntry.Configuration)
        {
            configurationEntry.Configuration = serializedConfiguration;
            _configurationRepository.Update(configurationEntry, _userInfoProvider.CurrentUser.UserId);
        }

        // Runs before any validation. Connection files are therefore merged even when a later
        // check rejects the start.
        _connectionConfigurationHelper.MergeConnectionFiles(configurationEntry.SourceConnectionId.Value, configurationEntry.DestinationConnectionId.Value, request.ConfigurationId);

        var project = _projectRepository.GetById(configurationEntry.ProjectId) 
            ?? throw new DatabaseException();

        // A project that is archived blocks the start before the more expensive validator runs.
        if (project.IsArchived)
            throw new BadRequestException($"Configuration having id {configurationEntry.Id} is in project {project.Id} which is archived. Therefore we cannot start a migration.");

        // validate if the migration can be started
        var validator = _migrationValidatorFactory.BuildValidator();
        // The API's migration mode is mapped to the domain enum, so the validator sees the same
        // mode the preprocessor receives below.
        var validationResult = await validator.ValidateMigrationStart(new MigrationValidationParameters
        {
            ConfigurationId = request.ConfigurationId,
            MigrationMode = _mappingService.Map<MelveVia.Web.API.DTO.Enums.MigrationMode, ObbeNo.Domain.MigrationValidation.MigrationMode>(request.Mode)
        });
        // Throws on any failed validation result, so the steps that follow only run for a
        // successful one.
        HandleMigrationValidationResult(validationResult, project);

        // RestartFailedUsers requires at least one failed user. With a count of zero, the request
        // is rejected rather than starting an empty run.
        if (request.Mode == MelveVia.Web.API.DTO.Enums.MigrationMode.RestartFailedUsers)
        {
            var count = _statisticMigrationRepository.GetFailedUsersCount(request.ConfigurationId.ToString());

            if (count == 0)
                throw new BadRequestException("There are no users with failed status to be restarted");
        }

        // The three mode flags are derived from the request mode, so at most one of them is true.
        // Any other mode passes all three as false.
        _configurationPreprocessor.PrepareMigrationProcessWebVersion(_userInfoProvider.CurrentUser.UserContext, request.ConfigurationId,
            request.Mode == MelveVia.Web.API.DTO.Enums.MigrationMode.CheckUsersOnly,
            request.Mode == MelveVia.Web.API.DTO.Enums.MigrationMode.RestartFailedUsers,
            request.Mode == MelveVia.Web.API.DTO.Enums.MigrationMode.RestartFailedItems);

        // The start command is sent only after preparation completes. If preparation throws, no
        // start is requested.
        await _primaryMigrationServiceClient.Start(new MelveVia.Grpc.Common.Models.StartMigrationRequest { MigrationId = request.ConfigurationId.ToString() });

        // Logged only after the start call returns without throwing.
        _logger.LogDebug("User {CustomerId} is starting migration for configuration with id {ConfigurationId}", _userInfoProvider.CurrentUser.CustomerId, request.ConfigurationId);
    }

    /// <summary>
    /// Builds the summary shown for either the live process or an archive. Which source is used
    /// depends on whether ArchiveId was given and whether the process is Active.
    /// </summary>
    public async Task<MigrationSummaryDto> GetMigrationSummaryResponse(GetMigrationSummaryRequest request)
    {
        var response = new MigrationSummaryDto();

        // Prefer active migration (live) when available and not explicitly requesting an archive
        var hasExplicitArchiveId = request.ArchiveId.GetValueOrDefault() != 0;
        // Any non-zero ArchiveId, including a negative one, skips the live-state query entirely.
        // Example: ArchiveId = -1 gives migrationActive false, and the latest archive is then
        // loaded below.
        var migrationActive = !hasExplicitArchiveId && await LastMigrationIsActiveAndComponentConnectionIsAlive(request.ConfigurationId.ToString());

        ArchiveEntry? archive = null;
        // Only a positive id selects a specific archive. A null or negative id, or an inactive
        // process, falls through to the latest archive; an Active process with no id loads no
        // archive.
        if (request.ArchiveId > 0)
        {
            archive = _archiveStatisticMigrationRepository.GetArchiveById(request.ArchiveId.Value);
        }
        else if (!migrationActive)
        {
            archive = _archiveStatisticMigrationRepository.GetLatestArchive(request.ConfigurationId);
        }

        if (archive is not null)
        {
            response.ArchiveId = archive.Id;

            // If volume cap info is needed & present, include it
            if (!string.IsNullOrEmpty(archive.SerializedArchiveSummaryData))
            {
                // Summary data is stored as JSON on the archive entry. A null deserialization
                // result is reported as a database error, while an empty string simply skips this
                // block.
                var archiveSummaryData = JsonSerializer.Deserialize<ArchiveSummaryData>(archive.SerializedArchiveSummaryData)
                    ?? throw new DatabaseException();
                // Volume cap figures are reported only for an archived run that stopped because it
                // hit the volume limit.
                if (archiveSummaryData.VolumeCap is not null && 
                    archiveSummaryData.State == MigrationProcessState.Stopped &&
                    archiveSummaryData.StopReason == StopReason.VolumeLimit)
                {
                    // The cap counts as over once the document size reaches it. For example,
                    // SizeDocuments 10 with CapSize 10 gives true, and 9 with 10 gives false.
                    response.VolumeCapIsOver = archiveSummaryData.VolumeCap.SizeDocuments >= archiveSummaryData.VolumeCap.CapSize;
                    response.VolumeCapSize = archiveSummaryData.VolumeCap.CapSize;
                    response.VolumeCapSizeDocuments = archiveSummaryData.VolumeCap.SizeDocuments;
                }
            }

            // Reached only when the archive was picked as the latest one, meaning ArchiveId is
            // null or negative and the process is not active. An explicitly requested positive
            // archive id leaves CleanupContactsAvailable at its default.
            if (!migrationActive && (request.ArchiveId is null || request.ArchiveId < 0))
            {
                response.CleanupContactsAvailable = false;
            }
        }

        // The total report is looked up only for a live process. For archives, ReportReady keeps
        // its default.
        if (migrationActive)
        {
            var report = _configurationReportRepository.GetTotalReport(request.ConfigurationId);

            if (report is not null)
            {
                response.ReportGeneratedOn = report.GeneratedOn;
                response.ReportReady = true;
            }
        }

        return response;
    }

    /// <summary>
    /// Asks the migration service to generate a report. Total variants pass an empty item id, and
    /// individual variants pass MigrationItemId, which is assumed to be set by the caller.
    /// </summary>
    public async Task GenerateReport(GenerateReportRequest request)
    {
        switch (request.ReportType)
        {
            case ObbeNo.DataAccess.Models.ConfigurationReportType.Individual:
                await _primaryMigrationServiceClient.GenerateReportProcessingMigration(request.ConfigurationId.ToString(), request.MigrationItemId!);
                break;
            case ObbeNo.DataAccess.Models.ConfigurationReportType.FailureItems:
                await _primaryMigrationServiceClient.GenerateFailureItemsReport(request.ConfigurationId.ToString(), string.Empty);
                break;
            case ObbeNo.DataAccess.Models.ConfigurationReportType.FailureItemsIndividual:
                await _primaryMigrationServiceClient.GenerateFailureItemsReport(request.ConfigurationId.ToString(), request.MigrationItemId!);
                break;
            case ObbeNo.DataAccess.Models.ConfigurationReportType.Total:
                await _primaryMigrationServiceClient.GenerateReportProcessingMigration(request.ConfigurationId.ToString(), string.Empty);
                break;
            default:
                // Any report type not listed above is rejected as a bad request.
                throw new BadRequestException(ExceptionConstants.BadReportType);
        }
    }

    /// <summary>
    /// Returns a stored report as a downloadable file. Arguments are checked before the
    /// configuration lookup, so malformed requests fail without touching the database.
    /// </summary>
    public FileStreamResult DownloadReport(Guid configurationId, ObbeNo.DataAccess.Models.ConfigurationReportType reportType, string? migrationId)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

        // Individual report types need an item id because both the lookup and the file name are
        // keyed by it.
        if ((reportType == ObbeNo.DataAccess.Models.ConfigurationReportType.Individual ||
            reportType == ObbeNo.DataAccess.Models.ConfigurationReportType.FailureItemsIndividual) &&
            string.IsNullOrEmpty(migrationId))
        {
            throw new BadRequestException("MigrationId is required for individual reports");
        }

        // The configuration name is needed for the download file name in every case.
        var config = GetConfigurationEntryByIdOrThrow(configurationId);

        ConfigurationReportEntry? archivedReportEntry;
        string downloadFileName;

        switch (reportType)
        {
            case ObbeNo.DataAccess.Models.ConfigurationReportType.Total:
                archivedReportEntry = _configurationReportRepository.GetTotalReport(configurationId);
                downloadFileName = config.Name + ReportConstants.TotalPostfix;
                break;
            case ObbeNo.DataAccess.Models.ConfigurationReportType.FailureItems:
                archivedReportEntry = _configurationReportRepository.GetFailureItemsTotalReport(configurationId);
                downloadFileName = config.Name + ReportConstants.TotalPostfix;
                break;
            case ObbeNo.DataAccess.Models.ConfigurationReportType.Individual:
                archivedReportEntry = _configurationReportRepository.GetIndividualReport(configurationId, migrationId!);
                // Individual file names join the configuration name and item id with a space
                // before the shared postfix, for example "Config1 user1" followed by
                // ReportConstants.TotalPostfix.
                downloadFileName = $"{config.Name} {migrationId}{ReportConstants.TotalPostfix}";
                break;
            case ObbeNo.DataAccess.Models.ConfigurationReportType.FailureItemsIndividual:
                archivedReportEntry = _configurationReportRepository.GetFailureItemsIndividualReport(configurationId, migrationId!);
                downloadFileName = $"{config.Name} {migrationId}{ReportConstants.TotalPostfix}";
                break;
            default:
                throw new BadRequestException(ExceptionConstants.BadReportType);
        }

        // A missing entry, missing data and a zero-length payload are all reported the same way.
        // The caller never receives an empty file.
        if (archivedReportEntry is null || archivedReportEntry.ReportData is null || archivedReportEntry.ReportData.Length == 0)
        {
            throw new NotFoundException("Report not found. If you just started the migration, please wait a few minutes for the migration process to generate total report files.");
        }

        // The stored bytes are wrapped in a MemoryStream, which the FileStreamResult reads when
        // the response is written.
        return new FileStreamResult(new MemoryStream(archivedReportEntry.ReportData), ReportConstants.DownloadReportContentType)
        {
            FileDownloadName = downloadFileName
        };
    }

    /// <summary>
    /// Reports the size and generation time of a stored report. The type is derived from whether an
    /// item id was given and whether failure items were requested.
    /// </summary>
    public GetLiveReportInfoResponse GetLiveReportInfo(GetLiveReportInfoRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        var reportType = GetLiveReportTypeWith(request.MigrationItemId, request.FailureItemsReport);

        var reportSize = _configurationReportRepository.GetReportSize(request.ConfigurationId, reportType, request.MigrationItemId);

        // No size record for that combination of configuration, type and item becomes NotFound,
        // with all three inputs in the message.
        if (reportSize is null)
        {
            throw new NotFoundException($"Live report size not found for configuration {request.ConfigurationId}, " +
                $"migration item {request.MigrationItemId}, failure items {request.FailureItemsReport}");
        }

        return new GetLiveReportInfoResponse
        {
            ConfigurationId = request.ConfigurationId,
            MigrationItemId = request.MigrationItemId,
            FailureItemsReport = request.FailureItemsReport,
            ReportDataSizeBytes = reportSize.ReportDataSizeBytes,
            GeneratedOn = reportSize.GeneratedOn,
        };
    }

    /// <summary>
    /// Chooses among four report types. An empty or null item id gives FailureItems or Total, while
    /// a non-empty id gives FailureItemsIndividual or Individual; in both cases the failure flag
    /// picks the former.
    /// </summary>
    private static ObbeNo.DataAccess.Models.ConfigurationReportType GetLiveReportTypeWith(string? migrationItemId, bool failureItemsReport)
    {
        return string.IsNullOrEmpty(migrationItemId)
            ? failureItemsReport
                ? ObbeNo.DataAccess.Models.ConfigurationReportType.FailureItems
                : ObbeNo.DataAccess.Models.ConfigurationReportType.Total
            : failureItemsReport
                ? ObbeNo.DataAccess.Models.ConfigurationReportType.FailureItemsIndividual
                : ObbeNo.DataAccess.Models.ConfigurationReportType.Individual;
    }

    /// <summary>
    /// Shared existence check used by most public methods. The returned entry is needed only by
    /// StartMigration and DownloadReport.
    /// </summary>
    private ConfigurationEntry GetConfigurationEntryByIdOrThrow(Guid configId)
    {
        var config = _configurationRepository.GetById(configId);
        if (config is null)
        {
            throw new NotFoundException($"There is no configuration with id {configId} in the database");
        }
        return config;
    }

    /// <summary>
    /// Stop and GetStatistics use this looser check. The restart, cancel and retry paths use the
    /// exact Active comparison below.
    /// </summary>
    private async Task<bool> MigrationProcessIsActive(string configurationId)
    {
        return (await GetMigrationProcessStateOrThrow(configurationId)).IsMigrationActive();
    }

    /// <summary>
    /// True only when the state returned by the service equals MigrationProcessState.Active. Any
    /// other state counts as not active.
    /// </summary>
    private async Task<bool> LastMigrationIsActiveAndComponentConnectionIsAlive(string configurationId)
    {
        var state = await GetMigrationProcessStateOrThrow(configurationId);
        return state == MigrationProcessState.Active;
    }

    /// <summary>
    /// Returns whatever state the gRPC client reports, and lets any exception from the client
    /// propagate to the caller.
    /// </summary>
    private async Task<MigrationProcessState> GetMigrationProcessStateOrThrow(string configurationId)
    {
        return await _primaryMigrationServiceClient.GetMigrationProcessState(configurationId);
    }

    /// <summary>
    /// Resolves the state of one asset for the retry guard. NotParallel assets use the user's own
    /// statistic row, and parallel assets use the row of the matching parallel type.
    /// </summary>
    private MigrationState GetMigrationAssetStateOrThrow(string configurationId, string importName, ParallelMigrationType pmType)
    {
        if (pmType == ParallelMigrationType.NotParallel)
        {
            return _statisticMigrationRepository.GetUserStatisticEntry(configurationId, importName).State;
        }

        // Statistics for this single import name, which may include one row per parallel type.
        // Only the first row of the requested type is used.
        var statistics = _statisticMigrationRepository.GetParallelStatistics(configurationId, [importName]);

        var stat = statistics.FirstOrDefault(s => s.ParallelMigrationType == pmType);

        return stat?.State ?? MigrationState.NotDefined;
    }

    /// <summary>
    /// Converts a failed validation result into an exception carrying a user-facing message. A
    /// successful result returns without effect, and codes not listed here fall to a generic
    /// Conflict.
    /// </summary>
    private void HandleMigrationValidationResult(MigrationValidationResult migrationValidationResult, ProjectEntry project)
    {
        if (!migrationValidationResult.IsSuccess)
        {
            switch (migrationValidationResult.ErrorCode)
            {
                // there is ongoing migration for another configuration related to the UMS
                case MigrationValidationErrorCode.MigrationAlreadyRunningForUms:
                    throw new ConflictException("Another migration is still running for one of the UMS this configuration deals with. Please stop this migration first.");
                // the source connection is locked by another running migration for another configuration
                case MigrationValidationErrorCode.SourceConnectionIsLocked:
                    throw new ConflictException("Another migration is still running with the same source connection. Please stop it first.");
                // there is ongoing migration step for another configuration related to the same destination
                case MigrationValidationErrorCode.MigrationAlreadyRunningForDestinationEnvironment:
                    throw new ConflictException("Another migration is still running with the same destination. Please stop it first.");
                // the destination connection is locked by another running migration for another configuration
                case MigrationValidationErrorCode.DestinationConnectionIsLocked:
                    throw new ConflictException("Another migration is still running with the same destination connection. Please stop it first.");
                // destination admin is not a real admin credentials
                case MigrationValidationErrorCode.DestinationAdminIsNotAdmin:
                    throw new ConflictException("The destination admin credentials are not admin at the destination environment.");
                // destination admin is not a service account
                case MigrationValidationErrorCode.DestinationAdminIsNotAServiceAccount:
                    throw new ConflictException("The destination admin credentials are not a service account.");
                // volume cap
                case MigrationValidationErrorCode.VolumeCapReached:
                    // Both values are byte counts read from the result's data bag. They are
                    // formatted as human-readable sizes before being placed in the two message
                    // parts.
                    var volumeCapExceeded = migrationValidationResult.Data.Get<long>("CapScope");
                    var remainingVolumeCapScope = migrationValidationResult.Data.Get<long>("RemainingCapScope");

                    var volumeCapScopeFormatted = StringUtil.GetFormattedBytes(volumeCapExceeded);
                    var remainingVolumeCapScopeFormatted = StringUtil.GetFormattedBytes(remainingVolumeCapScope);

                    var (capAllocatedMessage, contactTechnicalSupportMessage) = VolumeCapMessages
                        .VolumeCapExceededMessage(volumeCapScopeFormatted, remainingVolumeCapScopeFormatted);
                    throw new ConflictException(capAllocatedMessage + " " + Environment.NewLine + contactTechnicalSupportMessage);
                case MigrationValidationErrorCode.VolumeCapReachedExceeded:
                    // This code maps to a server error rather than a conflict. The message
                    // includes the project's domain.
                    throw new InternalServerErrorException("Total documents scope bigger than maximum count, despite that, contact technical support for " +
                        $"the {project.Domain} domain.");
                case MigrationValidationErrorCode.GarbageCollectionRunning:
                    throw new ConflictException("Garbage collection currently running on the on-premises instance. Current migration may fail." +
                        " If you need any help regarding garbage collection, please contact our technical support team.");
                case MigrationValidationErrorCode.StagingDbSchemaVersionMismatch:
                    throw new ConflictException("The version of the staging db does not match the version expected by the application." +
                        " Our development team need to drop the databases and its tables.");
                case MigrationValidationErrorCode.MissingRequiredScopes:
                    // The missing scopes are read from the data bag as a list and joined with ", "
                    // into the message.
                    var notPresentScopes = migrationValidationResult.Data.Get<List<string>>("MissingScopes");
                    throw new ConflictException("The following scopes are missing: " + string.Join(", ", notPresentScopes) + " " +
                        "Please proceed with the consent process again redirecting to Central Admin > Authorization .");
                case MigrationValidationErrorCode.TooManyFailedUsersToRestart:
                    var failedUsersCount = migrationValidationResult.Data.Get<int>("FailedUsersCount");
                    throw new ConflictException($"{failedUsersCount} users have statistics indicated as FAILED (more than 500). " +
                        $"Let's try resolving underlying issues and then restart all migration items.");
                case MigrationValidationErrorCode.HseLicenseLimitWouldBeReached:
                    // Each document import listed without the extension gets its own line under
                    // the heading, so the message grows with the list.
                    var failedUsers = migrationValidationResult.Data.Get<List<string>>("DocumentImportsWithoutHse");
                    System.Text.StringBuilder sb = new();
                    sb.AppendLine("The following mailboxes do not have Hybrid Server Extensions:");
                    failedUsers.ForEach(user => sb.AppendLine(user));
                    throw new ConflictException(sb.ToString());
                case MigrationValidationErrorCode.CanExecutorsBeLockedCheckFailed:
                    throw new ConflictException("The migration executors could not be locked for this migration.");
                case MigrationValidationErrorCode.SourceConnectionIsInvalid:
                    throw new ConflictException("The source connection is not valid.");
                case MigrationValidationErrorCode.DestinationConnectionIsInvalid:
                    throw new ConflictException("The destination connection is not valid.");
                case MigrationValidationErrorCode.SourceAuthorizationFailed:
                    throw new ConflictException("The source authorization failed.");
                case MigrationValidationErrorCode.DestinationAuthorizationFailed:
                    throw new ConflictException("The destination authorization failed.");
                case MigrationValidationErrorCode.LicenseCheckFailed:
                    throw new ConflictException("The license check failed.");
                case MigrationValidationErrorCode.ConfigurationIsInvalid:
                    throw new ConflictException("The configuration is not valid.");

                default:
                    throw new ConflictException("Unknown validation error.");
            }

        }
    }

    private MigrationItemResultsDto MapToMigrationItemResultsDto(ItemResultArchiveEntry itemResult)
    {
        return _mappingService.Map<ItemResultArchiveEntry, MigrationItemResultsDto>(itemResult);
    }
}
