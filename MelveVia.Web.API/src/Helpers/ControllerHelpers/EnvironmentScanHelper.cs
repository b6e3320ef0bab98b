/*
 * Serves the environment scan endpoints of the web API: it starts and stops scans on the primary
 * migration service over gRPC, builds the scan status response, and lists and streams report files
 * from the customer's storage folders. Starting a scan turns the configuration's source platform
 * into a platform-specific options object and fills it from the request. It then checks the
 * license and only then sends the scan request. Reading scan data merges the configuration, the
 * stored scan entry, the live scanner state and the license flags into one
 * EnvironmentScanResponse; StartScan does not use it, but DownloadReport calls it to check the
 * scan state first. Report paths are resolved in the current customer's report and history folders
 * for the given configuration.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Attributes;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Box;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Exchange;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.FileSystem;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.HostedExchange;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Imap;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Pst;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Zimbra;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Settings;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ObbeNo.Common.User;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.License;
using ObbeNo.Domain.Platforms;
using ObbeNo.Domain.Utils;
using ObbeNo.Domain.UsersExport;
using ObbeNo.MigrationInterface;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// Helper class for handling environment scan related operations.
    /// </summary>
    public class EnvironmentScanHelper : IEnvironmentScanHelper
    {
        private readonly ILogger<EnvironmentScanHelper> _logger;
        private readonly IConfigurationProvider _configProvider;
        private readonly IConfigurationRepository _configRepo;
        private readonly ILicenseHelper _licenseHelper;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IGrpcClientsFactory _grpcClientsFactory;
        private readonly IPlatformConnectionRepository _connRepo;
        private readonly IConnectionConfigurationHelper _connConfigHelper;
        private readonly IUserManager _userManager;
        private readonly IEnvironmentScanRepository _envScanRepo;
        private readonly IStorageLocationManager _storageManager;
        private readonly IMigrationItemRepository _migrationItemRepo;
        /// <summary>
        /// Built once in the constructor from the gRPC factory and reused by every start, stop and
        /// state call this instance makes.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
        private readonly IOptions<ApiSettings> _apiSettings;


        public EnvironmentScanHelper(
            ILogger<EnvironmentScanHelper> logger,
            IConfigurationProvider configProvider,
            IConfigurationRepository configRepo,
            ILicenseHelper licenseHelper,
            IUserInfoProvider userInfoProvider,
            IGrpcClientsFactory grpcClientsFactory,
            IPlatformConnectionRepository connRepo,
            IConnectionConfigurationHelper connConfigHelper,
            IUserManager userManager,
            IEnvironmentScanRepository envScanRepo,
            IStorageLocationManager storageManager,
            IMigrationItemRepository migrationItemRepo,
            IOptions<ApiSettings> apiSettings)
        {
            // Each dependency is guarded, so a missing registration fails here at construction
            // rather than at the first request that needs it.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
            _configRepo = configRepo ?? throw new ArgumentNullException(nameof(configRepo));
            _licenseHelper = licenseHelper ?? throw new ArgumentNullException(nameof(licenseHelper));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            _connRepo = connRepo ?? throw new ArgumentNullException(nameof(connRepo));
            _connConfigHelper = connConfigHelper ?? throw new ArgumentNullException(nameof(connConfigHelper));
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _envScanRepo = envScanRepo ?? throw new ArgumentNullException(nameof(envScanRepo));
            _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
            _migrationItemRepo = migrationItemRepo ?? throw new ArgumentNullException(nameof(migrationItemRepo));
            _apiSettings = apiSettings ?? throw new ArgumentNullException(nameof(apiSettings));
            // Built after the factory guard above, so a null factory throws ArgumentNullException
            // before this call.
            _primaryMigrationServiceClient = _grpcClientsFactory.BuildPrimaryMigrationServiceClient();
        }

        /// <inheritdoc/>
        public async Task StartScan(StartEnvironmentScanRequest request)
        {
            // Null is rejected before the try block, so the argument exception reaches the caller
            // as it is and is not turned into a BadRequestException.
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                // The source platform comes from the stored configuration, not from the request,
                // so the options subclass always matches the configuration being scanned.
                Configuration config = _configProvider.GetConfiguration(request.ConfigurationId, false);

                MigrationPlatformExport migrationPlatformExport = config.MigrationPlatform;
                SourcePlatform sourcePlatform = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(migrationPlatformExport);

                // An unsupported platform throws BadRequestException here. The general handler
                // below then catches it and replaces it with one carrying RequestWasNotValid.
                BaseScanEnvironmentOptions baseScanEnvironmentOptions = GetOptionsBasedOnPlatform(sourcePlatform);
                // For a domain-level scan this also saves the date ranges to the configuration.
                // That happens before the license check, so the dates are saved even when no scan
                // is started.
                SetScanEnvironmentOptionsByRequest(ref baseScanEnvironmentOptions, request);

                // Without a license this returns quietly, and StartScan completes with no scan
                // sent and no error.
                await SetLicenseOptions(request.ConfigurationId, config, baseScanEnvironmentOptions);
            }
            catch (ServiceCommunicationException) { throw; }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while starting environment scan.");
                throw new BadRequestException(Constants.ErrorMessage.RequestWasNotValid);
            }
        }

        /// <inheritdoc/>
        public async Task StopScan(Guid configurationId)
        {
            // Guid.Empty is rejected up front. The service receives the id in its string form.
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

            try
            {
                await _primaryMigrationServiceClient.StopEnvironmentScan(configurationId.ToString());
            }
            catch (ServiceCommunicationException) { throw; }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while stoping the environment scan.");
                throw new BadRequestException(Constants.ErrorMessage.RequestWasNotValid);
            }
        }

        /// <inheritdoc/>
        public async Task<EnvironmentScanResponse> InitializeDomainLevelScan(InitDomainEnvironmentScanRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                // Reuses the domain scan configuration for the project and source connection if
                // one exists; otherwise it creates one.
                Guid configId = CreateOrGetScanConfiguration(request);
                // The private overload returns the merged status for the new or reused
                // configuration, so the client gets the same shape as GetScanData.
                return await GetScanData(configId);
            }
            catch (NotFoundException) { throw; }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while preparing scan data.");
                throw new BadRequestException(Constants.ErrorMessage.RequestWasNotValid);
            }

        }

        /// <summary>
        /// Retrieves the last history items from pereviuos scans.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        public EnvironmentScanHistoryResponse GetScanHistoryData(Guid configurationId)
        {
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

            try
            {
                // Returns an empty response, not an error, when the history folder is missing or
                // holds no matching report files.
                return GetHistoryResponse(configurationId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while getting environment scan configuration.");
                throw new BadRequestException(Constants.ErrorMessage.RequestWasNotValid);
            }
        }

        /// <inheritdoc/>
        public async Task<EnvironmentScanResponse> GetScanData(Guid configurationId, bool batchLevelScanInitialization)
        {
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(batchLevelScanInitialization, nameof(batchLevelScanInitialization));

            try
            {
                // The flag only chooses which log message is written on failure; the data returned
                // is the same either way.
                return await GetScanData(configurationId);
            }
            catch (Exception ex)
            {
                string message = batchLevelScanInitialization ? "Error occurred while getting migration data." :
                    "Error occurred while getting environment metadata.";

                _logger.LogError(ex, message);
                throw new BadRequestException(Constants.ErrorMessage.RequestWasNotValid);
            }

        }

        /// <summary>
        /// Determines whether any users are selected for the given configuration and scan type.
        /// </summary>
        /// <param name="configurationId">The unique identifier of the configuration (batch).</param>
        /// <param name="scanType">The type of scan to perform.</param>
        /// <returns>True if any users are selected; otherwise, false.</returns>
        public bool AreUsersSelected(Guid configurationId, EnvironmentScanType scanType)
        {
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(scanType, nameof(scanType));

            try
            {
                // For Selected_Entities, the result is true only if at least one item has Migrate
                // set. For any other scan type, any item at all is enough. For example, three
                // items all with Migrate false give false for Selected_Entities and true
                // otherwise. No items always gives false.
                return _migrationItemRepo.GetByConfigurationId(configurationId)
                    .Any(mi => scanType != EnvironmentScanType.Selected_Entities || mi.Migrate);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while verifying user selection.");
                throw new BadRequestException(Constants.ErrorMessage.RequestWasNotValid);
            }
        }

        /// <inheritdoc/>
        public async Task<FileStreamResult> DownloadReport(Guid configurationId, string? reportPath = null)
        {
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

            try
            {
                // Downloads are allowed only when the merged state is Completed or Stopped, so a
                // scan that is running or failed cannot hand out a half-written report.
                var scanData = await GetScanData(configurationId);

                if (scanData.State == EnvironmentScannerStatus.Completed || scanData.State == EnvironmentScannerStatus.Stopped)
                {
                    if (string.IsNullOrEmpty(reportPath))
                    {
                        // With no path given, the newest report in the current report folder is
                        // served. If there is none, the empty path makes GetReportStream throw
                        // FileNotFoundException.
                        string latestReport = GetLastReportFilePath(_storageManager.GetEnvironmentScanReportFolder(_userInfoProvider.CurrentUser.CustomerId, configurationId.ToString()));
                        return GetReportStream(latestReport);
                    }

                    Guid customerId = _userInfoProvider.CurrentUser.CustomerId;
                    // A given path must resolve inside either the current report folder or the
                    // history folder of the current customer and configuration; anything else is
                    // refused.
                    if (!IsPathInFolder(reportPath, _storageManager.GetEnvironmentScanReportFolder(customerId, configurationId.ToString()))
                        && !IsPathInFolder(reportPath, _storageManager.GetEnvironmentScanReportHistoryFolder(customerId, configurationId.ToString())))
                    {
                        throw new InvalidOperationException(Constants.ErrorMessage.RequestNotAllowed);
                    }

                    return GetReportStream(reportPath);
                }

                throw new InvalidOperationException(Constants.ErrorMessage.RequestNotAllowed);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                throw;
            }
        }

        /// <inheritdoc/>
        public Task<GetScanReportInfoResponse> GetScanReportInfo(GetScanReportInfoRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                // A blank ReportPath falls back to the newest report in the current folder. A
                // supplied path is used as it stands.
                var reportPath = string.IsNullOrWhiteSpace(request.ReportPath)
                    ? GetLastReportFilePath(_storageManager.GetEnvironmentScanReportFolder(_userInfoProvider.CurrentUser.CustomerId, request.ConfigurationId.ToString()))
                    : request.ReportPath;

                // This also covers the fallback finding no report: the empty path it returns fails
                // File.Exists, which gives NotFoundException.
                if (!File.Exists(reportPath))
                {
                    throw new NotFoundException(Constants.ErrorMessage.ItemNotFound);
                }

                FileInfo fileInfo = new(reportPath);

                var response = new GetScanReportInfoResponse
                {
                    ReportName = fileInfo.Name,
                    ReportPath = fileInfo.FullName,
                    ConfigurationId = request.ConfigurationId
                };

                // The work is synchronous; the completed task only fits the Task-returning
                // signature.
                return Task.FromResult(response);
            }
            catch (NotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, Constants.ErrorMessage.ValueIsNull);
                throw new BadRequestException(Constants.ErrorMessage.RequestWasNotValid);
            }
        }
        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <exception cref="BadRequestException">platform not supported</exception>
        private BaseScanEnvironmentOptions GetOptionsBasedOnPlatform(SourcePlatform platform)
             => platform switch
             {
                 SourcePlatform.FileSystem => new FileSystemScanEnvironmentOptions(),
                 SourcePlatform.GoogleWorkspace => new GoogleDriveScanEnvironmentOptions(),
                 SourcePlatform.Office365 => new SharePointScanEnvironmentOptions(),
                 SourcePlatform.OneDrive => new OneDriveScanEnvironmentOptions(),
                 SourcePlatform.Exchange => new ExchangeScanEnvironmentOptions(),
                 SourcePlatform.Box => new BoxScanEnvironmentOptions(),
                 SourcePlatform.Dropbox => new DropboxScanEnvironmentOptions(),
                 SourcePlatform.Imap => new ImapScanEnvironmentOptions(),
                 SourcePlatform.Zimbra => new ZimbraScanEnvironmentOptions(),
                 SourcePlatform.PST => new PstScanEnvironmentOptions(),
                 SourcePlatform.HostedExchange => new HostedExchangeScanEnvironmentOptions(),
                 _ => throw new BadRequestException(Constants.ErrorMessage.NotSupportedPlatform),
             };

        /// <summary>
        /// Sets the sdan environment options.
        /// </summary>
        /// <param name="baseScanEnvironmentOptions">The options.</param>
        /// <param name="startScanRequest">The start scan request.</param>
        private void SetScanEnvironmentOptionsByRequest(ref BaseScanEnvironmentOptions baseScanEnvironmentOptions, StartEnvironmentScanRequest startScanRequest)
        {
            // The shared fields are copied for every scan, whatever the platform.
            baseScanEnvironmentOptions.ScanType = startScanRequest.ScanType;
            baseScanEnvironmentOptions.MaxThreads = startScanRequest.MaxThreads;
            baseScanEnvironmentOptions.UseScanDataForEstimate = startScanRequest.UseScanDataForEstimate;
            baseScanEnvironmentOptions.ScanSourceOption = startScanRequest.ScanSourceOption;
            baseScanEnvironmentOptions.RetryFailedUsers = startScanRequest.RetryFailedUsers;
            baseScanEnvironmentOptions.ShowAdditionalInformation = startScanRequest.ShowAdditionalInformation;

            // A user-only scan never reports file permissions, whatever the request asks. File and
            // File_And_User keep the requested value. Any other value leaves the options default
            // untouched.
            switch (startScanRequest.ScanSourceOption)
            {
                case ScanSourceOption.User: baseScanEnvironmentOptions.ReportOnFilePermissions = false; break;
                case ScanSourceOption.File:
                case ScanSourceOption.File_And_User: baseScanEnvironmentOptions.ReportOnFilePermissions = startScanRequest.ReportOnFilePermissions; break;
            }

            baseScanEnvironmentOptions.DomainLevelScan = startScanRequest.DomainLevelScan;
            // Import, entity type and date range settings apply only to domain-level scans; for
            // other scans they stay at the defaults of the new options object.
            if (startScanRequest.DomainLevelScan)
            {
                baseScanEnvironmentOptions.ImportMigrationItems = startScanRequest.ImportMigrationItems;
                // Entity types are stored as their integer enum values.
                baseScanEnvironmentOptions.EntityTypesToScan = startScanRequest.EntityTypesToScan.Select(type => (int)type).ToList();
                baseScanEnvironmentOptions.EmailFromDateTime = startScanRequest.EmailFromDateTime;
                baseScanEnvironmentOptions.EmailToDateTime = startScanRequest.EmailToDateTime;
                baseScanEnvironmentOptions.FilesFromDateTime = startScanRequest.FilesFromDateTime;
                baseScanEnvironmentOptions.FilesToDateTime = startScanRequest.FilesToDateTime;

                // The four date bounds are keyed by the options property names and saved to the
                // configuration, so they persist beyond this one request.
                var properties = new Dictionary<string, object>
                {
                    [nameof(baseScanEnvironmentOptions.EmailFromDateTime)] = baseScanEnvironmentOptions.EmailFromDateTime,
                    [nameof(baseScanEnvironmentOptions.EmailToDateTime)] = baseScanEnvironmentOptions.EmailToDateTime,
                    [nameof(baseScanEnvironmentOptions.FilesFromDateTime)] = baseScanEnvironmentOptions.FilesFromDateTime,
                    [nameof(baseScanEnvironmentOptions.FilesToDateTime)] = baseScanEnvironmentOptions.FilesToDateTime
                };

                _configProvider.SaveProperties(properties, startScanRequest.ConfigurationId);
            }
        }

        /// <summary>
        /// Stars the scan.
        /// </summary>
        /// <param name="configurationId">The configuration identifier.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="options">The options.</param>
        private async Task SetLicenseOptions(Guid configurationId, Configuration configuration,
            BaseScanEnvironmentOptions options)
        {
            // The license is checked per project, so the project id is read from the
            // configuration's short info first.
            Guid projectId = _configRepo.GetShortInfo(configurationId).ProjectId;

            bool hasLicense = _licenseHelper.EnvironmentScanLicenseCheck(projectId, configurationId, out bool isTrial);

            if (!hasLicense)
            {
                // Only a debug entry is written and nothing is thrown, so the caller cannot tell
                // from the result that no scan was started.
                _logger.LogDebug(Constants.ErrorMessage.ProjectHasNoLicense);
                return;
            }

            // Trial status travels inside the options, so the scanner receives it together with
            // the other scan settings.
            options.IsTrial = isTrial;

            // Customer and user ids come from the current request's user; the export domain comes
            // from the stored configuration.
            EnvironmentScanRequest request = new()
            {
                Options = options,
                ConfigurationId = configurationId,
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
                UserId = _userInfoProvider.CurrentUser.UserId,
                ExportDomainName = configuration.ExportDomain,
            };

            await _primaryMigrationServiceClient.StartEnvironmentScan(request);
        }

        /// <summary>
        /// Builds the status response in a fixed order. Platform info and names come first, then
        /// the report type, which may end the call early. After that come item types, the stored
        /// report, the live scanner state and finally license flags. Defaults are set first, so an
        /// early return still gives a complete object in the NotStarted state.
        /// </summary>
        private async Task<EnvironmentScanResponse> GetScanData(Guid configId)
        {
            EnvironmentScanResponse response = new EnvironmentScanResponse
            {
                Options = new BaseScanEnvironmentOptions(),
                State = EnvironmentScannerStatus.NotStarted,
                FileReport = new FileReportDataBase(),
                MailReport = new EmailStats(),
                ReportType = EnvironmentScanReportType.Other,
                ConfigurationId = configId
            };

            Configuration config = _configProvider.GetConfiguration(configId, false);

            SetPlatformImportInformation(config, ref response, out SourcePlatform sourcePlatform, out DestinationPlatform destinationPlatform);

            ConfigShortInfoEntry connectionShortInfo = _configRepo.GetShortInfo(configId);
            response.ConfigurationName = connectionShortInfo.Name;
            response.ProjectId = connectionShortInfo.ProjectId;

            var usersSummary = _userManager.GetSummaryInfo(configId);
            // Formatted as selected over total, for example 3 selected of 10 users gives "3/10".
            response.ImportItemsSummary = $"{usersSummary.MigrateCount}/{usersSummary.TotalCount}";

            // Keeps only export types that support a Mail or Files column. The query is lazy and
            // runs inside GetItemTypes.
            var allowedTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(sourcePlatform, destinationPlatform)
                .Where(type => MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(type, MigrationItemColumnName.Mail)
                    || MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(type, MigrationItemColumnName.Files));
            SetResportType(ref response, sourcePlatform);

            // A source platform with no case in SetResportType leaves the type at Other. The
            // response then goes back with defaults and without item types, scan state or license
            // flags.
            if (response.ReportType == EnvironmentScanReportType.Other)
            {
                _logger.LogWarning(Constants.ErrorMessage.MigrationFromToIsNotAvaivableYet, sourcePlatform, destinationPlatform);
                return response;
            }

            // These flags come from the platform's ScanSourceOptions list. File_And_User counts as
            // neither, so only the plain File and User entries switch on the file and mail
            // columns.
            bool hasFileScanApplicableTypes = response.ScanSourceOptions.Contains(ScanSourceOption.File);
            bool hasUserScanApplicableTypes = response.ScanSourceOptions.Contains(ScanSourceOption.User);

            response.ItemTypes = GetItemTypes(allowedTypes, hasUserScanApplicableTypes, hasFileScanApplicableTypes);

            EnvironmentScanEntry scanReport = _envScanRepo.GetScanReport(configId, response.ReportType);

            // The service reports a single current scan state, which SetProgressAndStatistics
            // compares against this configuration.
            var status = await _primaryMigrationServiceClient.GetEnvironmentScanState();
            SetProgressAndStatistics(ref response, scanReport, status, sourcePlatform, configId);

            Guid projectId = connectionShortInfo.ProjectId;
            // The license is checked again here only to fill the response flags. It does not stop
            // the status from being returned.
            bool hasLicense = _licenseHelper.EnvironmentScanLicenseCheck(projectId, configId, out var isTrial);
            response.IsTrial = isTrial;
            response.HasLicense = hasLicense;

            return response;
        }

        private EnvironmentScanHistoryResponse GetHistoryResponse(Guid configurationId)
        {
            EnvironmentScanHistoryResponse response = new EnvironmentScanHistoryResponse();
            string reportHistoryPath = _storageManager
                .GetEnvironmentScanReportHistoryFolder(_userInfoProvider.CurrentUser.CustomerId, configurationId.ToString());

            // Takes the ten most recently created report files in the history folder.
            var reports = GetRecentFiles(10, reportHistoryPath);

            if (reports == null || !reports.Any())
            {
                return response;
            }

            var historyItems = new List<EnvironmentScanHistoryItemDto>();

            foreach (var report in reports)
            {
                if (report.Exists)
                {
                    historyItems.Add(new EnvironmentScanHistoryItemDto
                    {
                        Location = report.FullName,
                        Name = report.Name,
                        FileDate = report.CreationTimeUtc
                    });
                }
            }

            // The newest ten are selected first and then shown oldest first, ordered by UTC
            // creation time.
            response.PreviousItems = historyItems.OrderBy(x => x.FileDate).ToList();

            return response;
        }

        /// <summary>
        /// Returns an empty list for a folder that does not exist, so callers need no existence
        /// check of their own.
        /// </summary>
        private IEnumerable<FileInfo> GetRecentFiles(int takeAmount, string historyPath)
        {
            var dir = new DirectoryInfo(historyPath);

            if (!dir.Exists)
            {
                return new List<FileInfo>();
            }

            // Only files whose extension equals the report extension constant, with any '*'
            // removed, are kept. The comparison is case-sensitive.
            var reports = dir.EnumerateFiles()
                .OrderByDescending(file => file.CreationTime)
                .Where(f => f.Extension == Constants.MigrationReportFilesDefaults.ItemsReportExtension.Replace("*", string.Empty))
                .Take(takeAmount)
                .ToList();

            return reports;
        }

        /// <summary>
        /// Returns the newest report file in the folder by creation time, or an empty string when
        /// the folder is missing or holds no matching file.
        /// </summary>
        private string GetLastReportFilePath(string folderPath)
        {
            var dir = new DirectoryInfo(folderPath);

            if (!dir.Exists)
            {
                return string.Empty;
            }

            var lastReport = dir.EnumerateFiles().OrderByDescending(file => file.CreationTime)
                .FirstOrDefault(f => f.Extension == Constants.MigrationReportFilesDefaults.ItemsReportExtension.Replace("*", string.Empty));

            if (lastReport == null)
            {
                return string.Empty;
            }

            // Backslashes become forward slashes in the returned path.
            return lastReport.FullName.Replace('\\', '/');
        }

        private void SetPlatformImportInformation(Configuration config, ref EnvironmentScanResponse response, out SourcePlatform sourcePlatform, out DestinationPlatform destinationPlatform)
        {
            sourcePlatform = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(config.MigrationPlatform);
            destinationPlatform = PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(config.MigrationPlatformImport);
            response.SourcePlatformName = config.MigrationPlatform.ToString();
            response.DestinationPlatformName = config.MigrationPlatformImport.ToString();
            response.SourceDomain = config.ExportDomain;
            // The icon URL is null when the platform enum value has no PlatformIconAttribute.
            response.SourcePlatformIcon = config.MigrationPlatform.ReadEnumAttribute<PlatformIconAttribute>()?.IconUrl;
        }

        private void SetProgressAndStatistics(ref EnvironmentScanResponse response, EnvironmentScanEntry scanEntry, EnvironmentMigrationScanStatusModel status, SourcePlatform sourcePlatform, Guid configurationId)
        {
            // True only when the service reports a scan for a different, non-empty configuration
            // id.
            response.OtherScanInProgress = status != null && status.ConfigurationId != Guid.Empty && status.ConfigurationId != configurationId;
            response.State = EnvironmentScannerStatus.NotStarted;

            // A live state for this configuration wins; a null Status in it counts as NotStarted.
            if (status != null && status.ConfigurationId == configurationId)
            {
                response.State = status.Status ?? EnvironmentScannerStatus.NotStarted;
            }

            // With no live state, the last stored result is used: Completed and Stopped stay as
            // they are, and any other stored status becomes Error, because the scan is no longer
            // running. For example, a stored entry in any running state with no live scan shows as
            // Error.
            if (response.State == EnvironmentScannerStatus.NotStarted && scanEntry != null)
            {
                response.State = scanEntry.Status switch
                {
                    EnvironmentScannerStatus.Completed => EnvironmentScannerStatus.Completed,
                    EnvironmentScannerStatus.Stopped => EnvironmentScannerStatus.Stopped,
                    _ => EnvironmentScannerStatus.Error
                };
            }

            if (scanEntry != null)
            {
                if (!string.IsNullOrEmpty(scanEntry.Options))
                {
                    // Stored options are camelCase JSON. A JSON null keeps a fresh default options
                    // object, so Options is never null.
                    response.Options = JsonSerializer.Deserialize<BaseScanEnvironmentOptions>(scanEntry.Options, SystemTextJsonOptions.CamelCase) ?? new BaseScanEnvironmentOptions();
                }

                // A missing start time becomes default(DateTime).
                response.Start = scanEntry.Start ?? default(DateTime);
                response.End = scanEntry.End;
                response.ProgressState = scanEntry.ProgressState;
                response.ImportedItemsCount = scanEntry.ImportedItemsCount;
                response.ImportItemsCompletedOn = scanEntry.ImportItemsCompletedOn;
            }

            // Both reports are deserialized even without a stored entry; the null passed in then
            // is handled by the deserializers.
            response.FileReport = EnvironmentScanUtil.DeserializeFileScanReport(sourcePlatform, scanEntry?.FileReport);
            response.MailReport = EnvironmentScanUtil.DeserializeMailScanReport(scanEntry?.MailReport);
        }

        /// <summary>
        /// Sets the report type and the allowed scan sources for each platform. Only
        /// GoogleWorkspace and OneDrive allow user, file and combined scans, mail platforms allow
        /// only user scans, and the others allow only file scans. Platforms without a case leave
        /// both values as they were.
        /// </summary>
        private void SetResportType(ref EnvironmentScanResponse response, SourcePlatform sourcePlatform)
        {
            switch (sourcePlatform)
            {
                case SourcePlatform.FileSystem:
                    response.ReportType = EnvironmentScanReportType.FileSystem;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.File };
                    break;
                case SourcePlatform.Box:
                    response.ReportType = EnvironmentScanReportType.Box;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.File };
                    break;
                case SourcePlatform.GoogleWorkspace:
                    response.ReportType = EnvironmentScanReportType.GoogleWorkspace;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.File_And_User, ScanSourceOption.User, ScanSourceOption.File };
                    break;
                case SourcePlatform.Dropbox:
                    response.ReportType = EnvironmentScanReportType.Dropbox;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.File };
                    break;
                case SourcePlatform.Office365:
                    response.ReportType = EnvironmentScanReportType.Office365;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.File };
                    break;
                case SourcePlatform.OneDrive:
                    response.ReportType = EnvironmentScanReportType.OneDrive;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.File_And_User, ScanSourceOption.User, ScanSourceOption.File };
                    break;
                case SourcePlatform.Exchange:
                    response.ReportType = EnvironmentScanReportType.Exchange;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.User };
                    break;
                case SourcePlatform.Zimbra:
                    response.ReportType = EnvironmentScanReportType.Zimbra;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.User };
                    break;
                case SourcePlatform.Imap:
                    response.ReportType = EnvironmentScanReportType.Imap;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.User };
                    break;
                case SourcePlatform.PST:
                    response.ReportType = EnvironmentScanReportType.PST;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.User };
                    break;
                case SourcePlatform.HostedExchange:
                    response.ReportType = EnvironmentScanReportType.HostedExchange;
                    response.ScanSourceOptions = new List<ScanSourceOption> { ScanSourceOption.User };
                    break;
            }
        }

        private Guid CreateOrGetScanConfiguration(InitDomainEnvironmentScanRequest request)
        {
            // At most one domain scan configuration is looked up per project and source
            // connection, and it is returned at once when found.
            Guid? scanConfigId = _configRepo.GetDomainScanConfigurationId(request.ProjectId, request.SourceConnectionId);

            if (scanConfigId != null)
            {
                return scanConfigId.GetValueOrDefault();
            }

            // Both connections must exist before anything is created. Otherwise a
            // NotFoundException carrying the missing id is thrown.
            PlatformConnectionEntry sourceConnection = _connRepo.GetById(request.SourceConnectionId) ??
                throw new NotFoundException($"Source connection (ID: {request.SourceConnectionId}) {Constants.ErrorMessage.NotFoundInTheDB}");

            PlatformConnectionEntry destConnection = _connRepo.GetById(request.DestinationConnectionId) ??
                throw new NotFoundException($"Destination connection (ID: {request.DestinationConnectionId}) {Constants.ErrorMessage.NotFoundInTheDB}");

            Configuration configuration = new()
            {
                MigrationPhase = MigrationPhase.Foundation,
            };

            // The new id is also used as the configuration's name and as ApplicationName in the
            // request context.
            Guid configId = Guid.NewGuid();

            IUserContext user = _userInfoProvider.CurrentUser.UserContext;

            BaseServiceRequest baseRequest = new()
            {
                ApplicationName = configId.ToString(),
                UserAgent = user.UserAgent,
                IpAddress = user.IpAddress,
                CustomerId = user.CustomerId,
                UserId = user.UserId,
                SessionId = user.SessionId
            };

            // the method below takes from request context the following info CustomerId, UserId. If app begins runs out of permissions to save migration connectors, check if the values are set
            configuration = _connConfigHelper.MergeConnectionsToConfiguration(sourceConnection.Id, destConnection.Id, baseRequest.CustomerId, configId);

            ConfigurationEntry configEntry = new()
            {
                Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configId),
                Id = configId,
                Description = string.Empty,
                Name = configId.ToString(),
                ProjectId = request.ProjectId,
                SourceConnectionId = sourceConnection?.Id,
                DestinationConnectionId = destConnection?.Id,
                Status = Constants.ConfigurationDefaultStatus,
                MigrationItemsBatchType = MigrationItemsBatchType.Multiple,
                MigrationPhase = MigrationPhase.Foundation
            };

            // The repository returns the id it stores or finds, which becomes the result.
            // GetValueOrDefault turns a null into Guid.Empty.
            scanConfigId = _configRepo.GetOrCreateDomainScanConfig(configEntry, _userInfoProvider.CurrentUser.UserId);
            _connConfigHelper.MergeConnectionFiles(sourceConnection.Id, destConnection.Id, configId);

            return scanConfigId.GetValueOrDefault();
        }

        /// <summary>
        /// Builds one entry per allowed type with two flags. Mail is set only if user scans apply
        /// and the type supports the Mail column; files are set only if file scans apply and the
        /// type supports the Files column. On a user-only platform such as Exchange, files is
        /// always false.
        /// </summary>
        private List<EntityTypeToScanDto> GetItemTypes(IEnumerable<UserType> itemTypesToMigrate, bool isUserScanApplicable, bool isFileScanApplicable)
        {
            var response = new List<EntityTypeToScanDto>();
            itemTypesToMigrate.ToList().ForEach(userType =>
            {
                bool email = isUserScanApplicable && MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(userType, MigrationItemColumnName.Mail);
                bool files = isFileScanApplicable && MigrationItemPropertiesConfiguration.IsExportTypeSupportColumn(userType, MigrationItemColumnName.Files);
                response.Add(new EntityTypeToScanDto(userType, email, files));
            });

            return response;
        }

        private static bool IsPathInFolder(string path, string folder)
        {
            // Both paths are made absolute, which resolves ".." segments. The folder then gets
            // exactly one trailing separator, so a folder "reports" does not match a path inside
            // "reports2". The comparison ignores case.
            string root = Path.GetFullPath(folder).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private FileStreamResult GetReportStream(string? reportPath)
        {
            if (!string.IsNullOrEmpty(reportPath))
            {
                var file = new FileInfo(reportPath);

                if (file.Exists)
                {
                    // The stream is opened read-only and passed to the result. ASP.NET Core
                    // disposes it after writing the response.
                    var stream = new FileStream(reportPath, FileMode.Open, FileAccess.Read);

                    return new FileStreamResult(stream, Constants.MimeTypeNames.TextPlain)
                    {
                        FileDownloadName = file.Name
                    };
                }

                // Both a missing file and an empty path give the same FileNotFoundException with
                // the RequestNotAllowed message.
                throw new FileNotFoundException(Constants.ErrorMessage.RequestNotAllowed);
            }

            throw new FileNotFoundException(Constants.ErrorMessage.RequestNotAllowed);
        }
    }
}
