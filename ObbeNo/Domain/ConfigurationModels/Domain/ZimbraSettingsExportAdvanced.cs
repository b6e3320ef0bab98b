/*
 * Describes Zimbra export options: four flags choosing incoming appointment, task, contact and
 * mail folders, plus flags for group members, duplicate messages, categories, SOAP dates and
 * direct mailbox connection, and one wait value. Properties whose names already begin with
 * "Zimbra", along with ExportAllGroupMembers, carry no ConfigurationProperty and map to their own
 * names. All the others map to the property name with "Zimbra" in front.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (ZimbraSettingsExportAdvanced); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class ZimbraSettingsExportAdvanced
{
    /// <summary>
    /// An example of the prefix rule: IncomingAppointmentFolders reads and writes
    /// "ZimbraIncomingAppointmentFolders", and renaming the property leaves that key unchanged.
    /// </summary>
    [Localization("Configuration.ZimbraSettingsExportAdvanced_IncomingAppointmentFolders", "Configuration.ZimbraSettingsExportAdvanced_IncomingAppointmentFolders_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ZimbraIncomingAppointmentFolders")]
    public bool? IncomingAppointmentFolders { get; set; }

    [Localization("Configuration.ZimbraSettingsExportAdvanced_IncomingTaskFolders", "Configuration.ZimbraSettingsExportAdvanced_IncomingTaskFolders_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ZimbraIncomingTaskFolders")]
    public bool? IncomingTaskFolders { get; set; }

    /// <summary>
    /// With no ConfigurationProperty, the key is the bare text "ExportAllGroupMembers", the same
    /// key name that ScalixSettingsExportAdvanced's property of that name resolves to under the
    /// same rule.
    /// </summary>
    [Localization("Configuration.ZimbraSettingsExportAdvanced_ExportAllGroupMembers", "Configuration.ZimbraSettingsExportAdvanced_ExportAllGroupMembers_Description")]
    [SettingsSection("Source")]
    public bool? ExportAllGroupMembers { get; set; }

    [Localization("Configuration.ZimbraSettingsExportAdvanced_IncomingContactFolders", "Configuration.ZimbraSettingsExportAdvanced_IncomingContactFolders_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ZimbraIncomingContactFolders")]
    public bool? IncomingContactFolders { get; set; }

    [Localization("Configuration.ZimbraSettingsExportAdvanced_IncomingMailFolders", "Configuration.ZimbraSettingsExportAdvanced_IncomingMailFolders_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ZimbraIncomingMailFolders")]
    public bool? IncomingMailFolders { get; set; }

    /// <summary>
    /// Already prefixed with "Zimbra" in its name, so it needs no attribute to get a "Zimbra" key;
    /// renaming it would drop that prefix from the stored key.
    /// </summary>
    [Localization("Configuration.ZimbraSettingsExportAdvanced_ZimbraAllowDuplicateMessages", "Configuration.ZimbraSettingsExportAdvanced_ZimbraAllowDuplicateMessages_Description")]
    [SettingsSection("Source")]
    public bool? ZimbraAllowDuplicateMessages { get; set; }

    [Localization("Configuration.ZimbraSettingsExportAdvanced_Categories", "Configuration.ZimbraSettingsExportAdvanced_Categories_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ZimbraCategories")]
    public bool? Categories { get; set; }

    /// <summary>
    /// The only non-bool setting in this class; an int? with no unit or range fixed here.
    /// </summary>
    [Localization("Configuration.ZimbraSettingsExportAdvanced_UnavailableWait", "Configuration.ZimbraSettingsExportAdvanced_UnavailableWait_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ZimbraUnavailableWait")]
    public int? UnavailableWait { get; set; }

    [Localization("Configuration.ZimbraSettingsExportAdvanced_UseSoapDate", "Configuration.ZimbraSettingsExportAdvanced_UseSoapDate_Description")]
    [SettingsSection("Source")]
    [ConfigurationProperty("ZimbraUseSoapDate")]
    public bool? UseSoapDate { get; set; }

    /// <summary>
    /// Like ZimbraAllowDuplicateMessages, this maps by its own name, so the property name itself is
    /// the stored key.
    /// </summary>
    [Localization("Configuration.ZimbraSettingsExportAdvanced_ZimbraDirectMailboxConnection", "Configuration.ZimbraSettingsExportAdvanced_ZimbraDirectMailboxConnection_Description")]
    [SettingsSection("Source")]
    public bool? ZimbraDirectMailboxConnection { get; set; }
}
