/*
 * Handles controller requests about batch configurations: copying a configuration into a new
 * batch, building a batch's info for display, and exporting a configuration as JSON, as a zip that
 * also holds a users spreadsheet, or as the spreadsheet alone. A copy reads the source entry,
 * checks the name in its project, copies the entry in the repository, rewrites the stored JSON for
 * the new batch, copies attached files, and finally asks the migration service to create a
 * database. The download methods share GetConfiguration, which deserializes the stored JSON. Each
 * public method logs and audits any exception, then rethrows it unchanged.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Notification;
using ObbeNo.Domain.UsersExport;
using ObbeNo.Resources.Messages;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    using Models = ObbeNo.DataAccess.Models;
    using WebApiModels = DTO.Request;

    public class ConfigurationHelper : IConfigurationHelper
    {

        #region Private Fields

        private readonly ILogger<ConfigurationHelper> _logger;
        private readonly IConfigurationRepository _configRepo;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IGrpcClientsFactory _grpcClientsFactory;
        /// <summary>
        /// Built once in the constructor and shared by CopyProjectConfiguration and
        /// GetMigrationProcessState.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient _migrationServiceClient;
        private readonly IConfigurationFileRepository _configFileRepo;
        private readonly IUserManager _userManager;
        private readonly INotificationPublisher _notificationPublisher;
        private readonly IAuditManager _auditManager;
        private readonly IFeaturesConfiguration _featureConfiguration;
        private readonly RoleManager<IdentityRole<Guid>> _roleManager;

        #endregion

        #region Constructor

        public ConfigurationHelper(ILogger<ConfigurationHelper> logger, IConfigurationRepository configRepo, 
            IUserInfoProvider userInfoProvider, IGrpcClientsFactory grpcClientsFactory, IConfigurationFileRepository configFileRepo, 
            IUserManager userManager, INotificationPublisher notificationPublisher, IAuditManager auditManager, IFeaturesConfiguration featureConfiguration,
            RoleManager<IdentityRole<Guid>> roleManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configRepo = configRepo ?? throw new ArgumentNullException(nameof(configRepo));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            // Relies on the previous line having already rejected a null factory; moving this
            // above that check would turn a clear ArgumentNullException into a
            // NullReferenceException.
            _migrationServiceClient = _grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
            _configFileRepo = configFileRepo ?? throw new ArgumentNullException(nameof(configFileRepo));
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
            _auditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
            _featureConfiguration = featureConfiguration ?? throw new ArgumentNullException(nameof(featureConfiguration));
            _roleManager = roleManager ?? throw new ArgumentNullException(nameof(roleManager));
        }

        #endregion

        #region IConfigurationHelper implementation

        /// <summary>
        /// Returns the id of the new configuration. The order matters: the copy must exist before
        /// its JSON is rewritten, and database creation runs last, once the repository data and
        /// files are stored.
        /// </summary>
        public async Task<Guid> CopyProjectConfiguration(WebApiModels.CopyConfigurationRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                Models::ConfigurationEntry configEntry = _configRepo.GetById(request.ConfigurationId);

                if (configEntry == null)
                {
                    _logger.LogError($"Cannot find configuration {request.ConfigurationId}.");
                    throw new NotFoundException("Cannot find configuration.");
                }
                // Name uniqueness is checked only within the source configuration's project.
                if (NameAlreadyExists(configEntry.ProjectId, request.ConfigurationName))
                {
                    // The user-facing warning is published before the ConflictException, so the
                    // caller sees the notification even though the request fails.
                    _notificationPublisher.PublishUserWarningNotification(NotificationPriority.High, SN.NameAlreadyExists, new object[] { request.ConfigurationName }, null);
                    _logger.LogError($"Cannot copy the configuration - the configuration name {request.ConfigurationName} already exists.");
                    throw new ConflictException($"Batch name '{request.ConfigurationName}' already exists in the Project {configEntry.ProjectId}");
                }

                Guid copiedConfigurationGuid = _configRepo.CopyBatchConfiguration(request.ConfigurationId,
                                        request.ConfigurationName, request.CopyItems, request.Tags, _userInfoProvider.CurrentUser.UserId);

                // The copied entry is read back because its stored Configuration JSON is the input
                // for the rewrite below.
                Models::ConfigurationEntry newCreatedConfigEntry = _configRepo.GetById(copiedConfigurationGuid);
                if (newCreatedConfigEntry == null)
                {
                    throw new NotFoundException(nameof(newCreatedConfigEntry));
                }

                // The rewrite takes the source id, the new id and the new name, so the stored JSON
                // is tied to the new batch rather than the source.
                string migrationJson = ConfigurationUtils.CopyConfigurationForNewBatch(
                    newCreatedConfigEntry.Configuration, 
                    request.ConfigurationId,
                    copiedConfigurationGuid,
                    request.ConfigurationName);

                _configRepo.UpdateConfigurationData(copiedConfigurationGuid, migrationJson, _userInfoProvider.CurrentUser.UserId);

                // Files are read from the source entry's id and inserted under the new id.
                CopyConfigurationFilesToBatch(copiedConfigurationGuid, configEntry.Id);

                await _migrationServiceClient.CreateDatabase(copiedConfigurationGuid.ToString(), _userInfoProvider.CurrentUser.CustomerId.ToString(), false);

                return copiedConfigurationGuid;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _auditManager.AuditError(nameof(CopyProjectConfiguration), ex);
                throw;
            }
        }

        public async Task<BatchConfigurationInfoResponse> GetBatchConfigInfo(Guid id)
        {
            // Guards against an empty id before any repository or service call.
            ThrowIf.Argument.IsEmpty(id, nameof(id));

            try
            {
                Models::ProjectConnectionBatchWizardEntry projectConnectionBatchWizardEntry = _configRepo.GetProjectConnectionBatchWizardEntry(id);

                if (projectConnectionBatchWizardEntry == null)
                {
                    throw new NotFoundException();
                }

                // The state comes from the migration service, keyed by the id's string form.
                MigrationProcessState migrationState = await GetMigrationProcessState(id.ToString());
                // If no role with the SuperAdmin name exists, this is null and IsSuperAdmin below
                // is false rather than throwing.
                var roleSuperAdmin = await _roleManager.FindByNameAsync(UserRole.SuperAdmin.ToString());
                // Platform names come from casting the stored numeric ids to the export or import
                // platform enums. A value with no matching enum member prints as its number.
                // IsHosted is always false in this response.
                var BatchConfigurationInfo = new BatchConfigurationInfoResponse
                {
                    Id = id,
                    Name = projectConnectionBatchWizardEntry.BatchName,
                    ItemsBatchType = projectConnectionBatchWizardEntry.MigrationItemsBatchType,
                    ProjectId = projectConnectionBatchWizardEntry.ProjectId,
                    ProjectName = projectConnectionBatchWizardEntry.ProjectName,
                    SourceConnection = new ConnectionDto
                    {
                        Id = projectConnectionBatchWizardEntry.SourceConnectionId,
                        Domain = projectConnectionBatchWizardEntry.SourceDomain,
                        Name = projectConnectionBatchWizardEntry.SourceConnectionName,
                        PlatformId = projectConnectionBatchWizardEntry.SourcePlatform,
                        PlatformName = ((Migrate.Migration.Core.MigrationPlatformExport)projectConnectionBatchWizardEntry.SourcePlatform).ToString(),
                        TestStatus = projectConnectionBatchWizardEntry.SourceTestStatus
                    },
                    DestinationConnection = new ConnectionDto
                    {
                        Id = projectConnectionBatchWizardEntry.DestinationConnectionId,
                        Domain = projectConnectionBatchWizardEntry.DestinationDomain,
                        Name = projectConnectionBatchWizardEntry.DestinationConnectionName,
                        PlatformId = projectConnectionBatchWizardEntry.DestinationPlatform,
                        PlatformName = ((Migrate.Migration.Core.MigrationPlatformImport)projectConnectionBatchWizardEntry.DestinationPlatform).ToString(),
                        TestStatus = projectConnectionBatchWizardEntry.DestinationTestStatus
                    },
                    IsSuperAdmin = roleSuperAdmin is not null && _userInfoProvider.CurrentUser.RoleId == roleSuperAdmin.Id,
                    FeatureFailureItemsRetryEnabled = _featureConfiguration.FeatureFailureItemsRetryEnabled,
                    MigrationState = migrationState,
                    IsHosted = false
                };

                return BatchConfigurationInfo;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _auditManager.AuditError(nameof(GetBatchConfigInfo), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns plain JSON, or a zip when WithUsers is set. Either stream is positioned at 0 and
        /// left open for FileStreamResult to read.
        /// </summary>
        public FileStreamResult DownloadConfiguration(WebApiModels.DownloadConfigurationRequest request)
        {
            try
            {
                var (configuration, configName) = GetConfiguration(request.ConfigurationId);
                Stream configurationFile = GetConfigurationFile(configuration);  

                if (request.WithUsers)
                {
                    MemoryStream archiveStream = CreateUsersConfiguration(request.ConfigurationId, configuration, configName, configurationFile);

                    // The fallback to the id applies only when the name is null. A name "Batch1"
                    // gives "Batch1_with_users.zip".
                    return new FileStreamResult(archiveStream, "application/zip")
                    {
                        FileDownloadName = (configName ?? request.ConfigurationId.ToString()) + "_with_users.zip"
                    };

                }

                return new FileStreamResult(configurationFile, "application/json")
                {
                    FileDownloadName = (configName ?? request.ConfigurationId.ToString()) + ".json"
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _auditManager.AuditError(nameof(DownloadConfiguration), ex);
                throw;
            }
        }

        /// <summary>
        /// Exports only the users spreadsheet. A null, empty or whitespace name falls back to the
        /// id. A name "Sales" gives "projects_Sales_users.xlsx" before CleanFileName runs.
        /// </summary>
        public FileStreamResult DownloadMigrationItems(Guid configurationId)
        {
            try
            {
                var (configuration, configName) = GetConfiguration(configurationId);
                Stream archiveStream = _userManager.ExportToFile(configuration, configurationId);
                var safeName = string.IsNullOrWhiteSpace(configName) ? configurationId.ToString() : configName;

                string contentDisposition = StringUtil.CleanFileName("projects_" + safeName + "_users.xlsx");

                return new FileStreamResult(archiveStream, ExportFormat.ExcelMimeType)
                {
                    FileDownloadName = contentDisposition
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _auditManager.AuditError(nameof(DownloadMigrationItems), ex);
                throw;
            }
        }

        #endregion

        #region Private Methods

        private bool NameAlreadyExists(Guid projectId, string configName)
        {
            return _configRepo.CheckIfConfigurationNameExistsForProject(projectId, configName);
        }

        /// <summary>
        /// Throws NotFoundException for an unknown id; otherwise returns the deserialized
        /// configuration together with the entry's stored name, which may be null or empty.
        /// </summary>
        private (Migrate.Migration.Core.Configuration configuration, string configName) GetConfiguration(Guid configurationId)
        {
            Models::ConfigurationEntry configEntry = _configRepo.GetById(configurationId);

            if (configEntry == null)
            {
                throw new NotFoundException($"{nameof(GetConfiguration)} Cannot find configuration {configurationId}.");
            }

            Migrate.Migration.Core.Configuration config = ConfigurationUtils.DeserializeConfiguration(configEntry.Configuration, configurationId, true);

            var configName = configEntry.Name;

            return (config, configName);
        }

        /// <summary>
        /// Saves into a new MemoryStream and rewinds it; without the reset, a reader would start at
        /// the end and get no bytes.
        /// </summary>
        private Stream GetConfigurationFile(Migrate.Migration.Core.Configuration configuration)
        {
            var configStream = new MemoryStream();
            configuration.Save(configStream);
            configStream.Position = 0;
            return configStream;
        }

        /// <summary>
        /// Builds a two-entry zip in memory: the configuration file, then the users spreadsheet.
        /// configurationFile must be positioned at its start, as GetConfigurationFile leaves it.
        /// </summary>
        private MemoryStream CreateUsersConfiguration(Guid configurationId, Migrate.Migration.Core.Configuration config, string configName, Stream configurationFile)
        {
            var exportedConfigFile = _userManager.ExportToFile(config, configurationId);

            // An empty or null name falls back to the id before it is made safe for use in entry
            // names.
            var fileNameConfName = SafeFileUtils.EnsureSafeFileName(string.IsNullOrEmpty(configName) ? configurationId.ToString() : configName);

            var outputStream = new MemoryStream();

            using (var zip = new ZipOutputStream(outputStream))
            {
                // Without this, disposing the zip at the end of the using block would also close
                // outputStream, and the returned stream would be unusable.
                zip.IsStreamOwner = false;
                // Level 9 is the strongest compression SharpZipLib offers.
                zip.SetLevel(9);

                zip.PutNextEntry(new ZipEntry(GetZipName(fileNameConfName, config) ?? string.Empty));
                configurationFile.CopyTo(zip);

                // The second entry name reuses the safe name, e.g.
                // "Export_Users_Batch1_users.xlsx".
                zip.PutNextEntry(new ZipEntry("Export_Users_" +  fileNameConfName + "_users.xlsx"));
                // The export stream is rewound, since ExportToFile may return it positioned at its
                // end.
                exportedConfigFile.Seek(0, SeekOrigin.Begin);
                exportedConfigFile.CopyTo(zip);
            }

            // Rewound only after the using block, because the zip's closing data is written when
            // it is disposed.
            outputStream.Seek(0, SeekOrigin.Begin);
            return outputStream;
        }

        /// <summary>
        /// A configuration that has run (start time not equal to the epoch) gets a .json name
        /// stamped with day, abbreviated month, year, 12-hour time and AM/PM, formatted in the
        /// current culture. One that never ran gets a .migrate extension instead.
        /// </summary>
        private string GetZipName(string fileNameConfName, Migrate.Migration.Core.Configuration config)
        {
            if (config.LastMigrationStartTime != DateTimeUtility.EpochTime)
            {
                return $"Configuration_{fileNameConfName}_{config.LastMigrationStartTime.ToString($"ddMMMyyyy_hhmmtt")}.json";
            }
            else
            {
                return $"Configuration_{fileNameConfName}.migrate";
            }

        }

        /// <summary>
        /// Each file row is duplicated with the same Name and Data under the destination id. A
        /// source with no files inserts nothing.
        /// </summary>
        private void CopyConfigurationFilesToBatch(Guid destinationConfigurationId, Guid originConfigurationId)
        {
            var configirationFiles = _configFileRepo.GetConfigurationFiles(originConfigurationId);
            foreach (var file in configirationFiles)
            {
                var copyFile = new Models.ConfigurationFile()
                {
                    ConfigurationId = destinationConfigurationId,
                    Data = file.Data,
                    Name = file.Name
                };

                // Each insert is stamped with the current user's id.
                _configFileRepo.Insert(copyFile, _userInfoProvider.CurrentUser.UserId, true);
            }
        }

        /// <summary>
        /// Passes the id to the migration service client unchanged and returns its state.
        /// </summary>
        private async Task<MigrationProcessState> GetMigrationProcessState(string id)
        {
            return await _migrationServiceClient.GetMigrationProcessState(id);
        }

        #endregion

    }
}
