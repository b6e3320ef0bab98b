using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Common.Enums;
using ObbeNo.Domain.ConfigurationModels;
using ObbeNo.Domain.ConfigurationModels.Domain;
using ObbeNo.Domain.ConfigurationManagment;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// The half of the batch settings helper that reads a batch's settings out of its
    /// configuration and saves a settings section back into it.
    /// </summary>
    public partial class BatchConfigSettingsHelper
    {
        /// <summary>
        /// The four settings sections of the configuration for the source and destination
        /// platforms, with the settings hidden for them left out; a platform without advanced
        /// settings gives an empty section.
        /// </summary>
        private BatchConfigSettingsDto GetSettingsAsync(Configuration configuration, MigrationPlatformExport source, MigrationPlatformImport destination)
        {
            var settings = new BatchConfigSettingsDto
            {
                General = GetSettingsAsync<BatchGeneralMigration, GeneralSettingsDto>(configuration),
                GeneralAdvanced = GetSettingsAsync<GeneralMigrationAdvanced, GeneralAdvancedSettingsDto>(configuration),
                SourceAdvanced = GetSourceSettings(configuration, source),
                DestinationAdvanced = GetDestinationSettings(configuration, destination)
            };

            foreach (var section in new[] { settings.General, settings.GeneralAdvanced, settings.SourceAdvanced, settings.DestinationAdvanced })
            {
                ResetHiddenSettings(section, GetAllHiddenPlatformsSettings(source, destination, new List<string> { section.GetType().Name }));
            }

            return settings;
        }

        /// <summary>
        /// Saves a settings section: hidden settings may not be sent, settings left out (and empty
        /// secrets) keep their stored values, reset secrets are cleared; the section is validated,
        /// its files are kept with the batch and its settings are written into the configuration.
        /// </summary>
        private void ProcessGeneralSettingsAsync<TDto, TDomain>(TDto dto, Guid configurationId, SettingsType settingsType, IReadOnlyCollection<string>? resetSecretProperties)
            where TDto : class where TDomain : class
        {
            var configuration = GetConfigurationOrThrow(configurationId);
            var wizardEntry = _configurationRepository.GetProjectConnectionBatchWizardEntry(configurationId);
            var source = (MigrationPlatformExport)wizardEntry.SourcePlatform;
            var destination = (MigrationPlatformImport)wizardEntry.DestinationPlatform;

            ValidateRequest(dto, source, destination);

            var stored = GetSettingsAsync<TDomain, TDto>(configuration);
            CleanupWriteOnlySecretProperties(dto, stored, resetSecretProperties);

            var domain = _mappingService.Map<TDto, TDomain>(dto);
            ValidateModel(domain);

            _userInfoProvider.ConfigurationId = configurationId;
            SaveAllFilesPaths(domain, settingsType);

            var properties = new Dictionary<string, object?>();
            foreach (var (property, configurationProperty) in ObbeNo.Domain.ConfigurationManagment.ConfigurationProvider.GetMappedProperties(typeof(TDomain)))
            {
                var value = property.GetValue(domain);
                if (value != null)
                {
                    properties[configurationProperty.Name] = value;
                }
            }

            _configurationProvider.SaveProperties(properties, configurationId);
        }

        private object GetSourceSettings(Configuration configuration, MigrationPlatformExport source)
        {
            switch (source)
            {
                case MigrationPlatformExport.AmazonS3: return GetSettingsAsync<AmazonStorageExportAdvanced, AmazonStorageExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.AzureStorage: return GetSettingsAsync<AzureStorageExportAdvanced, AzureStorageExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Box: return GetSettingsAsync<BoxExportAdvancedSettings, BoxExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.DropBox: return GetSettingsAsync<DropBoxExportAdvancedSettings, DropBoxExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Exchange2007:
                case MigrationPlatformExport.Exchange2010:
                case MigrationPlatformExport.Exchange2013:
                case MigrationPlatformExport.Exchange2016:
                case MigrationPlatformExport.ExchangeOnline:
                case MigrationPlatformExport.LiveExchange:
                    return GetSettingsAsync<ExchangeNewVersionExportAdvanced, ExchangeExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.FileSystem: return GetSettingsAsync<FileSystemExportAdvanced, FileSystemExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleApps: return GetSettingsAsync<GoogleAppsExportAdvanced, GoogleAppsExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleCloudStorage: return GetSettingsAsync<GoogleCloudStorageExportAdvanced, GoogleCloudStorageExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleTakeout: return GetSettingsAsync<GoogleTakeoutExportAdvancedSettings, GoogleTakeoutExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleVault: return GetSettingsAsync<GoogleVaultSettingsExportAdvanced, GoogleVaultExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.HostedExchange: return GetSettingsAsync<HostedExchangeExportAdvanced, HostedExchangeExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Imap: return GetSettingsAsync<ImapExportAdvanced, ImapExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.MailArchive: return GetSettingsAsync<MailArchiveExportAdvancedSettings, MailArchiveExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Office365: return GetSettingsAsync<OfficeExportAdvanced, OfficeExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Pst: return GetSettingsAsync<PstExportAdvancedSettings, PstExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.PublicFolders365:
                case MigrationPlatformExport.PublicFolders2013:
                case MigrationPlatformExport.OneDriveAccounts:
                    return GetSettingsAsync<SharePointExportAdvanced, SharePointExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Zimbra: return GetSettingsAsync<ZimbraSettingsExportAdvanced, ZimbraSettingsExportAdvancedDto>(configuration);
                case MigrationPlatformExport.DummyPlatform: return GetSettingsAsync<DummyPlatformAdvanced, DummyPlatformAdvancedSettingsDto>(configuration);
                default: return new object();
            }
        }

        private object GetDestinationSettings(Configuration configuration, MigrationPlatformImport destination)
        {
            switch (destination)
            {
                case MigrationPlatformImport.AmazonS3: return GetSettingsAsync<AmazonStorageImportAdvanced, AmazonStorageImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.AzureStorage: return GetSettingsAsync<AzureStorageImportAdvanced, AzureStorageImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.Exchange2007:
                case MigrationPlatformImport.Exchange2010:
                case MigrationPlatformImport.Exchange2013:
                case MigrationPlatformImport.Exchange2016:
                case MigrationPlatformImport.ExchangeOnline:
                case MigrationPlatformImport.LiveExchange:
                    return GetSettingsAsync<ExchangeNewVersionImportAdvanced, ExchangeImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.GoogleApps: return GetSettingsAsync<GoogleAppsImportAdvanced, GoogleAppsImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.GoogleVault: return GetSettingsAsync<GoogleVaultImportAdvanced, GoogleVaultImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.GoogleCloudStorage: return GetSettingsAsync<GoogleCloudStorageImportAdvanced, GoogleCloudStorageImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.Office365: return GetSettingsAsync<OfficeImportAdvanced, OfficeImportAdvancedSettingsDto>(configuration);
                default: return new object();
            }
        }
    }
}
