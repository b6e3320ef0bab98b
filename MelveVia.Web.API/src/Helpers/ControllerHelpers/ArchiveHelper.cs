/*
 * Serves the archive endpoints: listing the archived migration runs of a configuration, renaming
 * and deleting one, downloading its zipped results, and locating its newest JSON report and its
 * statistics. Data comes from the archive-statistics, migration-result and configuration
 * repositories, the storage location manager and the tools service. Label edits and deletions
 * publish a customer info notification naming the configuration. Most methods log any exception
 * and rethrow it as a BadRequestException with a fixed message key. DownloadReport rethrows the
 * original exception, and the report-info and statistics methods have no catch, so their
 * NotFoundExceptions reach the caller unchanged.
 */
using System.IO;
using System.Transactions;

using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Helpers.Services;
using MelveVia.Web.API.Settings;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using ObbeNo.Common.Notification;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Notification;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class ArchiveHelper : IArchiveHelper
{
    private readonly ILogger<ArchiveHelper> _logger;
    private readonly IConfigurationRepository _configRepo;
    private readonly INotificationPublisher _notificationPublisher;
    private readonly IToolsService _toolsService;
    private readonly IMigrationResultRepository _migrationResultRepo;
    private readonly IArchiveStatisticMigrationRepository _archiveStatisticMigrationRepository;
    private readonly IStatisticsHelper _statisticsHelper;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
    private readonly IOptions<ApiSettings> _apiSettings;

    public ArchiveHelper(
        ILogger<ArchiveHelper> logger,
        IConfigurationRepository configRepo,
        INotificationPublisher notificationPublisher,
        IToolsService toolsService,
        IMigrationResultRepository migrationResultRepo,
        IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository,
        IStatisticsHelper statisticsHelper,
        IStorageLocationManager storageLocationManager,
        IGrpcClientsFactory grpcClientsFactory,
        IOptions<ApiSettings> apiSettings)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configRepo = configRepo ?? throw new ArgumentNullException(nameof(configRepo));
        _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
        _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        _migrationResultRepo = migrationResultRepo ?? throw new ArgumentNullException(nameof(migrationResultRepo));
        _archiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
        _statisticsHelper = statisticsHelper ?? throw new ArgumentNullException(nameof(statisticsHelper));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _apiSettings = apiSettings ?? throw new ArgumentNullException(nameof(apiSettings));
        _primaryMigrationServiceClient = (grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory))).BuildPrimaryMigrationServiceClient(false);
    }

    #region Public Methods

    public List<ArchiveDto> GetArchiveItems(Guid configurationId)
    {
        ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));

        try
        {
            var archives = new List<ArchiveDto>();

            // A null result from the repository yields an empty list rather than an error.
            var archiveEntries = _archiveStatisticMigrationRepository.GetAll(configurationId);
            if (archiveEntries != null)
            {
                // The list is passed by ref because the builder replaces it with a sorted copy;
                // without ref the caller would keep the unsorted list.
                BuildArchivesResponse(archiveEntries, ref archives);
            }

            return archives;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            throw new BadRequestException("App.Error.SomethingWentWrongMigrationDetails");
        }
    }

    /// <summary>
    /// Returns true on success; every failure path ends in an exception rather than false.
    /// </summary>
    public bool EditLabel(EditArchiveLabelRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        try
        {
            var configuration = _configRepo.GetById(request.ConfigurationId);
            if (configuration == null)
            {
                // This is thrown inside the try, so the catch below turns it into a
                // BadRequestException like every other failure here.
                throw new NotFoundException();
            }

            string? oldLabel;
            var archive = _archiveStatisticMigrationRepository.GetArchiveById(request.ArchiveId);
            oldLabel = archive.EditableLabel;
            // A null or empty label is stored as an empty string. The notification receives the
            // configuration name, archive id, old label and new label, in that order.
            string? newLabel = string.IsNullOrEmpty(request.LabelValue) ? string.Empty : request.LabelValue;
            _archiveStatisticMigrationRepository.UpdateLabel(request.ArchiveId, newLabel);
            _notificationPublisher.PublishCustomerInfoNotification("EditedArchiveLabelTitle", "EditedArchiveLabelText", MetaType.NotSet, null, [configuration.Name, request.ArchiveId, oldLabel, newLabel]);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            throw new BadRequestException("App.Error.SomethingWentWrongMigrationDetails");
        }
    }

    public bool DeleteArchive(DeleteArchiveRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        try
        {
            // Removing the archive row and its migration report share one ambient transaction. If
            // either call throws, Complete is skipped, and disposing the scope rolls back whatever
            // work enlisted in it.
            using (TransactionScope transactionScope = new())
            {
                _archiveStatisticMigrationRepository.DeleteArchive(request.ArchiveId);
                _toolsService.DeleteMigrationReport(new DeleteMigrationReportRequest() {ArchiveId = request.ArchiveId});
                transactionScope.Complete();
            }
            // The configuration is read only after the transaction commits and is used only for
            // the notification text, so a missing configuration fails the call after the archive
            // is already deleted.
            var configuration = _configRepo.GetById(request.ConfigurationId);
            if (configuration == null)
            {
                throw new NotFoundException();
            }

            _notificationPublisher.PublishCustomerInfoNotification("DeleteArchiveTitle", "DeleteArchiveText", MetaType.NotSet, null, [configuration.Name]);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            throw new BadRequestException("App.Error.SomethingWentWrongMigrationDetails");
        }
    }

    public FileStreamResult DownloadReport(ArchiveRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        try
        {
            var archive = _archiveStatisticMigrationRepository.GetArchive(request.ConfigurationId, request.ArchiveId);
            if (archive == null)
            {
                throw new NotFoundException();
            }

            var resultLabel = archive.EditableLabel;
            var migrationResult = _migrationResultRepo.Get(request.ArchiveId);
            if (migrationResult != null)
            {
                // The download name starts from the result date as
                // year_month_day_-_hour_minute_second. When a label is set, _-_ and the label are
                // appended, and .zip is added last, so a label of Q1 gives the timestamp followed
                // by _-_Q1.zip.
                string localAbsolutePath = migrationResult.Date.ToString("yyyy_MM_dd_-_HH_mm_ss");

                if (!string.IsNullOrEmpty(resultLabel))
                {
                    localAbsolutePath += $"_-_{resultLabel}";
                }

                return new FileStreamResult(migrationResult.Results, "application/octet-stream") {FileDownloadName = localAbsolutePath + ".zip"};
            }

            _logger.LogError("Migration Result with specified Archive Id {ArchiveId} was not found", request.ArchiveId);
            throw new NotFoundException();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // Unlike the other methods, this rethrows the original exception with its stack
            // intact, NotFoundException included.
            throw;
        }
    }

    public GetArchiveReportInfoResponse GetArchiveReportInfo(GetArchiveReportInfoRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));

        var archiveFolderPath = _storageLocationManager.GetArchivesFolder(request.ArchiveId, false);

        // A missing folder and a folder with no .json file give distinct NotFound messages, and
        // neither is caught here.
        if (!Directory.Exists(archiveFolderPath))
        {
            throw new NotFoundException($"MigrationReport not found in archive with Id: {request.ArchiveId}");
        }

        // GetFiles with a search pattern looks only at the top level of the folder, not at
        // subfolders.
        var resultFiles = Directory.GetFiles(archiveFolderPath, "*.json");

        if (resultFiles.Length == 0)
        {
            throw new NotFoundException($"File with MigrationReport not found in archive with Id: {request.ArchiveId}");
        }

        // When several reports exist, the one with the latest UTC write time wins. Ties keep the
        // order GetFiles returned, because the LINQ sort is stable.
        var resultFile = resultFiles.Select(x => new FileInfo(x)).OrderByDescending(x => x.LastWriteTimeUtc).First();

        var result = new GetArchiveReportInfoResponse()
                     {
                         FileName = resultFile.Name,
                         FilePath = resultFile.FullName,
                         ConfigurationId = request.ConfigurationId,
                         ArchiveId = request.ArchiveId
                     };

        return result;
    }

    public GetArchivedStatisticsResponse GetArchivedStatistics(GetArchivedStatisticsRequest request)
    {
        // Only the existence of the archive is checked here; the statistics helper fetches the
        // statistics, with the request passed through.
        var archive = _archiveStatisticMigrationRepository.GetArchiveById(request.ArchiveId);
        if (archive == null)
        {
            throw new NotFoundException($"Archive with Id: {request.ArchiveId} not found");
        }

        (var totalMigrationStatisticsArchive, var migrationItemStatisticsArchive) = _statisticsHelper.GetStatisticsArchive(request.ArchiveId, request);

        var result = new GetArchivedStatisticsResponse();
        // The stored platform names are parsed back into the migration enums by exact,
        // case-sensitive name, and numeric strings also parse. An unknown name throws
        // ArgumentException, which is not caught here.
        result.SourcePlatform = (Migrate.Migration.Core.MigrationPlatformExport) Enum.Parse(typeof(Migrate.Migration.Core.MigrationPlatformExport), archive.SourcePlatform);
        result.DestinationPlatform = (Migrate.Migration.Core.MigrationPlatformImport) Enum.Parse(typeof(Migrate.Migration.Core.MigrationPlatformImport), archive.DestinationPlatform);

        result.TotalMigrationStatisticsArchive = totalMigrationStatisticsArchive;
        result.MigrationItemStatisticsArchive = migrationItemStatisticsArchive;

        return result;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Builds archives response using all categories
    /// </summary>
    /// <param name="archiveEntries">archive entries to take information</param>
    /// <param name="archives">archives object to build</param>
    private void BuildArchivesResponse(IList<ArchiveEntry> archiveEntries, ref List<ArchiveDto> archives)
    {
        // Each entry becomes one DTO. The text dates use the dd/MM/yyyy pattern, where / becomes
        // the current culture's date separator, and a run without a completed date leaves both
        // completed fields null.
        foreach (var entry in archiveEntries)
        {
            // SpecifyKind only labels the stored values as UTC without shifting them, so later
            // conversions treat them as UTC rather than as unspecified time.
            var archive = new ArchiveDto()
                          {
                              Id = entry.Id,
                              StartTime = entry.StartDate.ToString("dd/MM/yyyy"),
                              CompletedTime = entry.CompletedDate?.ToString("dd/MM/yyyy"),
                              StartDate = DateTime.SpecifyKind(entry.StartDate, DateTimeKind.Utc),
                              CompletedDate = entry.CompletedDate.HasValue ? DateTime.SpecifyKind(entry.CompletedDate.Value, DateTimeKind.Utc) : null,
                              Source = entry.SourcePlatform,
                              Destination = entry.DestinationPlatform,
                              EditableLabel = entry.EditableLabel
                          };
            archives.Add(archive);
        }

        // Entries are sorted newest first by start date. GetValueOrDefault would sort a missing
        // start date as DateTime.MinValue, placing it last, though every DTO built above sets one.
        archives = archives.OrderByDescending(o => o.StartDate.GetValueOrDefault()).ToList();
    }

    #endregion
}
