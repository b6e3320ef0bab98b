/*
 * Serves and saves a migration configuration's batch settings: general, general advanced, and
 * per-platform source and destination advanced settings. A read loads the stored Configuration and
 * makes sure it has a domain-replacement entry. It then builds settings DTOs for that
 * configuration and for a fresh Configuration, and has the metadata resolver pair each section
 * with its defaults. A save takes the client's JsonElement payload, deserializes it into the DTO
 * and domain types chosen from the configuration's stored source or destination platform, and
 * passes it on for processing. Reflection helpers reject values for hidden settings, keep stored
 * values the client left null or blank, null out hidden properties, fill defaults and register
 * file paths. Hidden settings come from common-folder resources, plus MaxCpu when the customer has
 * no successfully tested Exchange connection.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.HiddenConfigSettings;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.Enums;
using ObbeNo.Common.User;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.ZenroVoApi.Attributes;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.ConfigurationModels;
using ObbeNo.Domain.ConfigurationModels.Domain;
using ObbeNo.Domain.Notification;
using ObbeNo.Domain.Validation;
using System.Reflection;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Web.API.Helpers.ConfigSettings;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Resources;
using ObbeNo.Domain.Resources.ResourcesFolter;
using System.Text.Json;
using DataAccess = ObbeNo.DataAccess.Models;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    public partial class BatchConfigSettingsHelper : IBatchConfigSettingsHelper
    {
        /// <summary>
        /// Every dependency is injected and required. The platform connection repository and user
        /// info provider feed the Exchange-connection check that decides whether MaxCpu is hidden.
        /// </summary>
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IMappingService _mappingService;
        private readonly IFeaturesConfiguration _featuresConfiguration;
        private readonly IResourcesManager _resourcesManager;
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly ILogger<BatchConfigSettingsHelper> _logger;
        private readonly IConfigurationFilesManager _configurationFileManager;
        private readonly ISettingsMetadataResolver _settingsMetadataResolver;
        private readonly IModelValidationService _validationService;
        private readonly INotificationPublisher _notificationPublisher;
        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        private readonly IUserInfoProvider _userInfoProvider;

        public BatchConfigSettingsHelper(
            IConfigurationRepository configurationRepository,
            IConfigurationProvider configurationProvider,
            IMappingService mappingService,
            IFeaturesConfiguration featuresConfiguration,
            IResourcesManager resourcesManager,
            IStorageLocationManager storageLocationManager,
            ILogger<BatchConfigSettingsHelper> logger,
            IConfigurationFilesManager configurationFileManager,
            ISettingsMetadataResolver settingsMetadataResolver,
            IModelValidationService validationService,
            INotificationPublisher notificationPublisher,
            IPlatformConnectionRepository platformConnectionRepository,
            IUserInfoProvider userInfoProvider)
        {
            // A null dependency fails construction at once with ArgumentNullException naming that
            // parameter, rather than failing later on first use.
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
            _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
            _resourcesManager = resourcesManager ?? throw new ArgumentNullException(nameof(resourcesManager));
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configurationFileManager = configurationFileManager ?? throw new ArgumentNullException(nameof(configurationFileManager));
            _settingsMetadataResolver = settingsMetadataResolver ?? throw new ArgumentNullException(nameof(settingsMetadataResolver));
            _validationService = validationService ?? throw new ArgumentNullException(nameof(validationService));
            _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
            _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        }

        /// <summary>
        /// Pairs each of the four sections of the current settings with the same section of the
        /// defaults, tagged with its SettingsType. The resolver can then report values alongside
        /// their defaults for the given platform pair. Both DTOs must be non-null, since each
        /// section is read without a check.
        /// </summary>
        private BatchConfigSettingsWithMetadataDto MapWithMetadataBatchSettings(
            BatchConfigSettingsDto configSettings,
            BatchConfigSettingsDto defaultConfigSettings,
            MigrationPlatformExport source,
            MigrationPlatformImport destination)
        {
            return new BatchConfigSettingsWithMetadataDto
            {
                GeneralMetadata = _settingsMetadataResolver.GenerateSettings(configSettings.General, defaultConfigSettings.General, SettingsType.General, source, destination),
                GeneralAdvMetadata = _settingsMetadataResolver.GenerateSettings(configSettings.GeneralAdvanced, defaultConfigSettings.GeneralAdvanced, SettingsType.GeneralAdvanced, source, destination),
                SourceAdvMetadata = _settingsMetadataResolver.GenerateSettings(configSettings.SourceAdvanced, defaultConfigSettings.SourceAdvanced, SettingsType.Source, source, destination),
                DestinationAdvMetadata = _settingsMetadataResolver.GenerateSettings(configSettings.DestinationAdvanced, defaultConfigSettings.DestinationAdvanced, SettingsType.Destination, source, destination),
            };
        }

        /// <summary>
        /// Collects the settings to hide for a platform pair, limited to the model names in
        /// filtredResourceNames. The filter names models such as "GeneralAdvanced" or a DTO type
        /// name.
        /// </summary>
        private List<HiddenConfigSetting> GetAllHiddenPlatformsSettings(MigrationPlatformExport source, MigrationPlatformImport destination, IList<string> filtredResourceNames)
        {
            // Hidden-setting resources are read from the common application folder, not from a
            // per-user location.
            var folderContext = new FolderContext(StorageLocation.Common, _storageLocationManager.GetCommonApplicationFolder());

            // ToList copies the resource result into a mutable list, so the extra MaxCpu entry
            // below can be appended to it.
            var hiddenSettings = _resourcesManager.GetHiddenConfigSettings(folderContext, source, destination, filtredResourceNames).ToList();
            // MaxCpu is added only when the filter contains exactly "GeneralAdvanced" and the
            // customer lacks a working Exchange connection. For example, a filter of
            // ["GeneralAdvanced"] with no Exchange connection returns the resource entries plus
            // one MaxCpu entry. A filter of ["GeneralAdvancedSettingsDto"] gets no MaxCpu entry.
            if (filtredResourceNames.Contains(nameof(BatchConfigSettingsDto.GeneralAdvanced)) && !CheckIfUserHaveExchange())
            {
                hiddenSettings.Add(new HiddenConfigSetting
                {
                    Source = source,
                    Destination = destination,
                    ModelName = nameof(BatchConfigSettingsDto.GeneralAdvanced),
                    PropertyName = nameof(GeneralMigrationAdvanced.MaxCpu)
                });
            }
            return hiddenSettings;
        }

        /// <summary>
        /// Returns true only when the current user's customer has an Exchange connection and the
        /// first such connection found has TestStatus Success. If that first one failed, a later
        /// successful Exchange connection is not considered.
        /// </summary>
        private bool CheckIfUserHaveExchange()
        {
            try
            {
                // Resolving the current user and querying connections may throw; the catch below
                // turns any failure into false.
                var customerId = _userInfoProvider.CurrentUser.CustomerId;
                var customerExchange = _platformConnectionRepository.GetByCustomerId(customerId).FirstOrDefault(x => x.ConnectionType == PlatformConnectionType.Exchange);

                if (customerExchange != null && customerExchange.TestStatus == PlatformConnectionStatus.Success)
                {
                    return true;
                }
            }
            catch (Exception exc)
            {
                // The error is logged and swallowed, so a failed lookup counts as "no Exchange",
                // which hides MaxCpu.
                _logger.LogError(exc, "Error while checking if user have Exchange connection");
            }
            return false;
        }

        /// <summary>
        /// Entry point for the save endpoints, whose payload arrives typed as object. Only a
        /// JsonElement is accepted, and it is deserialized into TDto before the typed processing
        /// runs. Any other payload type, or JSON that deserializes to null (for example the literal
        /// null), raises BadRequestException with the same generic message.
        /// </summary>
        private void ProcessGeneralSettings<TDto, TDomain>(object dto, Guid configurationId, SettingsType settingsType, IReadOnlyCollection<string>? resetSecretProperties) where TDto : class where TDomain : class
        {
            TDto typedDto;

            var jsonExceptionMessage = "Invalid settings payload.";
            // This is result from frontend
            if (dto is JsonElement job)
            {
                // Camel-case property names and enum handling match how the frontend serializes
                // the settings. A JSON shape that cannot be converted throws JsonException here,
                // not BadRequestException.
                var deserializedDto = job.Deserialize<TDto>(SystemTextJsonOptions.CamelCaseWithEnums);
                typedDto = deserializedDto ?? throw new BadRequestException(jsonExceptionMessage);
            }
            else
            {
                throw new BadRequestException(jsonExceptionMessage);
            }
            // Hands the typed DTO on with the same configuration id, settings type and reset list.
            ProcessGeneralSettings<TDto, TDomain>(typedDto, configurationId, settingsType, resetSecretProperties);
        }

        /// <summary>
        /// Runs model validation on the domain object and, when it fails, throws one
        /// BadRequestException whose message is a JSON object of property name to error messages.
        /// </summary>
        private void ValidateModel<TDomain>(TDomain domain) where TDomain : class
        {
            var validateResult = _validationService.Validate(domain);
            if (!validateResult.IsValid)
            {
                var validationErrors = new Dictionary<string, List<string>>();

                // Groups errors per property while keeping their order. For example, errors
                // (Port,"required"), (Port,"range"), (Host,"invalid") serialize to
                // {"Port":["required","range"],"Host":["invalid"]}.
                foreach (ValidationError error in validateResult.ValidationErrors)
                {
                    if (!validationErrors.TryGetValue(error.PropertyName, out var errors))
                    {
                        errors = new List<string>();
                        validationErrors.Add(error.PropertyName, errors);
                    }
                    errors.Add(error.ErrorMessage);
                }

                var serializedErrors = JsonSerializer.Serialize(validationErrors);
                throw new BadRequestException(serializedErrors);
            }
        }

        /// <summary>
        /// Rejects a request that sets any property the current platform pair hides. A hidden
        /// property that is null in the request is allowed, so clients may send the full shape with
        /// hidden fields left empty.
        /// </summary>
        private void ValidateRequest<TDto>(TDto dto, MigrationPlatformExport source, MigrationPlatformImport destination)
            where TDto : class
        {
            // A null dto fails here with ArgumentNullException before any hidden-setting lookup.
            var properties = dto?.GetType().GetProperties() ?? throw new ArgumentNullException(nameof(dto));

            // The hidden-setting filter is the runtime type name of the DTO, for example
            // "GeneralAdvancedSettingsDto". The names are a deferred query, so the Contains below
            // re-runs it.
            var hiddenPropertyNames = GetAllHiddenPlatformsSettings(source, destination, new List<string> { dto.GetType().Name })
                .Select(hiddenSetting => hiddenSetting.PropertyName);

            var invalidProps = properties
                .Where(propertyInfo => hiddenPropertyNames.Contains(propertyInfo.Name) && propertyInfo.GetValue(dto) != null)
                .Select(propertyInfo => propertyInfo.Name)
                .ToList();

            // All offending names are reported together, comma-separated, so the client sees every
            // disabled field in one error.
            if (invalidProps.Any())
            {
                throw new BadRequestException("Some property was sent from client and is not enabled: " + string.Join(", ", invalidProps));
            }
        }

        /// <summary>
        /// Merges an incoming DTO with the stored one in place, so fields the client omits are not
        /// wiped. Null properties take the existing value. Properties marked WriteOnlySecret that
        /// are null or whitespace also take the existing value, because the frontend never receives
        /// secrets and sends them back empty. A secret named in resetFields (case-insensitive) is
        /// set to an empty string instead, which is the only way to clear it.
        /// </summary>
        private void CleanupWriteOnlySecretProperties<TDto>(TDto request, TDto existingFields, IReadOnlyCollection<string>? resetFields)
            where TDto : class
        {
            var properties = request?.GetType().GetProperties() ?? throw new ArgumentNullException(nameof(request));

            foreach (var propertyInfo in properties)
            {
                var isSecretProp = propertyInfo.GetCustomAttribute<WriteOnlySecretAttribute>() != null;
                // The reset check comes first and skips the merge. For example, with resetFields
                // ["password"], a secret Password property becomes "" even if the stored value is
                // "abc".
                if (isSecretProp && resetFields != null && resetFields.Contains(propertyInfo.Name, StringComparer.OrdinalIgnoreCase))
                {
                    propertyInfo.SetValue(request, string.Empty);
                    continue;
                }
                var sentValue = propertyInfo.GetValue(request);
                // A secret sent as "  " counts as empty and keeps the stored value, while a
                // non-secret string sent as "" is kept as "" because only null triggers the merge
                // for non-secrets.
                var isEmptySecretValue = isSecretProp && string.IsNullOrWhiteSpace(sentValue as string);
                // Fill only null properties
                if (sentValue == null || isEmptySecretValue)
                {
                    // Logic that will keep values that we dont have in frontend, and frontend will just remove
                    var existingValue = propertyInfo.GetValue(existingFields);
                    // existingFields must be of a type that has the same properties as the
                    // request; GetValue on an object of another type throws.
                    propertyInfo.SetValue(request, existingValue);
                }
            }
        }

        /// <summary>
        /// Registers each file path held in the model with the configuration file manager. Only
        /// properties carrying a FileAttribute not flagged IgnoreProcessingInUpdateAdvSettings take
        /// part.
        /// </summary>
        private void SaveAllFilesPaths<T>(T generalModel, SettingsType settingsType) where T : class
        {
            List<PropertyInfo> props = generalModel.GetType().GetProperties().Where(p => GetAttributes<T, FileAttribute>(p).Any(attr => !attr.IgnoreProcessingInUpdateAdvSettings)).ToList();

            foreach (var propertyInfo in props)
            {
                // The property must also carry a FileAttribute for this settingsType. Otherwise
                // the save stops with InvalidOperationException, since there is no file name to
                // register under.
                var fileAttribute = GetOptionsFileAttributes<T>(propertyInfo, settingsType)
                    ?? throw new InvalidOperationException("Missing file attribute for property " + propertyInfo.Name);

                var filePath = propertyInfo.GetValue(generalModel);
                // A null path is skipped; any other value is passed as its ToString text, under
                // the attribute's Name.
                if (filePath != null)
                {
                    _configurationFileManager.UpdateConfigurationFile(filePath.ToString() ?? string.Empty, fileAttribute.Name, false);
                }
            }
        }

        /// <summary>
        /// Returns every attribute of type TAttribute on the property, inherited ones included, as
        /// a list that is empty when there are none.
        /// </summary>
        internal static IList<TAttribute> GetAttributes<T, TAttribute>(PropertyInfo prop) where T : class
        {
            return prop.GetCustomAttributes(typeof(TAttribute)).Cast<TAttribute>().ToList();
        }

        /// <summary>
        /// Picks the first FileAttribute whose SettingsType matches, so one property can hold
        /// different file attributes per settings section. Returns null when none matches.
        /// </summary>
        internal static FileAttribute? GetOptionsFileAttributes<T>(PropertyInfo prop, SettingsType settingsType) where T : class
        {
            return prop.GetCustomAttributes(typeof(FileAttribute))
                .Cast<FileAttribute>()
                .FirstOrDefault(attr => attr.SettingsType == settingsType);
        }

        /// <summary>
        /// Sets each hidden property of obj to null so hidden values are not kept. Names are
        /// matched exactly and case-sensitively. A hidden setting naming a property the object
        /// lacks is logged as a warning and skipped, not thrown.
        /// </summary>
        private void ResetHiddenSettings(object obj, IEnumerable<HiddenConfigSetting> hiddenSettings)
        {
            var config = obj.GetType().GetProperties();

            foreach (var setting in hiddenSettings)
            {
                var prop = config.FirstOrDefault(x => x.Name == setting.PropertyName);
                if (prop == default)
                {
                    _logger.LogWarning("Hidden setting " + setting.PropertyName + " in " + obj.GetType().Name + " is not supported");
                    continue;
                }

                prop.SetValue(obj, null);
            }
        }

        /// <summary>
        /// Reads the TDomain section of a stored configuration and maps it into the TDto shape the
        /// API exposes.
        /// </summary>
        private TDto GetSettings<TDomain, TDto>(Configuration configuration) where TDomain : class where TDto : class
        {
            TDomain result = _configurationProvider.GetConfiguration<TDomain>(configuration);

            return _mappingService.Map<TDomain, TDto>(result);
        }

        /// <summary>
        /// Ensures that all null properties of the request are filled with default values using reflection.
        /// </summary>
        /// <param name="request">The object whose null properties need to be filled with default values.</param>
        private static void AssignMissingValues(object request)
        {
            // Get all properties of the object
            var properties = request.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Only public, writable instance properties that are currently null are touched;
            // read-only properties and ones already set are left alone.
            foreach (var propertyInfo in properties)
            {
                // Check if the property is writable and has no value
                if (propertyInfo.CanWrite && propertyInfo.GetValue(request) == null)
                {
                    // Get the appropriate default value for the property type
                    var defaultValue = SettingsMetadataResolver.GetTypeDefault(propertyInfo.PropertyType);

                    // Types for which the resolver returns no default keep their null.
                    if (defaultValue != null)
                    {
                        // Set the default value for the property
                        propertyInfo.SetValue(request, defaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure the configuration has at least one domain replacement. A null list is first
        /// replaced by an empty one in memory. When the list is empty, the first item is
        /// auto-filled and only the DomainReplacements property is persisted. A non-empty list is
        /// left as it is and nothing is saved.
        /// </summary>
        private void HandleGeneralSettings(Configuration configuration, Guid configurationId)
        {
            if (configuration.DomainReplacements == null)
            {
                configuration.DomainReplacements = new List<NameValueStringPair>();
            }

            if (configuration.DomainReplacements.Count == 0)
            {
                ConfigurationUtils.AutoFillFirstDomainReplacementItem(configuration);
                _configurationProvider.SaveProperty(configuration.DomainReplacements, nameof(Configuration.DomainReplacements), configurationId);
            }
        }

        /// <summary>
        /// Loads a configuration by id, with false passed as the second argument, and turns a
        /// missing configuration into NotFoundException.
        /// </summary>
        private Configuration GetConfigurationOrThrow(Guid configurationId)
        {
            return _configurationProvider.GetConfiguration(configurationId, false) ?? throw new NotFoundException(CreateConfigurationNotFoundMessage(configurationId));
        }

        /// <summary>
        /// Same lookup as GetConfigurationOrThrow but also returns the stored name. Missing data
        /// and data without a Configuration are both reported as not found.
        /// </summary>
        private (Configuration Configuration, string? Name) GetConfigurationDataOrThrow(Guid configurationId)
        {
            var configurationData = _configurationProvider.GetConfigurationData(configurationId, false);
            if (configurationData == null || configurationData.Configuration == null)
            {
                throw new NotFoundException(CreateConfigurationNotFoundMessage(configurationId));
            }
            return (configurationData.Configuration, configurationData.Name);
        }

        private static string CreateConfigurationNotFoundMessage(Guid configurationId) => $"Configuration with id {configurationId} not found.";

        /// <summary>
        /// Builds the settings screen for one configuration: current values plus defaults and
        /// metadata for its wizard's source and destination platforms.
        /// </summary>
        public GetBatchConfigSettingsResponse GetBatchConfigSettings(GetBatchConfigSettingsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            var configuration = GetConfigurationOrThrow(request.ConfigurationId);
            // The platforms come from the batch wizard entry, not from the configuration itself;
            // its platform values are cast to the export and import enums.
            var wizardEntry = _configurationRepository.GetProjectConnectionBatchWizardEntry(request.ConfigurationId);

            // Runs before the settings are built, so the response already includes an auto-filled
            // domain replacement, and that replacement is also saved as a side effect of this
            // read.
            HandleGeneralSettings(configuration, request.ConfigurationId);

            var source = (MigrationPlatformExport)wizardEntry.SourcePlatform;
            var destination = (MigrationPlatformImport)wizardEntry.DestinationPlatform;
            var config = GetSettings(configuration, source, destination);
            // A newly constructed Configuration supplies the default values, giving the resolver a
            // baseline to compare each current value against.
            var defaultConfigSettings = GetSettings(new Configuration(), source, destination);
            var result = MapWithMetadataBatchSettings(config, defaultConfigSettings, source, destination);

            return new GetBatchConfigSettingsResponse
            {
                Settings = result
            };
        }

        /// <summary>
        /// Saves the general section from the client's JSON payload, with no secret-reset list.
        /// </summary>
        public void SaveGeneralSettings(SaveGeneralSettingsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            ProcessGeneralSettings
                <GeneralSettingsDto,
                    ObbeNo.Domain.ConfigurationModels.Domain.BatchGeneralMigration>(request.GeneralSettings, request.ConfigurationId, SettingsType.General, null);
        }

        /// <summary>
        /// Saves the general advanced section; the client's ResetSecrets list is passed through so
        /// write-only secrets can be cleared on request.
        /// </summary>
        public void SaveGeneralAdvancedSettings(SaveGeneralAdvancedSettingsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            ProcessGeneralSettings<
                GeneralAdvancedSettingsDto,
                ObbeNo.Domain.ConfigurationModels.Domain.GeneralMigrationAdvanced>(request.GeneralAdvancedSettings, request.ConfigurationId, SettingsType.General, request.ResetSecrets);
        }

        /// <summary>
        /// Saves the source advanced section using the DTO and domain pair for the configuration's
        /// stored export platform. The platform is never taken from the request, so the payload
        /// must match the platform already saved.
        /// </summary>
        public void SaveSourceSettings(SaveSourceSettingsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            var configuration = GetConfigurationOrThrow(request.ConfigurationId);
            var source = configuration.MigrationPlatform;
            // Several platforms share one model pair. All Exchange versions and LiveExchange use
            // the Exchange types, and the two public-folder platforms and OneDriveAccounts use the
            // SharePoint types.
            switch (source)
            {
                case MigrationPlatformExport.AmazonS3:
                    ProcessGeneralSettings<
                        AmazonStorageExportAdvancedSettingsDto,
                        AmazonStorageExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.AzureStorage:
                    ProcessGeneralSettings<
                        AzureStorageExportAdvancedSettingsDto,
                        AzureStorageExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.Box:
                    ProcessGeneralSettings<
                        BoxExportAdvancedSettingsDto,
                        BoxExportAdvancedSettings>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.DropBox:
                    ProcessGeneralSettings<
                        DropBoxExportAdvancedSettingsDto,
                        DropBoxExportAdvancedSettings>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.Exchange2007:
                case MigrationPlatformExport.Exchange2010:
                case MigrationPlatformExport.Exchange2013:
                case MigrationPlatformExport.Exchange2016:
                case MigrationPlatformExport.ExchangeOnline:
                case MigrationPlatformExport.LiveExchange:
                    ProcessGeneralSettings<
                        ExchangeExportAdvancedSettingsDto,
                        ExchangeNewVersionExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.FileSystem:
                    ProcessGeneralSettings<
                        FileSystemExportAdvancedSettingsDto,
                        FileSystemExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.GoogleApps:
                    ProcessGeneralSettings<
                        GoogleAppsExportAdvancedSettingsDto,
                        GoogleAppsExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.GoogleCloudStorage:
                    ProcessGeneralSettings<
                        GoogleCloudStorageExportAdvancedSettingsDto,
                        GoogleCloudStorageExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.GoogleTakeout:
                    ProcessGeneralSettings<
                        GoogleTakeoutExportAdvancedSettingsDto,
                        GoogleTakeoutExportAdvancedSettings>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.GoogleVault:
                    ProcessGeneralSettings<
                        GoogleVaultExportAdvancedSettingsDto,
                        GoogleVaultSettingsExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.HostedExchange:
                    ProcessGeneralSettings<
                        HostedExchangeExportAdvancedSettingsDto,
                        HostedExchangeExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.Imap:
                    ProcessGeneralSettings<
                        ImapExportAdvancedSettingsDto,
                        ImapExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.MailArchive:
                    ProcessGeneralSettings<
                        MailArchiveExportAdvancedSettingsDto,
                        MailArchiveExportAdvancedSettings>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.Office365:
                    ProcessGeneralSettings<
                        OfficeExportAdvancedSettingsDto,
                        OfficeExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.Pst:
                    ProcessGeneralSettings<
                        PstExportAdvancedSettingsDto,
                        PstExportAdvancedSettings>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.PublicFolders365:
                case MigrationPlatformExport.PublicFolders2013:
                case MigrationPlatformExport.OneDriveAccounts:
                    ProcessGeneralSettings<
                        SharePointExportAdvancedSettingsDto,
                        SharePointExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.Zimbra:
                    ProcessGeneralSettings<
                        ZimbraSettingsExportAdvancedDto,
                        ZimbraSettingsExportAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                case MigrationPlatformExport.DummyPlatform:
                    ProcessGeneralSettings<
                        DummyPlatformAdvancedSettingsDto,
                        DummyPlatformAdvanced>(request.SourceAdvancedSettings, request.ConfigurationId, SettingsType.Source, request.ResetSecrets);
                    break;
                // Any platform without a case here, including values outside the enum, is rejected
                // as a bad request.
                default:
                    throw new BadRequestException($"Unsupported value: {source}");
            }
        }

        /// <summary>
        /// Saves the destination advanced section using the DTO and domain pair for the
        /// configuration's stored import platform. Like the source save, it passes ResetSecrets and
        /// uses SettingsType.Destination.
        /// </summary>
        public void SaveDestinationSettings(SaveDestinationSettingsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            var configuration = GetConfigurationOrThrow(request.ConfigurationId);
            var destination = configuration.MigrationPlatformImport;

            switch (destination)
            {
                case MigrationPlatformImport.AmazonS3:
                    ProcessGeneralSettings<
                        AmazonStorageImportAdvancedSettingsDto,
                        AmazonStorageImportAdvanced>(request.DestinationAdvancedSettings, request.ConfigurationId, SettingsType.Destination, request.ResetSecrets);
                    break;
                case MigrationPlatformImport.AzureStorage:
                    ProcessGeneralSettings<
                        AzureStorageImportAdvancedSettingsDto,
                        AzureStorageImportAdvanced>(request.DestinationAdvancedSettings, request.ConfigurationId, SettingsType.Destination, request.ResetSecrets);
                    break;
                // Every Exchange version and LiveExchange share the Exchange import types.
                case MigrationPlatformImport.Exchange2007:
                case MigrationPlatformImport.Exchange2010:
                case MigrationPlatformImport.Exchange2013:
                case MigrationPlatformImport.Exchange2016:
                case MigrationPlatformImport.ExchangeOnline:
                case MigrationPlatformImport.LiveExchange:
                    ProcessGeneralSettings<
                        ExchangeImportAdvancedSettingsDto,
                        ExchangeNewVersionImportAdvanced>(request.DestinationAdvancedSettings, request.ConfigurationId, SettingsType.Destination, request.ResetSecrets);
                    break;
                case MigrationPlatformImport.GoogleApps:
                    ProcessGeneralSettings<
                        GoogleAppsImportAdvancedSettingsDto,
                        GoogleAppsImportAdvanced>(request.DestinationAdvancedSettings, request.ConfigurationId, SettingsType.Destination, request.ResetSecrets);
                    break;
                case MigrationPlatformImport.GoogleVault:
                    ProcessGeneralSettings<
                        GoogleVaultImportAdvancedSettingsDto,
                        GoogleVaultImportAdvanced>(request.DestinationAdvancedSettings, request.ConfigurationId, SettingsType.Destination, request.ResetSecrets);
                    break;
                case MigrationPlatformImport.GoogleCloudStorage:
                    ProcessGeneralSettings<
                        GoogleCloudStorageImportAdvancedSettingsDto,
                        GoogleCloudStorageImportAdvanced>(request.DestinationAdvancedSettings, request.ConfigurationId, SettingsType.Destination, request.ResetSecrets);
                    break;
                case MigrationPlatformImport.Office365:
                    ProcessGeneralSettings<
                        OfficeImportAdvancedSettingsDto,
                        OfficeImportAdvanced>(request.DestinationAdvancedSettings, request.ConfigurationId, SettingsType.Destination, request.ResetSecrets);
                    break;
                // Import platforms not listed above have no editable advanced destination settings
                // here and are rejected as a bad request.
                default:
                    throw new BadRequestException($"Unsupported value: {destination}");
            }
        }
    }
}
