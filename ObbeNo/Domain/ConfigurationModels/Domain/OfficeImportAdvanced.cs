/*
 * Describes the Office destination options a batch's settings page offers, as nullable properties
 * added on top of BaseOfficeExchangeAdvancedImport. Each property carries the same kinds of
 * attributes: a pair of literal localization keys for its label and description, and the
 * "Destination" section it appears in. Two of them also carry the stored configuration key they
 * map to. Because the localization keys are plain string literals, renaming a property does not
 * update them.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The destination settings of a batch that its settings page shows (OfficeImportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class OfficeImportAdvanced : BaseOfficeExchangeAdvancedImport
{
    /// <summary>
    /// SelectedExchangeVersion and AutoDiscoveryUrl are the only properties here with
    /// ConfigurationProperty, so their stored keys stay fixed if either property is renamed.
    /// </summary>
    [Localization("Configuration.OfficeImportAdvanced_SelectedExchangeVersion", "Configuration.OfficeImportAdvanced_SelectedExchangeVersion_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsRequestVersion")]
    public ExchangeVersion? SelectedExchangeVersion { get; set; }

    [Localization("Configuration.OfficeImportAdvanced_AutoDiscoveryUrl", "Configuration.OfficeImportAdvanced_AutoDiscoveryUrl_Description")]
    [SettingsSection("Destination")]
    [ConfigurationProperty("ExchangeWsAutoDiscoveryUrl")]
    public string? AutoDiscoveryUrl { get; set; }

    /// <summary>
    /// This property and every one below it has no ConfigurationProperty, so each falls back to its
    /// own property name, and renaming any of them changes which configuration value it reads and
    /// writes.
    /// </summary>
    [Localization("Configuration.OfficeImportAdvanced_CreateOffice365Group", "Configuration.OfficeImportAdvanced_CreateOffice365Group_Description")]
    [SettingsSection("Destination")]
    public bool? CreateOffice365Group { get; set; }

    [Localization("Configuration.OfficeImportAdvanced_RehydrateTeamsPrivateChats", "Configuration.OfficeImportAdvanced_RehydrateTeamsPrivateChats_Description")]
    [SettingsSection("Destination")]
    public bool? RehydrateTeamsPrivateChats { get; set; }

    /// <summary>
    /// PreviousDocumentVersions holds a DocumentVersions value, while
    /// PreviousDocumentVersionsEnabled below is a separate nullable flag, so the two are stored and
    /// set independently.
    /// </summary>
    [Localization("Configuration.OfficeImportAdvanced_PreviousDocumentVersions", "Configuration.OfficeImportAdvanced_PreviousDocumentVersions_Description")]
    [SettingsSection("Destination")]
    public DocumentVersions? PreviousDocumentVersions { get; set; }

    [Localization("Configuration.OfficeImportAdvanced_PreviousDocumentVersionsEnabled", "Configuration.OfficeImportAdvanced_PreviousDocumentVersionsEnabled_Description")]
    [SettingsSection("Destination")]
    public bool? PreviousDocumentVersionsEnabled { get; set; }

    [Localization("Configuration.OfficeImportAdvanced_FinalizeTeamsDirectMigration", "Configuration.OfficeImportAdvanced_FinalizeTeamsDirectMigration_Description")]
    [SettingsSection("Destination")]
    public bool? FinalizeTeamsDirectMigration { get; set; }

    [Localization("Configuration.OfficeImportAdvanced_ExportTeamChannelTabs", "Configuration.OfficeImportAdvanced_ExportTeamChannelTabs_Description")]
    [SettingsSection("Destination")]
    public bool? ExportTeamChannelTabs { get; set; }
}
