/*
 * Reads a batch's settings out of its stored configuration and writes one settings section back.
 * Reading builds four sections, picks the source and destination types by platform, and then
 * resets the settings hidden for that platform pair in each section. Writing loads the
 * configuration and the batch's platforms, then validates the incoming DTO. It merges the DTO with
 * the stored values for write-only secrets, maps it to the domain type and validates that. Finally
 * it keeps the section's files and saves the non-null mapped properties under their configuration
 * names.
 */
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
        private BatchConfigSettingsDto GetSettings(Configuration configuration, MigrationPlatformExport source, MigrationPlatformImport destination)
        {
            // The general sections have fixed types. The two advanced sections are chosen by
            // platform and may be a bare object when the platform has none.
            var settings = new BatchConfigSettingsDto
            {
                General = GetSettings<BatchGeneralMigration, GeneralSettingsDto>(configuration),
                GeneralAdvanced = GetSettings<GeneralMigrationAdvanced, GeneralAdvancedSettingsDto>(configuration),
                SourceAdvanced = GetSourceSettings(configuration, source),
                DestinationAdvanced = GetDestinationSettings(configuration, destination)
            };

            foreach (var section in new[] { settings.General, settings.GeneralAdvanced, settings.SourceAdvanced, settings.DestinationAdvanced })
            {
                // The hidden settings are looked up per section by the name of the section's
                // runtime type, so the list differs for each of the four sections. A bare object
                // section looks up "Object".
                ResetHiddenSettings(section, GetAllHiddenPlatformsSettings(source, destination, new List<string> { section.GetType().Name }));
            }

            return settings;
        }

        /// <summary>
        /// Saves a settings section: hidden settings may not be sent, settings left out (and empty
        /// secrets) keep their stored values, reset secrets are cleared; the section is validated,
        /// its files are kept with the batch and its settings are written into the configuration.
        /// </summary>
        private void ProcessGeneralSettings<TDto, TDomain>(TDto dto, Guid configurationId, SettingsType settingsType, IReadOnlyCollection<string>? resetSecretProperties)
            where TDto : class where TDomain : class
        {
            // Loading the configuration comes first, so an unknown id fails before anything else
            // is read or validated.
            var configuration = GetConfigurationOrThrow(configurationId);
            var wizardEntry = _configurationRepository.GetProjectConnectionBatchWizardEntry(configurationId);
            // The wizard entry's platforms are cast to the export and import enums that the
            // validation and the section switches use.
            var source = (MigrationPlatformExport)wizardEntry.SourcePlatform;
            var destination = (MigrationPlatformImport)wizardEntry.DestinationPlatform;

            // The DTO is checked against the platform pair before any mapping, so a request that
            // sends hidden settings is rejected before it is stored.
            ValidateRequest(dto, source, destination);

            // The stored values are read into the same DTO type as the request. Secrets left out
            // or sent empty can then take their stored values, and secrets listed for reset are
            // cleared.
            var stored = GetSettings<TDomain, TDto>(configuration);
            CleanupWriteOnlySecretProperties(dto, stored, resetSecretProperties);

            // The merged DTO is mapped and the domain model is validated. Files are kept only for
            // a section that passed both checks.
            var domain = _mappingService.Map<TDto, TDomain>(dto);
            ValidateModel(domain);

            // The configuration id is set on the user info provider before the section's files are
            // saved.
            _userInfoProvider.ConfigurationId = configurationId;
            SaveAllFilesPaths(domain, settingsType);

            var properties = new Dictionary<string, object?>();
            // Each domain property mapped to a configuration property is written under the
            // configuration property's name, not the C# name.
            foreach (var (property, configurationProperty) in ObbeNo.Domain.ConfigurationManagment.ConfigurationProvider.GetMappedProperties(typeof(TDomain)))
            {
                var value = property.GetValue(domain);
                // A null value gets no key at all. For example, a section with three mapped
                // properties, one of them null, saves two entries, and the null one keeps its
                // stored value.
                if (value != null)
                {
                    properties[configurationProperty.Name] = value;
                }
            }

            _configurationProvider.SaveProperties(properties, configurationId);
        }

        /// <summary>
        /// Picks the stored domain type and DTO type for the source platform's advanced settings
        /// and returns them read from the configuration.
        /// </summary>
        private object GetSourceSettings(Configuration configuration, MigrationPlatformExport source)
        {
            switch (source)
            {
                case MigrationPlatformExport.AmazonS3: return GetSettings<AmazonStorageExportAdvanced, AmazonStorageExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.AzureStorage: return GetSettings<AzureStorageExportAdvanced, AzureStorageExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Box: return GetSettings<BoxExportAdvancedSettings, BoxExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.DropBox: return GetSettings<DropBoxExportAdvancedSettings, DropBoxExportAdvancedSettingsDto>(configuration);
                // All listed Exchange versions, Exchange Online and live Exchange share one
                // settings pair.
                case MigrationPlatformExport.Exchange2007:
                case MigrationPlatformExport.Exchange2010:
                case MigrationPlatformExport.Exchange2013:
                case MigrationPlatformExport.Exchange2016:
                case MigrationPlatformExport.ExchangeOnline:
                case MigrationPlatformExport.LiveExchange:
                    return GetSettings<ExchangeNewVersionExportAdvanced, ExchangeExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.FileSystem: return GetSettings<FileSystemExportAdvanced, FileSystemExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleApps: return GetSettings<GoogleAppsExportAdvanced, GoogleAppsExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleCloudStorage: return GetSettings<GoogleCloudStorageExportAdvanced, GoogleCloudStorageExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleTakeout: return GetSettings<GoogleTakeoutExportAdvancedSettings, GoogleTakeoutExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.GoogleVault: return GetSettings<GoogleVaultSettingsExportAdvanced, GoogleVaultExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.HostedExchange: return GetSettings<HostedExchangeExportAdvanced, HostedExchangeExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Imap: return GetSettings<ImapExportAdvanced, ImapExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.MailArchive: return GetSettings<MailArchiveExportAdvancedSettings, MailArchiveExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Office365: return GetSettings<OfficeExportAdvanced, OfficeExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Pst: return GetSettings<PstExportAdvancedSettings, PstExportAdvancedSettingsDto>(configuration);
                // Both public folder sources and OneDrive accounts use the SharePoint export
                // settings.
                case MigrationPlatformExport.PublicFolders365:
                case MigrationPlatformExport.PublicFolders2013:
                case MigrationPlatformExport.OneDriveAccounts:
                    return GetSettings<SharePointExportAdvanced, SharePointExportAdvancedSettingsDto>(configuration);
                case MigrationPlatformExport.Zimbra: return GetSettings<ZimbraSettingsExportAdvanced, ZimbraSettingsExportAdvancedDto>(configuration);
                case MigrationPlatformExport.DummyPlatform: return GetSettings<DummyPlatformAdvanced, DummyPlatformAdvancedSettingsDto>(configuration);
                // A platform without advanced export settings gets a bare object, which carries no
                // settings.
                default: return new object();
            }
        }

        /// <summary>
        /// Does the same for the destination platform's advanced settings; fewer platforms have
        /// import settings, and the rest get a bare object.
        /// </summary>
        private object GetDestinationSettings(Configuration configuration, MigrationPlatformImport destination)
        {
            switch (destination)
            {
                case MigrationPlatformImport.AmazonS3: return GetSettings<AmazonStorageImportAdvanced, AmazonStorageImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.AzureStorage: return GetSettings<AzureStorageImportAdvanced, AzureStorageImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.Exchange2007:
                case MigrationPlatformImport.Exchange2010:
                case MigrationPlatformImport.Exchange2013:
                case MigrationPlatformImport.Exchange2016:
                case MigrationPlatformImport.ExchangeOnline:
                case MigrationPlatformImport.LiveExchange:
                    return GetSettings<ExchangeNewVersionImportAdvanced, ExchangeImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.GoogleApps: return GetSettings<GoogleAppsImportAdvanced, GoogleAppsImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.GoogleVault: return GetSettings<GoogleVaultImportAdvanced, GoogleVaultImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.GoogleCloudStorage: return GetSettings<GoogleCloudStorageImportAdvanced, GoogleCloudStorageImportAdvancedSettingsDto>(configuration);
                case MigrationPlatformImport.Office365: return GetSettings<OfficeImportAdvanced, OfficeImportAdvancedSettingsDto>(configuration);
                default: return new object();
            }
        }
    }
}
