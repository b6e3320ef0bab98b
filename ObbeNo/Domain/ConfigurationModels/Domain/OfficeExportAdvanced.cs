/*
 * Adds source options for an Office export batch on top of those inherited from
 * BaseOfficeExchangeAdvancedExport, which HostedExchangeExportAdvanced also extends without adding
 * anything. Every property here is in the Source section. Those with ConfigurationProperty bind to
 * entries whose names end in Export, and the rest bind by their own names.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (OfficeExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class OfficeExportAdvanced : BaseOfficeExchangeAdvancedExport
{
    /// <summary>
    /// Binds to ExchangeWsRequestVersionExport. The ExchangeVersion? type allows no version to be
    /// chosen.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_SelectedExchangeVersion", "Configuration.OfficeExportAdvanced_SelectedExchangeVersion_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsRequestVersionExport")]
    public ExchangeVersion? SelectedExchangeVersion { get; set; }

    /// <summary>
    /// Binds to ExchangeWsAutoDiscoveryUrlExport as plain text. The URL form is not checked here.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_AutoDiscoveryUrl", "Configuration.OfficeExportAdvanced_AutoDiscoveryUrl_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ExchangeWsAutoDiscoveryUrlExport")]
    public string AutoDiscoveryUrl { get; set; }

    /// <summary>
    /// From here through MicrosoftGraphPageSize, none of the four properties has the attribute, so
    /// each binds by its own name.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_ExportChannelMessageType", "Configuration.OfficeExportAdvanced_ExportChannelMessageType_Description")]
    [SettingsSection("Source")]
    public ExportChatMessage? ExportChannelMessageType { get; set; }

    [Localization("Configuration.OfficeExportAdvanced_ExportTeamsPlanner", "Configuration.OfficeExportAdvanced_ExportTeamsPlanner_Description")]
    [SettingsSection("Source")]
    public bool? ExportTeamsPlanner { get; set; }

    [Localization("Configuration.OfficeExportAdvanced_TeamsApiLicensingModel", "Configuration.OfficeExportAdvanced_TeamsApiLicensingModel_Description")]
    [SettingsSection("Source")]
    public TeamsApiLicensingModelType? TeamsApiLicensingModel { get; set; }

    [Localization("Configuration.OfficeExportAdvanced_MicrosoftGraphPageSize", "Configuration.OfficeExportAdvanced_MicrosoftGraphPageSize_Description")]
    [SettingsSection("Source")]
    public int? MicrosoftGraphPageSize { get; set; }

    /// <summary>
    /// AccountName and AccountKey bind to SharePointOnlineMigrationApiStorageAccountNameExport and
    /// SharePointOnlineMigrationApiStorageAccountKeyExport. AccountKey is the only property here
    /// marked WriteOnlySecret.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_AccountName", "Configuration.OfficeExportAdvanced_AccountName_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageAccountNameExport")]
    public string AccountName { get; set; }

    [Localization("Configuration.OfficeExportAdvanced_AccountKey", "Configuration.OfficeExportAdvanced_AccountKey_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageAccountKeyExport")]
    [WriteOnlySecret]
    public string? AccountKey { get; set; }

    /// <summary>
    /// This flag has no attribute and binds by its own name, while the two storage retry settings
    /// below carry explicit Export entry names.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_SharePointOnlineMigrationApi", "Configuration.OfficeExportAdvanced_SharePointOnlineMigrationApi_Description")]
    [SettingsSection("Source")]
    public bool? SharePointOnlineMigrationApi { get; set; }

    /// <summary>
    /// Binds to SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport, and the retry count
    /// below binds to SharePointOnlineMigrationApiStorageRetryCountExport. No range is checked on
    /// either.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_MigrationApiStorageRetryBackoffSeconds", "Configuration.OfficeExportAdvanced_MigrationApiStorageRetryBackoffSeconds_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport")]
    public int? MigrationApiStorageRetryBackoffSeconds { get; set; }

    [Localization("Configuration.OfficeExportAdvanced_MigrationApiStorageRetryCount", "Configuration.OfficeExportAdvanced_MigrationApiStorageRetryCount_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("SharePointOnlineMigrationApiStorageRetryCountExport")]
    public int? MigrationApiStorageRetryCount { get; set; }

    /// <summary>
    /// The last four properties, from SharePointDefaultDocumentLibraryName to
    /// FinalizeTeamsDirectMigration, have no attribute and bind by their own names.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_SharePointDefaultDocumentLibraryName", "Configuration.OfficeExportAdvanced_SharePointDefaultDocumentLibraryName_Description")]
    [SettingsSection("Source")]
    public string SharePointDefaultDocumentLibraryName { get; set; }

    [Localization("Configuration.OfficeExportAdvanced_TeamsDirectMigration", "Configuration.OfficeExportAdvanced_TeamsDirectMigration_Description")]
    [SettingsSection("Source")]
    public bool? TeamsDirectMigration { get; set; }

    [Localization("Configuration.OfficeExportAdvanced_ExportTeamChannelTabs", "Configuration.OfficeExportAdvanced_ExportTeamChannelTabs_Description")]
    [SettingsSection("Source")]
    public bool? ExportTeamChannelTabs { get; set; }

    /// <summary>
    /// A separate flag from TeamsDirectMigration above. Each is stored under its own name, so
    /// setting one does not set the other.
    /// </summary>
    [Localization("Configuration.OfficeExportAdvanced_FinalizeTeamsDirectMigration", "Configuration.OfficeExportAdvanced_FinalizeTeamsDirectMigration_Description")]
    [SettingsSection("Source")]
    public bool? FinalizeTeamsDirectMigration { get; set; }
}
