/*
 * Holds the advanced source options for a Google Vault export batch. Every option is in the Source
 * settings section and carries label and description localization keys. Most properties name their
 * Configuration entry explicitly through ConfigurationProperty. GoogleVaultExportTimeZone,
 * GoogleVaultArchiveLabel and GoogleVaultMigrateSpam have no such attribute and bind by their own
 * names, so renaming any of those three changes the entry it reads.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (GoogleVaultExportAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GoogleVaultSettingsExportAdvanced
{
    /// <summary>
    /// Binds to GoogleExportMigrateChats. Like ChatsLabel below, its entry name lacks the Vault
    /// part that the other explicit entries in this class carry.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_MigrateChats", "Configuration.GoogleVaultSettingsExportAdvanced_MigrateChats_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleExportMigrateChats")]
    public bool? MigrateChats { get; set; }

    /// <summary>
    /// Binds to GoogleExportChatsLabel.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_ChatsLabel", "Configuration.GoogleVaultSettingsExportAdvanced_ChatsLabel_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleExportChatsLabel")]
    public string ChatsLabel { get; set; }

    /// <summary>
    /// Binds to GoogleVaultExportPollingInterval. The attributes insert Export into the name here
    /// and on the entries through GoogleVaultConcurrentDownloadLimit, and also on
    /// GoogleVaultPreserveMattersOnCompletion.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultPollingInterval", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultPollingInterval_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultExportPollingInterval")]
    public int? GoogleVaultPollingInterval { get; set; }

    /// <summary>
    /// The mail, chat and drive search terms each bind to their own GoogleVaultExport…SearchTerm
    /// entry. They are free text and are not checked here.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultMailSearchTerm", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultMailSearchTerm_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultExportMailSearchTerm")]
    public string GoogleVaultMailSearchTerm { get; set; }

    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultChatSearchTerm", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultChatSearchTerm_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultExportChatSearchTerm")]
    public string GoogleVaultChatSearchTerm { get; set; }

    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultDriveSearchTerm", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultDriveSearchTerm_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultExportDriveSearchTerm")]
    public string GoogleVaultDriveSearchTerm { get; set; }

    /// <summary>
    /// Binds to GoogleVaultExportConcurrentExportLimit. The download limit below is a separate
    /// entry, so the two limits are set independently.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultConcurrentExportLimit", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultConcurrentExportLimit_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultExportConcurrentExportLimit")]
    public int? GoogleVaultConcurrentExportLimit { get; set; }

    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultConcurrentDownloadLimit", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultConcurrentDownloadLimit_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultExportConcurrentDownloadLimit")]
    public int? GoogleVaultConcurrentDownloadLimit { get; set; }

    /// <summary>
    /// Has no attribute, so it binds by its full name, GoogleVaultExportTimeZone. That name already
    /// matches the GoogleVaultExport pattern the attributes above produce.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultExportTimeZone", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultExportTimeZone_Description")]
    [SettingsSection("Source")]
    public string GoogleVaultExportTimeZone { get; set; }

    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultPreserveMattersOnCompletion", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultPreserveMattersOnCompletion_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultExportPreserveMattersOnCompletion")]
    public bool? GoogleVaultPreserveMattersOnCompletion { get; set; }

    /// <summary>
    /// From here the entries switch to the GoogleVaultArchive prefix. This list binds to
    /// GoogleVaultArchiveSpecialFolderNames, and the next two bind to
    /// GoogleVaultArchiveAutoMessageIds and GoogleVaultArchiveDestinationFolderType.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultSpecialFolderNames", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultSpecialFolderNames_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultArchiveSpecialFolderNames")]
    public List<string>? GoogleVaultSpecialFolderNames { get; set; }

    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultAutoMessageIds", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultAutoMessageIds_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultArchiveAutoMessageIds")]
    public bool? GoogleVaultAutoMessageIds { get; set; }

    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultDestinationFolderType", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultDestinationFolderType_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("GoogleVaultArchiveDestinationFolderType")]
    public GoogleVaultArchiveDestinationFolderType? GoogleVaultDestinationFolderType { get; set; }

    /// <summary>
    /// GoogleVaultArchiveLabel and GoogleVaultMigrateSpam have no attribute and bind by their own
    /// names.
    /// </summary>
    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultArchiveLabel", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultArchiveLabel_Description")]
    [SettingsSection("Source")]
    public string GoogleVaultArchiveLabel { get; set; }

    [Localization("Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultMigrateSpam", "Configuration.GoogleVaultSettingsExportAdvanced_GoogleVaultMigrateSpam_Description")]
    [SettingsSection("Source")]
    public bool? GoogleVaultMigrateSpam { get; set; }
}
