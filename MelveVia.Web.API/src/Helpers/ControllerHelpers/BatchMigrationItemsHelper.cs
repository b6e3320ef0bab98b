/*
 * Backs the migration item operations of a connection batch: adding, editing and deleting items,
 * importing or previewing them from an uploaded file or from the source, paging and sorting the
 * item grid, exporting CSV files and clearing migration history. Most public methods follow one
 * pattern: reject a null or empty argument, load the configuration or check that the given item
 * ids belong to it, hand the work to the user manager, repositories or tools service, then publish
 * a customer notification keyed by message builder member names. Add and update share
 * ValidateMigrationItemOrThrow, BuildMigrationItem and GeneratePassword, which turn a request into
 * a stored UserConfiguration. Parser data errors from uploaded files and failed import-job calls
 * are turned into BadRequestException. The class keeps no state of its own beyond the injected
 * services.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Helpers.UserMessages;
using Microsoft.Extensions.Logging;
using ObbeNo.Common;
using ObbeNo.Common.Extensions;
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Notification;
using ObbeNo.Domain.UsersExport;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;
using ObbeNo.Domain.Utils;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class BatchMigrationItemsHelper : IBatchMigrationItemsHelper
{
    private readonly IConfigurationProvider _configurationProvider;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly ILogger<ConnectionBatchesHelper> _logger;
    private readonly IMappingService _mappingService;
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly INotificationPublisher _notificationPublisher;
    private readonly IStorageLocationManager _locationManager;
    private readonly IUserManager _userManager;
    private readonly IConnectionBatchUserColumnPreferencesService _connectionBatchUserColumnPreferencesService;
    private readonly IAllowedActionsHelper _allowedActionsHelper;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IToolsService _toolsService;
    /// <summary>
    /// Checks that item ids belong to a configuration; update, delete and history clearing all call
    /// its ResolveOrThrow before touching any data.
    /// </summary>
    private readonly IMigrationItemScopeResolver _migrationItemScopeResolver;

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException here, so no
    /// method checks the fields for null.
    /// </summary>
    public BatchMigrationItemsHelper(IConfigurationRepository configurationRepository,
        IMigrationItemRepository migrationItemRepository, IMappingService mappingService,
        ILogger<ConnectionBatchesHelper> logger, IStorageLocationManager locationManager, IUserManager userManager,
        IConfigurationProvider configurationProvider, INotificationPublisher notificationPublisher,
        IConnectionBatchUserColumnPreferencesService connectionBatchUserColumnPreferencesService,
        IAllowedActionsHelper allowedActionsHelper, IUserInfoProvider userInfoProvider, IToolsService toolsService,
        IMigrationItemScopeResolver migrationItemScopeResolver)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
        _connectionBatchUserColumnPreferencesService = connectionBatchUserColumnPreferencesService ?? throw new ArgumentNullException(nameof(connectionBatchUserColumnPreferencesService));
        _allowedActionsHelper = allowedActionsHelper ?? throw new ArgumentNullException(nameof(allowedActionsHelper));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        _migrationItemScopeResolver = migrationItemScopeResolver ?? throw new ArgumentNullException(nameof(migrationItemScopeResolver));
    }

    public void AddMigrationItem(AddMigrationItemRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // Looked up first so an unknown configuration id fails with NotFoundException before any
        // validation or write; the entry's Name is reused in the notification text.
        ConfigurationEntry configurationEntry = GetValidConfigurationEntryOrThrow(request.ConfigurationId);

        // Throws ConflictException when the import name is already used in this configuration; no
        // item id is passed because on add there is no existing item to exclude from the check.
        ValidateMigrationItemOrThrow(request);

        UserConfiguration migrationItem = BuildMigrationItem(request);

        // The item is saved before the notification is published, so a failing save sends no
        // notification. The notification's format arguments are the item's import name and the
        // configuration name.
        _userManager.Add(migrationItem, request.ConfigurationId);
        _notificationPublisher.PublishCustomerInfoNotification(nameof(BatchesMessageBuilder) + nameof(BatchesMessageBuilder.MigrationItemAddedNotificationMessage),
            nameof(BatchesMessageBuilder) + nameof(BatchesMessageBuilder.MigrationItemAddedNotificationTitle), MetaType.NotSet, Array.Empty<object>(),
            new object[] { migrationItem.ImportName, configurationEntry.Name });
    }

    public void UpdateMigrationItem(UpdateMigrationItemRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        ConfigurationEntry configurationEntry = GetValidConfigurationEntryOrThrow(request.ConfigurationId);

        // Confirms the item id belongs to this configuration before validation; the returned item
        // supplies the stored node id and password that BuildMigrationItem keeps.
        MigrationItem existingItemsRef = _migrationItemScopeResolver.ResolveOrThrow(request.ConfigurationId, request.MigrationItemId);

        // Passing the item's own id excludes it from the duplicate check, so saving an item
        // without renaming it does not conflict with itself.
        ValidateMigrationItemOrThrow(request, request.MigrationItemId);

        UserConfiguration migrationItem = BuildMigrationItem(request, existingItemsRef);

        _userManager.Update(migrationItem, request.ConfigurationId);
        // Configurations with a source connection get the plain "updated" message; those without
        // one get the restart-background-job warning text instead, under the same title.
        string notificationId = configurationEntry.SourceConnectionId.HasValue
            ? nameof(BatchesMessageBuilder) + nameof(BatchesMessageBuilder.MigrationItemUpdatedNotificationMessage)
            : nameof(WarningMessageBuilder) + nameof(WarningMessageBuilder.RestartBackgroundJobMessage);

        _notificationPublisher.PublishCustomerInfoNotification(nameof(BatchesMessageBuilder) + nameof(BatchesMessageBuilder.MigrationItemUpdatedNotificationTitle),
            notificationId, MetaType.NotSet, Array.Empty<object>(),
            new object[] { migrationItem.ImportName, configurationEntry.Name });
    }

    public void DeleteMigrationItems(DeleteMigrationItemRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // Resolving before the delete makes an id from another configuration fail before anything
        // is removed.
        List<MigrationItemRef> items = _migrationItemScopeResolver.ResolveOrThrow(request.ConfigurationId, request.MigrationItemIds);

        _userManager.Delete(request.ConfigurationId, request.MigrationItemIds);

        // The delete call has already run by now; only the notification is skipped when no items
        // were resolved.
        if (!items.Any())
            return;

        // A configuration that cannot be found at this point yields an empty name in the message
        // rather than an exception.
        string configurantionName = _configurationRepository.GetById(request.ConfigurationId)?.Name ?? string.Empty;
        _notificationPublisher.PublishCustomerInfoNotification(nameof(BatchesMessageBuilder) + nameof(BatchesMessageBuilder.MigrationItemRemovedFromDatabaseNotificationMessage),
            nameof(BatchesMessageBuilder) + nameof(BatchesMessageBuilder.MigrationItemRemovedFromDatabaseNotificationTitle), MetaType.NotSet, Array.Empty<object>(),
            new object[] { configurantionName });
    }

    public void ImportUsersFromFile(ImportUsersFromFileRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        ConfigurationEntry configurationEntry = GetValidConfigurationEntryOrThrow(request.ConfigurationId);

        // The uploaded file lives in the temp folder; GetSafeFullPath combines that folder with
        // the client-supplied relative path.
        var locationOnDisk = FileHelper.GetSafeFullPath(_locationManager.GetTempFolder(false), request.FilePath);
        try
        {
            // A batch limited to one item type imports only rows of that type; a null batch type
            // or All imports every row of the file.
            if (configurationEntry.MigrationItemsBatchType is not null and not MigrationItemsBatchType.All)
            {
                // The cast goes by underlying numeric value, so each MigrationItemsBatchType
                // member other than All must share its number with the matching UserType member.
                UserType type = (UserType)configurationEntry.MigrationItemsBatchType.Value;
                _userManager.ImportFromFile(request.ConfigurationId, locationOnDisk, type);
                return;
            }
            _userManager.ImportFromFile(request.ConfigurationId, locationOnDisk);
        }
        catch (Exception ex) when (ex is ConfigurationException || ex is InvalidDataValueException)
        {
            // Only configuration and data-value errors become a 400 carrying the original message;
            // any other exception propagates unchanged.
            throw new BadRequestException(ex.Message, ex);
        }
        finally
        {
            // Runs on success, on the early return above and on any exception, so the uploaded
            // temp file is removed after every import attempt.
            _locationManager.DeleteFile(locationOnDisk);
        }
    }

    public PreviewFilteredUsersFromFileResponse PreviewFilteredUsersFromFile(PreviewFilteredUsersFromFileRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        ConfigurationEntry configurationEntry = GetValidConfigurationEntryOrThrow(request.ConfigurationId);

        // Resolves the file name against the temp folder the same way ImportUsersFromFile does.
        var locationOnDisk = FileHelper.GetSafeFullPath(_locationManager.GetTempFolder(false), request.FileName);
        List<MigrationItem> users;
        try
        {
            // Parses every row of the file without saving anything; parser data errors become
            // BadRequestException, as in the import.
            users = _userManager.GetFromFile(locationOnDisk);
        }
        catch (Exception ex) when (ex is ConfigurationException || ex is InvalidDataValueException)
        {
            throw new BadRequestException(ex.Message, ex);
        }

        // Counted before the type filter so the response can show both totals: 50 rows in the file
        // of which 20 match the batch type gives TotalRowsInFile 50 and TotalItems 20, and with
        // Count 10 only the first 10 of those 20 are returned as items.
        int totalRowsInFile = users.Count;
        string? batchTypeName = null;

        if (configurationEntry.MigrationItemsBatchType is not null and not MigrationItemsBatchType.All)
        {
            UserType type = (UserType)configurationEntry.MigrationItemsBatchType!.Value;
            users = users.Where(x => x.ExportType == type).ToList();
            batchTypeName = type.GetDescription();
        }

        // Loaded once before the projection, so every previewed row is compared against the same
        // list of items already stored in the configuration.
        List<MigrationItem> existingUsers = _migrationItemRepository.GetByConfigurationId(request.ConfigurationId).ToList();
        return new PreviewFilteredUsersFromFileResponse
        {
            TotalRowsInFile = totalRowsInFile,
            BatchTypeName = batchTypeName,
            TotalItems = users.Count,
            Items = users.Take(request.Count)
                .Select(x =>
                {
                    var dto = _mappingService.Map<MigrationItem, PreviewUserDto>(x);
                    // The outcome is reported by its enum name as a string; the out value is not
                    // needed here and is discarded.
                    dto.PasswordOutcome = UserManager.GetImportedPasswordOutcome(x, existingUsers, out _).ToString();
                    return dto;
                })
                .ToList()
        };
    }

    public void UpdateColumnsVisibilityPreference(UpdateColumnVisibilityPreferenceRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // The request is mapped to the service's preference model and stored against this
        // configuration.
        var preferenceModel = _mappingService.Map<UpdateColumnVisibilityPreferenceRequest, ConnectionBatchUserColumnPreferencesModel>(request);
        _connectionBatchUserColumnPreferencesService.UpdateUserBatchColumnsPreference(request.ConfigurationId, preferenceModel);
    }

    public GetBatchItemsInitDataResponse GetBatchItemsInitData(Guid id)
    {
        // An empty Guid is rejected before any repository lookup.
        ThrowIf.Argument.IsEmpty(id);

        ProjectConnectionBatchWizardEntry? connectionBatch = _configurationRepository.GetProjectConnectionBatchWizardEntry(id);
        if (connectionBatch == null)
        {
            throw new NotFoundException();
        }

        // Platforms are stored as numbers on the wizard entry and cast to the export and import
        // enums by value.
        MigrationPlatformExport sourceAppName = (MigrationPlatformExport)connectionBatch.SourcePlatform;
        MigrationPlatformImport targetAppName = (MigrationPlatformImport)connectionBatch.DestinationPlatform;

        List<UserType> allowedExportTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(sourceAppName, targetAppName).ToList();
        List<UserType> allowedImportTypes = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(sourceAppName, targetAppName).ToList();

        var fullConfiguration = _configurationProvider.GetConfiguration(id);

        // Visible and configured columns depend on this flag, on the two platforms and on the
        // recoverable mail items setting of the full configuration.
        bool isSpoApi = targetAppName is MigrationPlatformImport.SharePointOnline && fullConfiguration.SharePointOnlineMigrationApi;

        Dictionary<MigrationItemColumnName, bool> availablePropertiesDict =
            MigrationItemPropertiesConfiguration.GetVisibleColumns(sourceAppName, targetAppName, fullConfiguration.ExchangeWsIncludeRecoverableMailItems, isSpoApi);

        var columnsConfiguration = MigrationItemPropertiesConfiguration.GetFullColumnsConfiguration(sourceAppName, targetAppName, fullConfiguration.ExchangeWsIncludeRecoverableMailItems, isSpoApi);

        // Type filters are labelled by each type's description and sorted alphabetically by label;
        // Migrate and Priority are fixed two-option lists mapped to true and false.
        var filter = new BatchItemsFilterItemsDto
        {
            ExportTypes = allowedExportTypes.Select(x => new FilterItem<UserType>(x.GetDescription(), x))
                .OrderBy(x => x.Label).ToList(),
            ImportTypes = allowedImportTypes.Select(x => new FilterItem<UserType>(x.GetDescription(), x))
                .OrderBy(x => x.Label).ToList(),
            Migrate = new List<FilterItem<bool>>
            {
                new("Yes", true),
                new("No", false)
            },
            Priority = new List<FilterItem<bool>>
            {
                new("High", true),
                new("Normal", false)
            }
        };
        // Column enum names become camel-case strings for the keys of VisibleColumns and of each
        // inner dictionary of ColumnsConfiguration; the outer ColumnsConfiguration keys are copied
        // as they are. ImportItemsFromSourceInProgress queries the tools service, so a failing
        // check turns this whole call into BadRequestException.
        return new GetBatchItemsInitDataResponse
        {
            BatchTags = _configurationRepository.GetConfigurationTags(id),
            ImportItemsFromSourceInProgress = CheckIfImportUsersFromSourceAreInProcess(id),
            AllowedActions = _allowedActionsHelper.BuildAllowedActionsModel(sourceAppName, targetAppName),
            Filter = filter,
            ColumnsVisibilityPreference = GetColumnsVisibilityPreferenceResponse(id),
            VisibleColumns = availablePropertiesDict.ToDictionary(x => x.Key.ToString().ToCamelCase(), x => x.Value),
            ColumnsConfiguration = columnsConfiguration.ToDictionary(x => x.Key, x => x.Value.ToDictionary(y => y.Key.ToString().ToCamelCase(), y => y.Value))
        };
    }

    public void MigrationTypeChange(ImportTypeChangeRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // All the work happens in UpdateMigrationItems once the request is known to be non-null.
        UpdateMigrationItems(request);
    }

    public int MigrateItemPropertyChange(ItemPropertyChangeRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // Sets the selected state of the given Type on the listed ids, then reads the summary
        // again so the returned count already includes the change.
        _userManager.MigrateItemPropertyChange(request.ConfigurationId, request.Ids, request.Selected, request.Type);
        return _userManager.GetSummaryInfo(request.ConfigurationId).MigrateCount;
    }

    public void ImportUsersFromSource(ImportUsersFromSourceRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        var configurationDto = _configurationProvider.GetConfiguration(request.ConfigurationId);

        // Unsupported source platforms are rejected before any job starts: a warning is logged and
        // shown to the user, then the request fails with BadRequestException.
        if (!IsMigrationTypeSupported(configurationDto.MigrationPlatform))
        {
            _logger.LogWarning(nameof(ErrorMessageBuilder) + nameof(ErrorMessageBuilder.BackgroundJobNotSupportedForMigrationType2MessageText));
            _notificationPublisher.PublishUserWarningNotification(nameof(WarningMessageBuilder) + nameof(WarningMessageBuilder.BackgroundJobNotSupportedForMigrationTypeMessageText), nameof(WarningMessageBuilder) + nameof(WarningMessageBuilder.CannotStartBackgroundJobMessageTitle));
            throw new BadRequestException();
        }

        // The job request carries the current user's context and the caller's Overwrite choice.
        ImportMigrationItemsFromSourceRequest importItemsFromSourceRequest = BuildImportItemsFromSourceRequest(_userInfoProvider.CurrentUser.UserContext, request.ConfigurationId, request.Overwrite);
        ActionResult<ImportMigrationItemsState> importMigrationItemsResult = _toolsService.RunImportMigrationItems(importItemsFromSourceRequest);

        // The start notification is published once the run call returns and before its result
        // status is checked.
        string configurationName = _configurationProvider.GetConfigurationData(request.ConfigurationId).Name;
        _notificationPublisher.PublishCustomerInfoNotification(nameof(InfoMessageBuilder) + nameof(InfoMessageBuilder.StartOfImportUsersJobMessage),
            nameof(InfoMessageBuilder) + nameof(InfoMessageBuilder.StartOfBackgroundProcessFromCT), MetaType.NotSet, null, new object[] { configurationName });

        if (!importMigrationItemsResult.Status.Success)
        {
            // The tool's status message goes to the log only; the client receives a
            // BadRequestException without it.
            _logger.LogError(importMigrationItemsResult.Status.Message);
            throw new BadRequestException();
        }
    }

    public bool CheckIfImportUsersFromSourceAreInProcess(Guid configurationId)
    {
        ThrowIf.Argument.IsEmpty(configurationId);
        bool isImportRunning = false;

        try
        {
            // The configuration id is sent in the same string form used as ApplicationName when
            // the import job is started.
            ActionResult<ImportMigrationItemsState> checkImportMigrationStateResult = _toolsService.CheckImportMigrationState(configurationId.ToString());
            // An unsuccessful status leaves the result false; true comes back only for a
            // successful status whose value is InProgress.
            if (checkImportMigrationStateResult.Status.Success)
            {
                isImportRunning = checkImportMigrationStateResult.Value == ImportMigrationItemsState.InProgress;
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown by the tools service call, is logged with its
            // exception and rethrown as BadRequestException.
            _logger.LogError(ex, ex.Message);
            throw new BadRequestException();
        }

        return isImportRunning;
    }

    public Microsoft.AspNetCore.Mvc.FileStreamResult Export(ExportBatchItemsRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // A user export streams the stored items; otherwise a sample file is returned, and both
        // are served with the text/csv content type.
        Stream fileStreamToDownload = request.IsUserExport
            ? _userManager.ExportToFile()
            : _userManager.ExportSample();

        string fileName = string.Empty;
        if (request.IsUserExport)
        {
            string? configurationName = _configurationProvider.GetConfigurationData(request.ConfigurationId).Name;
            // The configuration name is embedded in the download name, and the whole name is
            // passed through CleanFileName.
            fileName = StringUtil.CleanFileName("Configuration_" + configurationName + "_Wizard_changes_notes_");
        }
        else
        {
            fileName = "Sample";
        }

        return new Microsoft.AspNetCore.Mvc.FileStreamResult(fileStreamToDownload, "text/csv")
        {
            FileDownloadName = fileName
        };
    }

    public GetMigrationItemsResponse GetMigrationItems(GetMigrationItemsRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // The items of the same filter as GetAllFilteredUserIds, sorted by the named column of the
        // item (the id's order when none is named), then the requested page.
        List<int> filteredIds = GetAllFilteredUserIds(request);
        IEnumerable<MigrationItem> items = _migrationItemRepository.GetByIds(request.ConfigurationId, filteredIds);
        // The column is matched against MigrationItem's public property names ignoring case, so
        // "importname" selects ImportName; an unknown or missing name leaves the items in the
        // order GetByIds returned them.
        var sortingProperty = typeof(MigrationItem).GetProperties()
            .FirstOrDefault(p => string.Equals(p.Name, request.SortingColumn, StringComparison.OrdinalIgnoreCase));
        if (sortingProperty != null)
        {
            // Items are ordered by the boxed property values using the default comparer; any
            // direction other than Desc sorts ascending.
            items = request.SortingDirection == SortingDirection.Desc
                ? items.OrderByDescending(sortingProperty.GetValue)
                : items.OrderBy(sortingProperty.GetValue);
        }

        // Paging runs after sorting: a null PageStart starts at 0 and a null PageLength takes
        // every filtered item, so PageStart 20 with PageLength 10 returns the 21st to 30th sorted
        // items. TotalItems comes from a separate unfiltered id query, TotalFilteredItems from the
        // filtered list.
        return new GetMigrationItemsResponse
        {
            MigrationItems = items.Skip(request.PageStart ?? 0).Take(request.PageLength ?? filteredIds.Count)
                .Select(_mappingService.Map<MigrationItem, MigrationItemDto>).ToList(),
            TotalItems = GetAllUserIds(request.ConfigurationId).Count,
            TotalFilteredItems = filteredIds.Count
        };
    }

    public List<int> GetAllUserIds(Guid configurationId)
    {
        ThrowIf.Argument.IsEmpty(configurationId);

        // A null filter asks the repository for every item id in the configuration.
        return _migrationItemRepository.GetIds(configurationId, null).ToList();
    }

    public List<int> GetAllFilteredUserIds(GetMigrationItemsRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // Only the search text, type, migrate and priority criteria come from the request; the
        // paging fields are set to fixed values and sorting is done afterwards by
        // GetMigrationItems.
        MigrationItemsFilter migrationItemsFilter = new MigrationItemsFilter
        {
            PageStart = 0,
            PageLength = 1,
            SearchText = request.SearchText,
            ExportUserTypes = request.ExportUserTypes,
            ImportUserTypes = request.ImportUserTypes,
            Migrate = request.Migrate,
            Priority = request.Priority
        };

        return _migrationItemRepository.GetIds(request.ConfigurationId, migrationItemsFilter).ToList();
    }

    /// <summary>
    /// Workflow:
    ///     1. Delete given migration items history data from ClickHouse
    /// </summary>
    /// <param name="request">List of migration item ids which should have their migration history cleared</param>
    /// <exception cref="BadRequestException">If 0 migration items where provided</exception>
    /// <exception cref="InternalServerErrorException">If at least 1 migration item did not have their history data deleted</exception>
    public void ClearMigrationItemsHistory(ClearMigrationItemsHistoryRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        // Checked before resolving ids, so an empty list fails with BadRequestException without
        // calling the history service.
        if (!request.MigrationItemIds.Any())
        {
            throw new BadRequestException("No migration items were provided to have their history data cleared");
        }

        Guid configurationId = request.ConfigurationId;
        // Every id must belong to this configuration; the resolved import names, not the numeric
        // ids, identify the items in the history request.
        List<MigrationItemRef> migrationItems = _migrationItemScopeResolver.ResolveOrThrow(configurationId, request.MigrationItemIds);
        // Guard turns a missing configuration into a not-found database error; the project id
        // scopes the history request.
        Guid projectId = _configurationRepository.GetById(configurationId).Guard(DbErrors.NotFound).ProjectId;
        List<string> migrationItemImportNames = migrationItems.Select(x => x.ImportName).ToList();

        ClearHistoryRequest grpcRequest = new ClearHistoryRequest
        {
            UserId = _userInfoProvider.CurrentUser.UserId,
            CustomerId = _userInfoProvider.CurrentUser.CustomerId,
            IpAddress = _userInfoProvider.CurrentUser.UserContext.IpAddress,
            UserAgent = _userInfoProvider.CurrentUser.UserContext.UserAgent,
            SessionId = _userInfoProvider.CurrentUser.UserContext.SessionId,
            ApplicationName = configurationId.ToString(),
            ProjectId = projectId,
            Ids = migrationItemImportNames
        };
        ActionResult<DeleteMigrationHistoryResult> deleteHistoryResult = _toolsService.ClearHistory(grpcRequest);

        // Loaded again for the notification text; a configuration missing here throws
        // DatabaseException even though the history call has already run.
        string configurationName = _configurationRepository.GetById(configurationId)?.Name ?? throw new DatabaseException();
        // On success an info notification naming the configuration is published and the method
        // returns normally.
        if (deleteHistoryResult.Success)
        {
            _notificationPublisher.PublishCustomerInfoNotification(WarningMessageBuilder.NotificationId + nameof(WarningMessageBuilder.ClearMisgrationTaskHistoryDataTitle),
                WarningMessageBuilder.NotificationId + nameof(WarningMessageBuilder.ClearMisgrationTaskHistoryDataMessage), MetaType.NotSet, Array.Empty<object>(),
                new object[] { configurationName });

            return;
        }

        // The failure count drives the message text: 3 failed items passes 3 and "s", 1 failed
        // item passes 1 and an empty suffix. The user error notification is published before the
        // InternalServerErrorException is thrown.
        var failedItemsCount = deleteHistoryResult.Value.FailedItems.Count();
        _notificationPublisher.PublishUserErrorNotification(WarningMessageBuilder.NotificationId + nameof(WarningMessageBuilder.ClearMigrationTaskHistoryDataErrorTitle),
            WarningMessageBuilder.NotificationId + nameof(WarningMessageBuilder.ClearMigrationTaskHistoryDataErrorMessage),
            [],
            [configurationName, failedItemsCount, failedItemsCount > 1 ? "s" : string.Empty]);
        throw new InternalServerErrorException($"Error clearing migration item history data for, or {failedItemsCount} of the migration items failed to have their history data deleted");
    }

    private ImportMigrationItemsFromSourceRequest BuildImportItemsFromSourceRequest(IUserContext userContext, Guid configurationId, bool overwrite)
    {
        // ApplicationName carries the configuration id string, the same form
        // CheckIfImportUsersFromSourceAreInProcess queries with; all user fields are copied from
        // the given context.
        ImportMigrationItemsFromSourceRequest request = new ImportMigrationItemsFromSourceRequest
        {
            ConfigurationId = configurationId,
            ApplicationName = configurationId.ToString(),
            UserAgent = userContext.UserAgent,
            IpAddress = userContext.IpAddress,
            CustomerId = userContext.CustomerId,
            UserId = userContext.UserId,
            Overwrite = overwrite,
            SessionId = userContext.SessionId
        };

        return request;
    }

    private bool IsMigrationTypeSupported(MigrationPlatformExport migrationPlatform)
    {
        // Seven export platforms are listed as unsupported for the import-from-source job; any
        // platform not listed counts as supported.
        bool isMigrationTypeNotSupported = false;
        switch (migrationPlatform)
        {
            case MigrationPlatformExport.EwsExchange:
            case MigrationPlatformExport.SkypeUcwa:
            case MigrationPlatformExport.Imap:
            case MigrationPlatformExport.FileSystem:
            case MigrationPlatformExport.Pst:
            case MigrationPlatformExport.Mbox:
            case MigrationPlatformExport.Zimbra:
                isMigrationTypeNotSupported = true;
                break;
            default:
                break;
        }

        return !isMigrationTypeNotSupported;
    }

    private void UpdateMigrationItems(ImportTypeChangeRequest request)
    {
        // Items and configuration are loaded once and shared by every group in the loop below.
        List<MigrationItem> migrationItems = _userManager.GetConfigurationMigrationItems(request.ConfigurationId);
        Configuration configuration = _configurationProvider.GetConfiguration(request.ConfigurationId);

        // Ids with no matching item are dropped and the rest are grouped by source type, because
        // the allowed content flags depend on it; ids 5 and 7 of type User, 9 of another type and
        // an unknown 11 give two groups and 11 is ignored.
        IEnumerable<IGrouping<UserType, int>> exportTypes = request.Ids
            .Select(id => migrationItems.FirstOrDefault(x => x.Id == id))
            .Where(x => x != null)
            .GroupBy(x => x!.ExportType, x => x!.Id);
        foreach (IGrouping<UserType, int> itemsToChange in exportTypes)
        {
            UserDto chosenConfiguration = GetConfigurationDto(configuration, itemsToChange.Key, request.ImportType);
            // Starts with no flags and gains one per content kind the computed configuration
            // enables; Mail and Calendar enabled gives Mail | Calendar.
            MigrationItemFlags migrationFlag = 0;

            if (chosenConfiguration.Mail) migrationFlag |= MigrationItemFlags.Mail;
            if (chosenConfiguration.Calendar) migrationFlag |= MigrationItemFlags.Calendar;
            if (chosenConfiguration.Contacts) migrationFlag |= MigrationItemFlags.Contact;
            if (chosenConfiguration.Drive) migrationFlag |= MigrationItemFlags.Document;
            if (chosenConfiguration.Notes) migrationFlag |= MigrationItemFlags.Note;
            if (chosenConfiguration.Sites) migrationFlag |= MigrationItemFlags.Site;
            if (chosenConfiguration.Tasks) migrationFlag |= MigrationItemFlags.Task;

            // Each group is updated with its own flag set but with the same requested import type.
            _userManager.MigrationTypeChange(request.ConfigurationId, itemsToChange.ToList(), request.ImportType, migrationFlag);
        }
    }

    private UserDto GetConfigurationDto(Configuration row, UserType sourceObjectType, UserType selected)
    {
        // Read before the next line overwrites the recoverable mail items setting on the same
        // object.
        bool isSpoApi = row.MigrationPlatformImport == MigrationPlatformImport.SharePointOnline && row.SharePointOnlineMigrationApi;

        // Overwrites the setting on the passed Configuration object itself, so the fields below
        // are computed with Normal and the caller's object keeps Normal for later groups.
        row.ExchangeWsIncludeRecoverableMailItems = RecoverableItemsMigration.Normal;

        var configuration = MigrationItemPropertiesConfiguration.GetFieldsConfiguration(row.MigrationPlatform,
            row.MigrationPlatformImport, sourceObjectType, selected, row.ExchangeWsIncludeRecoverableMailItems, isSpoApi);
        // Mapped after the field configuration is computed, so the fields use the import type as
        // requested while the returned ImportType holds the mapped value.
        selected = MigrationItemPropertiesConfiguration.MapImportTypeNoneDefault(row.MigrationPlatform, row.MigrationPlatformImport, sourceObjectType, selected);


        // A column absent from the configuration yields the default pair, whose Value is false, so
        // that content kind stays off. UpdateMigrationItems reads only the content flags of this
        // object.
        var userConfiguration = new UserDto
        {
            Id = -1,
            Migrate = true, //should be true for this config, that is important
            Calendar = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Calendar).Value,
            Contacts = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Contact).Value,
            Drive = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Document).Value,
            Mail = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Mail).Value,
            Sites = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Site).Value,
            Tasks = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Task).Value,
            Notes = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Note).Value,
            Channels = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.Conversation).Value,
            LinksParser = configuration.FirstOrDefault(x => x.Key == MigrationItemColumnName.STCLinkParser).Value,
            ExportType = sourceObjectType,
            ImportType = selected,
            InternalId = Guid.NewGuid().ToString()
        };

        return userConfiguration;
    }

    private void ValidateMigrationItemOrThrow(MigrationItemRequest request, int? migrationItemId = null)
    {
        Configuration configuration = _configurationProvider.GetConfiguration(request.ConfigurationId);
        List<MigrationItem> configurationMigrationItems = _userManager.GetConfigurationMigrationItems(request.ConfigurationId);
        // Duplicate rule: same import name ignoring case, plus the same export name when
        // IsMultipleSourceAllowed is set, excluding the item being edited. With multiple sources
        // allowed, import "a@x" from export "s2" does not clash with an existing "A@x" from "s1";
        // without that setting it does.
        bool mailboxAlreadyExists = configurationMigrationItems.Any(x => string.Equals(x.ImportName, request.ImportName, StringComparison.OrdinalIgnoreCase) && (!configuration.IsMultipleSourceAllowed || string.Equals(x.ExportName, request.ExportName, StringComparison.OrdinalIgnoreCase)) && (!migrationItemId.HasValue || x.Id != migrationItemId.Value));

        if (mailboxAlreadyExists)
            throw new ConflictException("User \"" + request.ImportName + "\" already exists");

        // Applies only when Teams direct migration is on and the request maps UserTeams to
        // UserTeams; then the name parts that GetEmailNamePart takes from the import names must
        // also be unique, ignoring case and the edited item.
        if (configuration.TeamsDirectMigration && new[] { request }.FirstOrDefault() != null &&
            new[] { request }.FirstOrDefault()?.ExportType == UserType.UserTeams &&
            new[] { request }.FirstOrDefault()?.ImportType == UserType.UserTeams)
        {
            string? argUserEmailPart = StringUtil.GetEmailNamePart(request.ImportName);
            bool workspaceEmailAlreadyExists = configurationMigrationItems.Any(x => (!migrationItemId.HasValue || x.Id != migrationItemId.Value) && string.Equals(StringUtil.GetEmailNamePart(x.ImportName), argUserEmailPart, StringComparison.OrdinalIgnoreCase));
            if (workspaceEmailAlreadyExists)
                throw new ConflictException("User \"" + request.ImportName + "\" already exists");
        }
    }

    private static UserConfiguration BuildMigrationItem(MigrationItemRequest request,
        MigrationItem? existingItemsRef = null)
    {
        // Mutates the request first, so the content flags copied below are already cleared when
        // LinksParser is set.
        DisableStampsForLinkParserMigrationType(request);

        // An edited item keeps its stored IdField as node id while a new item gets a fresh GUID;
        // ItemName and ItemDescription are stored as GivenName and FamilyName.
        var migrationItem = new UserConfiguration
        {
            NodeId = existingItemsRef?.IdField ?? Guid.NewGuid().ToString(),
            ExportObjectType = request.ExportType,
            ObjectType = request.ImportType,
            ExportName = request.ExportName,
            ImportName = request.ImportName,
            Password = GeneratePassword(request, existingItemsRef),
            GivenName = request.ItemName,
            FamilyName = request.ItemDescription,
            DocumentsPath = request.DocumentsPath,
            DocumentsDestinationPath = request.DocumentsDestinationPath,
            ArchivePath = request.ArchivePath,
            ProcessCalendar = request.Calendar,
            ProcessContacts = request.Contacts,
            ProcessMail = request.Mail,
            ProcessSites = request.Sites,
            ProcessTasks = request.Tasks,
            ProcessDocuments = request.Drive,
            ProcessUser = request.Migrate,
            ProcessNotes = request.Notes,
            ProcessChannels = request.Conversations,
            ProcessLinksParser = request.LinksParser
        };

        // AreStringFieldValuesInvalid reports the offending field in errorMessage, which goes into
        // the BadRequestException text; nothing has been saved at this point.
        if (migrationItem.AreStringFieldValuesInvalid(out string errorMessage))
        {
            throw new BadRequestException("Property \"" + errorMessage + "\" can't contain \" (double quotes) character");
        }

        return migrationItem;
    }

    /// <summary>
    /// Setting all other migration flags to false when link parser migration flag is selected during edit or add migration item,
    /// since link parser migration is only compatible with user and user password migration flags.
    /// </summary>
    private static void DisableStampsForLinkParserMigrationType(MigrationItemRequest request)
    {
        // Writes to the request object passed in, so the caller's request also keeps the cleared
        // flags.
        if (!request.LinksParser) return;
        request.Calendar = false;
        request.Contacts = false;
        request.Mail = false;
        request.Sites = false;
        request.Tasks = false;
        request.Drive = false;
        request.Notes = false;
        request.Conversations = false;
    }

    private static string GeneratePassword(MigrationItemRequest request, MigrationItem? migrationItem)
    {
        // A password reset on update for a User item takes precedence over everything else, even a
        // password sent in the same request.
        bool forceGenerateAndOverwrite = request is UpdateMigrationItemRequest { ResetPassword: true } && request.ExportType == UserType.User;
        if (forceGenerateAndOverwrite)
        {
            return PasswordGenerator.Generate(10);
        }

        // With no password in the request, an edited item keeps its stored password.
        if (string.IsNullOrEmpty(request.Password) && !string.IsNullOrEmpty(migrationItem?.Password))
            return migrationItem.Password;

        // A User item with no password given and none stored gets a generated one; for other types
        // the request value, even null or empty, is returned as is.
        if (request.ExportType == UserType.User && string.IsNullOrEmpty(request.Password))
        {
            return PasswordGenerator.Generate(10);
        }

        return request.Password;
    }

    private ConfigurationEntry GetValidConfigurationEntryOrThrow(Guid configurationId)
    {
        // Shared by add, update, file import and preview; a missing entry throws NotFoundException
        // with the id in its message.
        ConfigurationEntry? connection = _configurationRepository.GetById(configurationId);
        if (connection == null)
            throw new NotFoundException($"Connection with ID \"{configurationId}\" was not found");

        return connection;
    }

    private GetColumnsVisibilityPreferenceResponse GetColumnsVisibilityPreferenceResponse(Guid configurationId)
    {
        ConnectionBatchUserColumnPreferencesModel userBatchColumnsPreference =
            _connectionBatchUserColumnPreferencesService.GetUserBatchColumnsPreference(configurationId);

        // The stored preference model is mapped straight to the response type that
        // GetBatchItemsInitData embeds.
        return _mappingService.Map<ConnectionBatchUserColumnPreferencesModel, GetColumnsVisibilityPreferenceResponse>(userBatchColumnsPreference);
    }
}
