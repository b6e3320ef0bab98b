/*
 * Carries out maintenance requests against a customer's projects and batches. Most tools first
 * resolve the batches they act on: one batch when the request's application name parses as a GUID,
 * otherwise every batch of the project that has configuration text. They then clear caches,
 * mappings or history through the migration engine's stores, and report a failure as a false
 * status with the exception's message instead of throwing it. The delete methods throw when the
 * record is missing, and only log a failure to remove folders. Item imports and PowerShell
 * function runs go to background tasks. Imports are tracked per batch in a shared dictionary that
 * the state and cancel calls read, and a function's output is published as an event when the run
 * ends.
 */
using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using MelveVia.Migrate.Migration.Google.Vault;
using MelveVia.Migrate.Migration.Imap;
using MelveVia.Migrate.Migration.PowerShell;
using NLog;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.MigrationReadiness.DomainItems;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.ToolsService;

/// <summary>
/// The maintenance tools of the primary service: deleting a batch, an archived project or an
/// archived run's report, with their files; clearing a project's migration history, token caches
/// and mappings through the engine's stores; a batch's IMAP folders and Google spaces; importing a
/// batch's items from its source platform; PowerShell scripts and functions; the customer's
/// centralised logging. A project's tools act on the configurations of its batches.
/// </summary>
public class ToolsService : IToolsService
{
    /// <summary>
    /// One logger for all instances; the static helpers Run and DeleteFolder write to it as well.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ToolsService));

    private readonly IConfigurationRepository _configurationRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IArchiveStatisticMigrationRepository _archiveRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IEventsPublisher _eventsPublisher;
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
    private readonly IRepositoryFactory _repositoryFactory;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IDomainItemsCollectorFactory _domainItemsCollectorFactory;
    private readonly IPowerShellFunctionExecutor _powerShellFunctionExecutor;
    private readonly IRetryExecuter _retryExecuter;
    private readonly IConfigurationFileRepository _configurationFileRepository;
    /// <summary>
    /// Import runs keyed by the batch id's string form. The case-insensitive comparer lets the
    /// state and cancel calls find a run whatever the case of the hex digits in the id they
    /// receive. Nothing removes an entry; the next import of the same batch replaces it, so the
    /// last run's state stays readable after it ends.
    /// </summary>
    private readonly ConcurrentDictionary<string, ImportRun> _imports = new(StringComparer.OrdinalIgnoreCase);

    public ToolsService(IConfigurationRepository configurationRepository, IProjectRepository projectRepository, IArchiveStatisticMigrationRepository archiveRepository,
        ICustomerRepository customerRepository, IStorageLocationManager storageLocationManager, IEventsPublisher eventsPublisher,
        IMigrationItemRepository migrationItemRepository, IPlatformConnectionRepository platformConnectionRepository, IConnectionConfigurationHelper connectionConfigurationHelper,
        IRepositoryFactory repositoryFactory, IConnectionFactory connectionFactory, IDomainItemsCollectorFactory domainItemsCollectorFactory,
        IPowerShellFunctionExecutor powerShellFunctionExecutor, IRetryExecuter retryExecuter, IConfigurationFileRepository configurationFileRepository)
    {
        // Every dependency is required, so a missing one fails construction instead of failing the
        // first tool that uses it.
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _archiveRepository = archiveRepository ?? throw new ArgumentNullException(nameof(archiveRepository));
        _customerRepository = customerRepository ?? throw new ArgumentNullException(nameof(customerRepository));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _domainItemsCollectorFactory = domainItemsCollectorFactory ?? throw new ArgumentNullException(nameof(domainItemsCollectorFactory));
        _powerShellFunctionExecutor = powerShellFunctionExecutor ?? throw new ArgumentNullException(nameof(powerShellFunctionExecutor));
        _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
    }

    public void DeleteConfigBatch(DeleteConfigBatchEvent request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A batch that is not found throws here, before anything is deleted.
        var configuration = _configurationRepository.GetById(request.ConfigurationId)
                            ?? throw new ArgumentException($"Migration {request.ConfigurationId} was not found.", nameof(request));
        // The request's customer id wins when set; otherwise it is taken from the batch's project.
        // If that project is gone too, the empty GUID is used and the folder path below is built
        // from it.
        var customerId = request.CustomerId != Guid.Empty ? request.CustomerId : _projectRepository.GetById(configuration.ProjectId)?.CustomerId ?? Guid.Empty;

        // The record goes first and the folder after it. Folder errors are only logged, so a
        // failed removal leaves files behind for a batch that no longer exists.
        _configurationRepository.Delete(configuration.Id);
        // The path is computed inside the lambda so that an exception from GetProjectRootFolder is
        // also caught and logged by DeleteFolder instead of escaping after the record is gone.
        DeleteFolder(() => _storageLocationManager.GetProjectRootFolder(customerId, configuration.Id.ToString()));
        Logger.Info("Batch {0} ({1}) deleted by {2}", configuration.Id, configuration.Name, request.UserId);
    }

    public void DeleteArchivedProject(DeleteArchivedProjectEvent request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var project = _projectRepository.GetById(request.ProjectId)
                      ?? throw new ArgumentException($"Project {request.ProjectId} was not found.", nameof(request));
        // Only an archived project may be deleted; any other throws before any record or folder is
        // touched.
        if (!project.IsArchived)
        {
            throw new InvalidOperationException($"Project {project.Id} is not archived.");
        }

        // The batch ids are read before the project's record is deleted, because the folders are
        // removed only afterwards.
        var configurationIds = _configurationRepository.GetConfigurationsByProjectId(project.Id).Select(c => c.Id).ToList();
        _projectRepository.Delete(project.Id);
        foreach (var configurationId in configurationIds)
        {
            // Each batch has its own folder under the project's customer, so every batch id yields
            // one removal attempt.
            DeleteFolder(() => _storageLocationManager.GetProjectRootFolder(project.CustomerId, configurationId.ToString()));
        }

        Logger.Info("Archived project {0} deleted by {1}", project.Id, request.UserId);
        // The publish result is discarded, so the method returns without waiting for the event to
        // be delivered.
        _ = _eventsPublisher.PublishArchivedProjectDeleted(new ArchivedProjectDeletedEvent { ProjectId = project.Id });
    }

    /// <summary>
    /// The report's files; its Archives row is deleted by the caller, in the transaction that
    /// holds the row until this call returns.
    /// </summary>
    public void DeleteMigrationReport(DeleteMigrationReportRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // An unknown archive id throws, so no folder is removed for a report that has no record.
        if (_archiveRepository.GetArchiveById(request.ArchiveId) == null)
        {
            throw new ArgumentException($"Archive {request.ArchiveId} was not found.", nameof(request));
        }

        DeleteFolder(() => _storageLocationManager.GetArchivesFolder(request.ArchiveId));
        Logger.Info("Report of archive {0} deleted by {1}", request.ArchiveId, request.UserId);
    }

    /// <summary>
    /// Enabled: the customer's centralised-logging connection's storage grants the support access
    /// and its link becomes the customer's logging URL. Disabled: the access is removed and the URL
    /// cleared.
    /// </summary>
    public EnableCentralisedLoggingResponse EnableCentralisedLogging(EnableCentralisedLoggingRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Only the customer's first centralised-logging connection is used; any others are
        // ignored.
        var connection = _platformConnectionRepository.GetByCustomerId(request.CustomerId)
            .FirstOrDefault(c => c.ConnectionType == PlatformConnectionType.CentralisedLogging);
        if (request.Enabled)
        {
            // Enabling without such a connection throws CentralisedLoggingException to the caller.
            // Otherwise the value AddPolicy returns is stored as the customer's logging URL.
            var storage = GetLoggingStorage(connection ?? throw new CentralisedLoggingException($"Customer {request.CustomerId} has no centralised logging connection."));
            _customerRepository.UpdateCloudLoggingUrl(request.CustomerId, storage.AddPolicy());
        }
        else
        {
            // Disabling also works without a connection: the storage policy step is skipped, but
            // the stored logging data is still cleared below.
            if (connection != null)
            {
                GetLoggingStorage(connection).RemoveSupportPolicy();
            }

            // The customer id is what is passed here, despite the method's name.
            _customerRepository.DeleteCloudLoggingConnectionsByProjectId(request.CustomerId);
        }

        // The customer is read again so the response shows the URL as stored after the change. It
        // is null when the customer is not found.
        return new EnableCentralisedLoggingResponse { CloudLoggingUrl = _customerRepository.GetById(request.CustomerId)?.CloudLoggingUrl };
    }

    /// <summary>
    /// The history that the project's batches (or the one batch the request names) keep for a
    /// multi-server run: the listed items', or all of it when no item is listed.
    /// </summary>
    public ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var result = new DeleteMigrationHistoryResult();
        try
        {
            foreach (var configuration in GetConfigurations(request))
            {
                // Same value for every batch. For example, a request with Ids ["a@x"] over a
                // project with two batches calls ClearMultiServer twice with that one id and
                // clearAll false.
                var clearAll = request.Ids == null || request.Ids.Count == 0;
                // When all history is cleared, the user ids are the non-empty import names of the
                // batch's items. The items are looked up by parsing the configuration's
                // ApplicationName as a GUID, so a non-GUID name throws and ends the loop.
                var userIds = clearAll
                    ? _migrationItemRepository.GetByConfigurationId(Guid.Parse(configuration.ApplicationName)).Select(i => i.ImportName).Where(n => !string.IsNullOrEmpty(n)).ToList()
                    : request.Ids;
                // Deleted items accumulate across batches into one result.
                result.DeletedHistoryItems.AddRange(MigrationHistoryServerManager.ClearMultiServer(configuration, userIds, clearAll).DeletedHistoryItems);
            }
        }
        catch (Exception ex)
        {
            // The first batch that throws stops the rest. Items deleted up to that point are still
            // returned in Value beside the failed status.
            Logger.Error(ex, "Clearing the migration history of project {0} failed", request.ProjectId);
            return new ActionResult<DeleteMigrationHistoryResult> { Status = new Status(false, ex.Message), Value = result };
        }

        // Without an exception, success still depends on the result's own CompletedSuccessFully
        // flag, and its audit message is reported when it is false.
        return new ActionResult<DeleteMigrationHistoryResult>
        {
            Status = result.CompletedSuccessFully ? new Status(true) : new Status(false, result.AuditErrorMessage),
            Value = result
        };
    }

    /// <summary>
    /// Empties each batch's Google token store. ForEachConfiguration stops at the first batch that
    /// throws, and the batches cleared before it stay cleared.
    /// </summary>
    public ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request) =>
        ForEachConfiguration(request, nameof(ClearCacheGoogleToken), c => DbAccessFactory.Create(c, typeof(CachedGoogleToken), InternalBase.AdminId).Clear());

    /// <summary>
    /// The Office 365 store is opened with the fixed name "MicrosoftAPIOAuth" where the other
    /// caches pass InternalBase.AdminId.
    /// </summary>
    public ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request) =>
        ForEachConfiguration(request, nameof(ClearCacheOffice365Token), c => DbAccessFactory.Create(c, typeof(MicrosoftAccessTokenCache), "MicrosoftAPIOAuth").Clear());

    /// <summary>
    /// The batch's Dropbox token file, and the token store its token helper reads and writes
    /// (DropboxDatabaseHelper.GetToken and SaveToken), which is on the batch's database server.
    /// </summary>
    public ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request) =>
        ForEachConfiguration(request, nameof(ClearCacheDropboxToken), c =>
        {
            // The file is cleared first; if that throws, this batch's database store is left as it
            // is and the remaining batches are skipped.
            DropboxDatabaseHelper.Clear(c);
            DbAccessFactory.Create(c, typeof(DropboxOAuthCache), InternalBase.AdminId).Clear();
        });

    /// <summary>
    /// A Box cache object is built for each batch and emptied.
    /// </summary>
    public ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request) =>
        ForEachConfiguration(request, nameof(ClearCacheBoxToken), c => new BoxOAuthCache(c, string.Empty).Clear());

    /// <summary>
    /// The tokens and sign-in data that the connection's Dropbox token manager keeps for it.
    /// </summary>
    public ActionResult<bool> ClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Unlike the batch tools, this one works through the service's own connection string and
        // instance id, and deletes by the connection id alone, whatever the project.
        return Run(nameof(ClearConnectionDropboxTokens), () =>
            _repositoryFactory.BuildAuthDataRepository(_connectionFactory.ConnectionString, InstanceHelper.GetInstanceId()).Delete(request.ConnectionId));
    }

    /// <summary>
    /// The document mappings of the import domains of the project's batches.
    /// </summary>
    public ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request) =>
        Run(nameof(ClearGoogleDriveMappings), () =>
        {
            // Batches without an import domain are skipped. Domains are compared
            // case-insensitively, so "Example.com" and "example.com" in two batches lead to a
            // single deletion.
            foreach (var domain in GetConfigurations(request).Select(c => c.ImportDomain).Where(d => !string.IsNullOrEmpty(d)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // A fresh Postgres repository factory is built for each domain, against the
                // service's connection string, rather than using the injected factory.
                new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(_connectionFactory.ConnectionString, domain).DeleteDocumentMappings();
            }
        });

    /// <summary>
    /// The Vault matters recorded for each item of the project's batches.
    /// </summary>
    public ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request) =>
        ForEachConfiguration(request, nameof(ClearGoogleVaultMappings), configuration =>
        {
            // One Vault access object per batch serves all of that batch's items.
            var vault = new GoogleVaultDbAccess(configuration);
            // The items are read by parsing ApplicationName as a GUID. Items without an import
            // name have no matters to look up and are skipped.
            foreach (var userId in _migrationItemRepository.GetByConfigurationId(Guid.Parse(configuration.ApplicationName)).Select(i => i.ImportName).Where(n => !string.IsNullOrEmpty(n)))
            {
                // The matters are copied to a list first, so the deletions do not run while their
                // own query is still being enumerated.
                foreach (var matter in vault.GetMatters(userId).ToList())
                {
                    vault.DeleteMatter(matter.Id, userId);
                }
            }
        });

    /// <summary>
    /// The folders of the batch's IMAP source, as its connection test lists them.
    /// </summary>
    public ActionResult<List<string>> GetImapFolders(BaseToolsRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        try
        {
            // LoadConfiguration also writes the batch's configuration files before the connection
            // test runs. An unknown batch throws ArgumentException, which is caught below.
            return new ActionResult<List<string>> { Status = new Status(true), Value = new ImapUserExporter(LoadConfiguration(request.ConfigurationId)).TestConnection() };
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Listing the IMAP folders of batch {0} failed", request.ConfigurationId);
            // On any failure the caller gets an empty list, never null, along with the message.
            return new ActionResult<List<string>> { Status = new Status(false, ex.Message), Value = new List<string>() };
        }
    }

    /// <summary>
    /// Deletes the listed spaces of the Google destination of the project's batches, as its
    /// administrator.
    /// </summary>
    public ActionResult<DeleteGoogleSpaceResult> DeleteGoogleSpaces(DeleteGoogleSpaceRequest googleSpaceRequest)
    {
        ArgumentNullException.ThrowIfNull(googleSpaceRequest);
        var result = new DeleteGoogleSpaceResult();
        // Only the first batch that imports into Google Workspace is used, and its admin name is
        // the account the spaces are deleted as.
        var configuration = GetConfigurations(googleSpaceRequest).FirstOrDefault(c => c.MigrationPlatformImport == MigrationPlatformImport.GoogleAppsMigration);
        if (configuration == null)
        {
            return new ActionResult<DeleteGoogleSpaceResult> { Status = new Status(false, $"Project {googleSpaceRequest.ProjectId} has no batch into Google Workspace."), Value = result };
        }

        // Created lazily inside the per-space try. If building it throws, that space is marked
        // failed, and the next space tries to build it again because it is still null.
        IGoogleHangoutsServiceWrapper chat = null;
        // With no ids, nothing is deleted and the status is success with an empty list.
        foreach (var spaceName in googleSpaceRequest.Ids ?? new List<string>())
        {
            // Each space starts as a success and is flipped to failed only by its own exception,
            // so one failure does not stop the others.
            var item = new DeleteGoogleSpaceItemResult { ItemId = spaceName, Success = true };
            try
            {
                chat ??= new GoogleHangoutsServiceWrapper(configuration, configuration.GMailAdminName, false, isAdmin: true);
                chat.DeleteSpace(spaceName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Deleting space {0} failed", spaceName);
                item.Success = false;
                item.ExceptionMessage = ex.Message;
            }

            result.DeletedSpaces.Add(item);
        }

        // The status fails when any space failed, and carries the result's audit message;
        // otherwise it has no message.
        return new ActionResult<DeleteGoogleSpaceResult> { Status = new Status(!result.FailedItems.Any(), result.FailedItems.Any() ? result.AuditErrorMessage : null), Value = result };
    }

    /// <summary>
    /// Starts reading the batch's users and groups from its source platform in the background;
    /// each becomes an item of the batch (one the batch holds under the same export name is kept,
    /// or overwritten when the request says so).
    /// </summary>
    public ActionResult<ImportMigrationItemsState> RunImportMigrationItems(ImportMigrationItemsFromSourceRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        Configuration configuration;
        try
        {
            // A batch that cannot be loaded is reported at once, with state None, and no run is
            // registered for it.
            configuration = LoadConfiguration(request.ConfigurationId);
        }
        catch (Exception ex)
        {
            return new ActionResult<ImportMigrationItemsState> { Status = new Status(false, ex.Message), Value = ImportMigrationItemsState.None };
        }

        var run = new ImportRun();
        var key = request.ConfigurationId.ToString();
        // A run still in progress for this batch blocks a new one; a completed or cancelled run is
        // simply replaced.
        if (_imports.TryGetValue(key, out var running) && running.State == ImportMigrationItemsState.InProgress)
        {
            return new ActionResult<ImportMigrationItemsState> { Status = new Status(false, $"Items of batch {key} are being imported."), Value = running.State };
        }

        // The run is stored before its task starts, so a state check made right after this call
        // finds it in progress.
        _imports[key] = run;
        // The task is not awaited. Import catches its own exceptions and records them on the run,
        // where CheckImportMigrationState reports them.
        _ = Task.Run(() => Import(run, configuration, request.ConfigurationId, request.Overwrite));
        // The state is read after the task has started, so it is usually InProgress.
        return new ActionResult<ImportMigrationItemsState> { Status = new Status(true), Value = run.State };
    }

    /// <summary>
    /// A null id is turned into the empty string because ConcurrentDictionary rejects null keys. An
    /// unknown batch reports success with None; a failed run reports its error with a false status.
    /// </summary>
    public ActionResult<ImportMigrationItemsState> CheckImportMigrationState(string configurationId) =>
        _imports.TryGetValue(configurationId ?? string.Empty, out var run)
            ? new ActionResult<ImportMigrationItemsState> { Status = new Status(run.Error == null, run.Error), Value = run.State }
            : new ActionResult<ImportMigrationItemsState> { Status = new Status(true), Value = ImportMigrationItemsState.None };

    public void CancelImportMigrationItems(string configurationId)
    {
        // Unknown ids are ignored.
        if (_imports.TryGetValue(configurationId ?? string.Empty, out var run))
        {
            // The import checks the token before each item, and the collector received it too, so
            // the run stops between items. Items already written stay, and the run ends with state
            // None and no error.
            run.Cancellation.Cancel();
        }
    }

    /// <summary>
    /// Runs the script in a PowerShell session of its own, its replacement variables written into
    /// it as the worker's scripts take them; the output comes back as text.
    /// </summary>
    public ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        var executer = new PowerShellExecuter();
        try
        {
            // Each replacement pair becomes a NameValueStringPair; a null list means the script
            // gets no variables.
            var variables = (parameters.ReplacementVars ?? new List<KeyValuePair<string, string>>()).Select(v => new NameValueStringPair { Name = v.Key, Value = v.Value }).ToList();
            return new ActionResult<PowerShellReturnOutput> { Status = new Status(true), Value = new PowerShellReturnOutput { Value = executer.PipelineInvokeLegacy(parameters.Script, variables) } };
        }
        catch (Exception ex) when (!parameters.ThrowException)
        {
            Logger.Error(ex, "Step {0}: the PowerShell script failed", parameters.Step);
            return new ActionResult<PowerShellReturnOutput> { Status = new Status(false, ex.Message) };
        }
        finally
        {
            executer.Dispose();
        }
    }

    public ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context, TimeSpan? timeout = default)
    {
        ArgumentNullException.ThrowIfNull(context);
        // Runs on the caller's thread and returns only when the function ends.
        return ToOutput(_powerShellFunctionExecutor.Execute(context));
    }

    /// <summary>
    /// Runs the function in the background; when it ends, its output goes to the web API as the
    /// function's stop event, with the request's ids and context.
    /// </summary>
    public ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.Context);
        // The outer task is not awaited, so the caller gets its answer at once while the function
        // runs.
        _ = Task.Run(() =>
        {
            var run = Task.Run(() => ToOutput(_powerShellFunctionExecutor.Execute(request.Context)));
            // Without a timeout, the wait lasts until the function ends. With one, for example 30
            // seconds against a function that takes 45, a failure output is published at about 30
            // seconds. The function's own task keeps running, and its result is never published.
            var output = request.Timeout == null || run.Wait(request.Timeout.Value)
                ? run.Result
                : new ActionResult<PowerShellReturnOutput> { Status = new Status(false, $"The function {request.Context.Function} did not end within {request.Timeout}.") };
            return _eventsPublisher.PublishStopPowerShellFunction(new StopPowerShellFunction
            {
                Id = request.Id,
                CustomerId = request.CustomerId,
                UserId = request.UserId,
                ConfigurationId = request.ConfigurationId,
                ProjectId = request.ProjectId,
                PlatformConnectionId = request.PlatformConnectionId,
                Context = request.Context,
                ContextParameters = request.ContextParameters,
                Output = output
            });
        });
        // The request's id is returned as the value so the caller can match it to the later stop
        // event.
        return new ActionResult<PowerShellReturnOutput> { Status = new Status(true), Value = new PowerShellReturnOutput { Value = request.Id } };
    }

    /// <summary>
    /// Success needs both the Success flag and an empty error list. For example, Success true with
    /// Errors ["x"] gives a failed status with message "x"; several errors are joined by newlines.
    /// The value is the result's text form.
    /// </summary>
    private static ActionResult<PowerShellReturnOutput> ToOutput(PowerShellFunctionResult result) => new()
    {
        Status = result.Success && result.Errors.Length == 0 ? new Status(true) : new Status(false, string.Join(Environment.NewLine, result.Errors)),
        Value = new PowerShellReturnOutput { Value = result.ToString() }
    };

    private void Import(ImportRun run, Configuration configuration, Guid configurationId, bool overwrite)
    {
        try
        {
            // A source platform with no collector yields null, which becomes a
            // NotSupportedException recorded on the run. The collector gets the run's token so it
            // can stop early.
            var items = (_domainItemsCollectorFactory.Create(configuration, MelveVia.Migrate.Migration.Core.PlatformType.Source, run.Cancellation.Token)
                ?? throw new NotSupportedException($"The source platform {configuration.MigrationPlatform} has no domain-item collector.")).GetDomainItems();
            // The batch's items are read once, before the loop; items inserted during the loop are
            // not added to this list.
            var existing = _migrationItemRepository.GetByConfigurationId(configurationId).ToList();
            // A null user set counts as empty. Users come first, then group names, each tagged
            // with its type.
            var found = (items.Users ?? new HashSet<string>()).Select(u => (Name: u, Type: UserType.User))
                .Concat(items.Groups.Keys.Select(g => (Name: g, Type: UserType.Group)));
            foreach (var (name, type) in found)
            {
                run.Cancellation.Token.ThrowIfCancellationRequested();
                var importName = name;
                // The import name starts as the found name and is rewritten by the batch's domain
                // replacement rules; the export name keeps the original.
                DomainReplacer.ReplaceDomainAddreses(ref importName, DomainReplacementType.User, configuration);
                // Existing items are matched on export name, ignoring case.
                var stored = existing.FirstOrDefault(i => string.Equals(i.ExportName, name, StringComparison.OrdinalIgnoreCase));
                // A new item gets a fresh GUID as IdField and is marked for migration, with mail
                // on.
                var item = stored ?? new MigrationItem { ConfigurationId = configurationId, IdField = Guid.NewGuid().ToString(), ExportName = name, Migrate = true, Mail = true };
                // Without overwrite, an item the batch already holds is left untouched.
                if (stored != null && !overwrite)
                {
                    continue;
                }

                // With overwrite, only the types and the import name are replaced; the item's
                // other fields keep their stored values.
                item.ExportType = type;
                item.ImportType = type;
                item.ImportName = importName;
                if (stored == null)
                {
                    // The repository's returned id is kept on the new item.
                    item.Id = _migrationItemRepository.Insert(item);
                }
                else
                {
                    _migrationItemRepository.Update(item);
                }
            }

            // Completed is set only after every found name has been processed.
            run.State = ImportMigrationItemsState.Completed;
        }
        catch (OperationCanceledException)
        {
            // A cancelled run goes back to None without an error.
            run.State = ImportMigrationItemsState.None;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Importing the items of batch {0} failed", configurationId);
            // The innermost exception's message is kept, so a wrapped failure reports its root
            // cause.
            run.Error = ex.GetBaseException().Message;
            run.State = ImportMigrationItemsState.None;
        }
    }

    private ILoggingStorageService GetLoggingStorage(PlatformConnectionEntry connection)
    {
        var configuration = _connectionConfigurationHelper.GetConnectionConfiguration(connection.Id, connection.CustomerId);
        // A connection that imports into Google Cloud Storage gets the Google service; any other
        // platform gets the Azure one.
        return configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage
            ? new GoogleLoggerStorageService(configuration, _retryExecuter)
            : new AzureLoggingStorageService(configuration, _retryExecuter);
    }

    private Configuration LoadConfiguration(Guid configurationId)
    {
        var entry = _configurationRepository.GetById(configurationId)
                    ?? throw new ArgumentException($"Migration {configurationId} was not found.", nameof(configurationId));
        // The stored configuration text is deserialised for the given batch id.
        var configuration = ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId, false);
        // Every caller of LoadConfiguration also writes the batch's configuration files through
        // the file repository. The project-wide path in GetConfigurations does not.
        ConfigurationFileWriter.WriteFiles(_configurationFileRepository, configuration, configurationId);
        return configuration;
    }

    /// <summary>
    /// The batch the request names by its application name, else every batch of the project that
    /// has a configuration.
    /// </summary>
    private List<Configuration> GetConfigurations(DomainToolsRequest request)
    {
        // A GUID application name picks that one batch, and a missing batch throws. Any other
        // value, null or empty included, falls back to all the project's batches.
        if (Guid.TryParse(request.ApplicationName, out var configurationId))
        {
            return new List<Configuration> { LoadConfiguration(configurationId) };
        }

        // Batches with empty configuration text are skipped rather than deserialised.
        return _configurationRepository.GetConfigurationsByProjectId(request.ProjectId, false)
            .Where(c => !string.IsNullOrEmpty(c.Configuration))
            .Select(c => ConfigurationUtils.DeserializeConfiguration(c.Configuration, c.Id, false))
            .ToList();
    }

    private ActionResult<bool> ForEachConfiguration(DomainToolsRequest request, string tool, Action<Configuration> action)
    {
        ArgumentNullException.ThrowIfNull(request);
        // ForEach stops at the first batch whose action throws, and Run turns that exception into
        // the failed result.
        return Run(tool, () => GetConfigurations(request).ForEach(action));
    }

    /// <summary>
    /// A failed tool answers its error, which the caller reports.
    /// </summary>
    private static ActionResult<bool> Run(string tool, Action action)
    {
        try
        {
            // Any exception from the tool, including from loading the configurations, is logged
            // and returned as a false value with its message.
            action();
            return new ActionResult<bool> { Status = new Status(true), Value = true };
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "The tool {0} failed", tool);
            return new ActionResult<bool> { Status = new Status(false, ex.Message), Value = false };
        }
    }

    /// <summary>
    /// Deletes the folder and what it holds; a failure is logged, the deletion of the records
    /// stands.
    /// </summary>
    private static void DeleteFolder(Func<string> getFolder)
    {
        // Starts as null so the warning can still be written if computing the path itself throws.
        string folder = null;
        try
        {
            folder = getFolder();
            // A missing folder is not an error; nothing is done for it.
            if (Directory.Exists(folder))
            {
                // The deletion is recursive, removing all files and subfolders.
                Directory.Delete(folder, true);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to delete folder {0}", folder);
        }
    }

    /// <summary>
    /// An import of a batch's items: its state and the cancellation that stops it.
    /// </summary>
    private sealed class ImportRun
    {
        /// <summary>
        /// Volatile because the background import writes the state while state checks read it on
        /// other threads. A run starts in progress from the moment it is created.
        /// </summary>
        public volatile ImportMigrationItemsState State = ImportMigrationItemsState.InProgress;

        /// <summary>
        /// Stays null unless the import fails; the state check turns a non-null value into a failed
        /// status.
        /// </summary>
        public volatile string Error;

        /// <summary>
        /// One token source per run, shared by the collector and the per-item check, and cancelled
        /// by CancelImportMigrationItems.
        /// </summary>
        public CancellationTokenSource Cancellation { get; } = new();
    }
}
