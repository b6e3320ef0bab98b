using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.ToolsService;

/// <summary>
/// The maintenance tools of the primary service: deleting a batch, an archived project or an
/// archived run's report, with their files. The tools that act on a platform's token caches,
/// mappings, spaces, mail folders or PowerShell are not written: they throw NotSupportedException.
/// </summary>
public class ToolsService : IToolsService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ToolsService));

    private readonly IConfigurationRepository _configurationRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IArchiveStatisticMigrationRepository _archiveRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IEventsPublisher _eventsPublisher;

    public ToolsService(IConfigurationRepository configurationRepository, IProjectRepository projectRepository, IArchiveStatisticMigrationRepository archiveRepository,
        ICustomerRepository customerRepository, IStorageLocationManager storageLocationManager, IEventsPublisher eventsPublisher)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _archiveRepository = archiveRepository ?? throw new ArgumentNullException(nameof(archiveRepository));
        _customerRepository = customerRepository ?? throw new ArgumentNullException(nameof(customerRepository));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
    }

    public void DeleteConfigBatch(DeleteConfigBatchEvent request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var configuration = _configurationRepository.GetById(request.ConfigurationId)
                            ?? throw new ArgumentException($"Migration {request.ConfigurationId} was not found.", nameof(request));
        var customerId = request.CustomerId != Guid.Empty ? request.CustomerId : _projectRepository.GetById(configuration.ProjectId)?.CustomerId ?? Guid.Empty;

        _configurationRepository.Delete(configuration.Id);
        DeleteFolder(() => _storageLocationManager.GetProjectRootFolder(customerId, configuration.Id.ToString()));
        Logger.Info("Batch {0} ({1}) deleted by {2}", configuration.Id, configuration.Name, request.UserId);
    }

    public void DeleteArchivedProject(DeleteArchivedProjectEvent request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var project = _projectRepository.GetById(request.ProjectId)
                      ?? throw new ArgumentException($"Project {request.ProjectId} was not found.", nameof(request));
        if (!project.IsArchived)
        {
            throw new InvalidOperationException($"Project {project.Id} is not archived.");
        }

        var configurationIds = _configurationRepository.GetConfigurationsByProjectId(project.Id).Select(c => c.Id).ToList();
        _projectRepository.Delete(project.Id);
        foreach (var configurationId in configurationIds)
        {
            DeleteFolder(() => _storageLocationManager.GetProjectRootFolder(project.CustomerId, configurationId.ToString()));
        }

        Logger.Info("Archived project {0} deleted by {1}", project.Id, request.UserId);
        _ = _eventsPublisher.PublishArchivedProjectDeleted(new ArchivedProjectDeletedEvent { ProjectId = project.Id });
    }

    public void DeleteMigrationReport(DeleteMigrationReportRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (_archiveRepository.GetArchiveById(request.ArchiveId) == null)
        {
            throw new ArgumentException($"Archive {request.ArchiveId} was not found.", nameof(request));
        }

        _archiveRepository.DeleteArchive(request.ArchiveId);
        DeleteFolder(() => _storageLocationManager.GetArchivesFolder(request.ArchiveId));
        Logger.Info("Report of archive {0} deleted by {1}", request.ArchiveId, request.UserId);
    }

    public EnableCentralisedLoggingResponse EnableCentralisedLogging(EnableCentralisedLoggingRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return new EnableCentralisedLoggingResponse { CloudLoggingUrl = _customerRepository.GetById(request.CustomerId)?.CloudLoggingUrl };
    }

    /// <summary>
    /// No import of items from a source platform runs on this service.
    /// </summary>
    public ActionResult<ImportMigrationItemsState> CheckImportMigrationState(string configurationId) =>
        new() { Status = new Status(true), Value = ImportMigrationItemsState.None };

    public void CancelImportMigrationItems(string configurationId)
    {
    }

    public ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request) => throw NotWritten(nameof(ClearHistory));

    public ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request) => throw NotWritten(nameof(ClearCacheGoogleToken));

    public ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request) => throw NotWritten(nameof(ClearCacheOffice365Token));

    public ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request) => throw NotWritten(nameof(ClearCacheDropboxToken));

    public ActionResult<bool> ClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request) => throw NotWritten(nameof(ClearConnectionDropboxTokens));

    public ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request) => throw NotWritten(nameof(ClearCacheBoxToken));

    public ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request) => throw NotWritten(nameof(ClearGoogleDriveMappings));

    public ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request) => throw NotWritten(nameof(ClearGoogleVaultMappings));

    public ActionResult<List<string>> GetImapFolders(BaseToolsRequest request) => throw NotWritten(nameof(GetImapFolders));

    public ActionResult<ImportMigrationItemsState> RunImportMigrationItems(ImportMigrationItemsFromSourceRequest request) => throw NotWritten(nameof(RunImportMigrationItems));

    public ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto parameters) => throw NotWritten(nameof(RunPowerShellScript));

    public ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context, TimeSpan? timeout = default) => throw NotWritten(nameof(RunPowerShellFunction));

    public ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction request) => throw NotWritten(nameof(StartPowerShellFunction));

    public ActionResult<DeleteGoogleSpaceResult> DeleteGoogleSpaces(DeleteGoogleSpaceRequest googleSpaceRequest) => throw NotWritten(nameof(DeleteGoogleSpaces));

    private static NotSupportedException NotWritten(string tool) => new($"The tool {tool} is not written.");

    /// <summary>
    /// Deletes the folder and what it holds; a failure is logged, the deletion of the records
    /// stands.
    /// </summary>
    private static void DeleteFolder(Func<string> getFolder)
    {
        string folder = null;
        try
        {
            folder = getFolder();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to delete folder {0}", folder);
        }
    }
}
