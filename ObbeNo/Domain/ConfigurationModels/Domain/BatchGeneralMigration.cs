/*
 * Holds a batch's date windows and address domain replacements, all in the General settings
 * section. The email and appointment bounds map to keys ending in Date, while the document and
 * chat message bounds already end in Date and bind by their own names. Each bound is a separate
 * DateTime?, so either end of a window may be unset.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The general settings of a batch that its settings page shows (GeneralSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class BatchGeneralMigration
{
    /// <summary>
    /// Keyed as EmailFromDate. EmailFrom and EmailTo are independent values, and no ordering
    /// between them is kept here.
    /// </summary>
    [Localization("Configuration.BatchGeneralMigration_EmailFrom", "Configuration.BatchGeneralMigration_EmailFrom_Description")]
    [SettingsSection("General")]
    [ConfigurationProperty("EmailFromDate")]
    public DateTime? EmailFrom { get; set; }

    [Localization("Configuration.BatchGeneralMigration_EmailTo", "Configuration.BatchGeneralMigration_EmailTo_Description")]
    [SettingsSection("General")]
    [ConfigurationProperty("EmailToDate")]
    public DateTime? EmailTo { get; set; }

    [Localization("Configuration.BatchGeneralMigration_AppointmentsFrom", "Configuration.BatchGeneralMigration_AppointmentsFrom_Description")]
    [SettingsSection("General")]
    [ConfigurationProperty("AppointmentsFromDate")]
    public DateTime? AppointmentsFrom { get; set; }

    [Localization("Configuration.BatchGeneralMigration_AppointmentsTo", "Configuration.BatchGeneralMigration_AppointmentsTo_Description")]
    [SettingsSection("General")]
    [ConfigurationProperty("AppointmentsToDate")]
    public DateTime? AppointmentsTo { get; set; }

    /// <summary>
    /// The name already ends in Date, so the key matches it without a ConfigurationProperty.
    /// </summary>
    [Localization("Configuration.BatchGeneralMigration_DocumentsFromDate", "Configuration.BatchGeneralMigration_DocumentsFromDate_Description")]
    [SettingsSection("General")]
    public DateTime? DocumentsFromDate { get; set; }

    [Localization("Configuration.BatchGeneralMigration_DocumentsToDate", "Configuration.BatchGeneralMigration_DocumentsToDate_Description")]
    [SettingsSection("General")]
    public DateTime? DocumentsToDate { get; set; }

    [Localization("Configuration.BatchGeneralMigration_ChatMessagesFromDate", "Configuration.BatchGeneralMigration_ChatMessagesFromDate_Description")]
    [SettingsSection("General")]
    public DateTime? ChatMessagesFromDate { get; set; }

    [Localization("Configuration.BatchGeneralMigration_ChatMessagesToDate", "Configuration.BatchGeneralMigration_ChatMessagesToDate_Description")]
    [SettingsSection("General")]
    public DateTime? ChatMessagesToDate { get; set; }

    /// <summary>
    /// Keyed as DomainReplacements. Unlike the other properties here it is not declared nullable,
    /// yet it has no initializer, so it is null until assigned and readers must allow for that.
    /// Each entry is a NameValueStringPair.
    /// </summary>
    [Localization("Configuration.BatchGeneralMigration_AddressDomainReplacements", "Configuration.BatchGeneralMigration_AddressDomainReplacements_Description")]
    [SettingsSection("General")]
    [ConfigurationProperty("DomainReplacements")]
    public List<NameValueStringPair> AddressDomainReplacements { get; set; }
}
