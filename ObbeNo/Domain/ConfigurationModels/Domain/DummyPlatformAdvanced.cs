/*
 * Holds Source-section settings, mostly minimum and maximum integer pairs per kind of item (email,
 * tasks, contacts, appointments, documents). It also has folder width and depth limits, two folder
 * switches and a list of name/value pairs. No property has ConfigurationProperty, so each binds by
 * its own name and renaming one changes its key. Min and Max are paired only by name: the class
 * never compares them, so a Min larger than its Max is held as given, and a pair may be half set.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The source settings of a batch that its settings page shows (DummyPlatformAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class DummyPlatformAdvanced
{
    /// <summary>
    /// DummyEmailMinItems and DummyEmailMaxItems below form a range only by naming. Both are int?
    /// and either may be null on its own.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMinItems", "Configuration.DummyPlatformAdvanced_DummyEmailMinItems_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMinItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMaxItems", "Configuration.DummyPlatformAdvanced_DummyEmailMaxItems_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMaxItems { get; set; }

    /// <summary>
    /// A three-state switch. The folder width and depth values below sit beside it, and nothing
    /// here makes them depend on whether it is true.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailGenerateFolders", "Configuration.DummyPlatformAdvanced_DummyEmailGenerateFolders_Description")]
    [SettingsSection("Source")]
    public bool? DummyEmailGenerateFolders { get; set; }

    /// <summary>
    /// Email folders get both Min and Max for width and depth, whereas document folders further
    /// down get only Max for each.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMinFolderWidth", "Configuration.DummyPlatformAdvanced_DummyEmailMinFolderWidth_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMinFolderWidth { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMaxFolderWidth", "Configuration.DummyPlatformAdvanced_DummyEmailMaxFolderWidth_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMaxFolderWidth { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMinFolderDepth", "Configuration.DummyPlatformAdvanced_DummyEmailMinFolderDepth_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMinFolderDepth { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMaxFolderDepth", "Configuration.DummyPlatformAdvanced_DummyEmailMaxFolderDepth_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMaxFolderDepth { get; set; }

    /// <summary>
    /// Named in percents but held as a plain int? with no 0 to 100 bound, so 150 or -5 would be
    /// stored as given.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMaxAttachmentsPercents", "Configuration.DummyPlatformAdvanced_DummyEmailMaxAttachmentsPercents_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMaxAttachmentsPercents { get; set; }

    /// <summary>
    /// Neither the name nor the type gives a unit. As an int? it tops out at 2,147,483,647,
    /// whatever unit its readers apply.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyEmailMaxAttachmentSize", "Configuration.DummyPlatformAdvanced_DummyEmailMaxAttachmentSize_Description")]
    [SettingsSection("Source")]
    public int? DummyEmailMaxAttachmentSize { get; set; }

    /// <summary>
    /// Tasks, like contacts below, have only an item count range, with no folder or attachment
    /// settings.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyTasksMinItems", "Configuration.DummyPlatformAdvanced_DummyTasksMinItems_Description")]
    [SettingsSection("Source")]
    public int? DummyTasksMinItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyTasksMaxItems", "Configuration.DummyPlatformAdvanced_DummyTasksMaxItems_Description")]
    [SettingsSection("Source")]
    public int? DummyTasksMaxItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyContactsMinItems", "Configuration.DummyPlatformAdvanced_DummyContactsMinItems_Description")]
    [SettingsSection("Source")]
    public int? DummyContactsMinItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyContactsMaxItems", "Configuration.DummyPlatformAdvanced_DummyContactsMaxItems_Description")]
    [SettingsSection("Source")]
    public int? DummyContactsMaxItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyAppointmentsMinItems", "Configuration.DummyPlatformAdvanced_DummyAppointmentsMinItems_Description")]
    [SettingsSection("Source")]
    public int? DummyAppointmentsMinItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyAppointmentsMaxItems", "Configuration.DummyPlatformAdvanced_DummyAppointmentsMaxItems_Description")]
    [SettingsSection("Source")]
    public int? DummyAppointmentsMaxItems { get; set; }

    /// <summary>
    /// Appointments get a maximum attachment percentage but, unlike email, no attachment size
    /// setting.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyAppointmentsMaxAttachmentsPercents", "Configuration.DummyPlatformAdvanced_DummyAppointmentsMaxAttachmentsPercents_Description")]
    [SettingsSection("Source")]
    public int? DummyAppointmentsMaxAttachmentsPercents { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsMinItems", "Configuration.DummyPlatformAdvanced_DummyDocumentsMinItems_Description")]
    [SettingsSection("Source")]
    public int? DummyDocumentsMinItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsMaxItems", "Configuration.DummyPlatformAdvanced_DummyDocumentsMaxItems_Description")]
    [SettingsSection("Source")]
    public int? DummyDocumentsMaxItems { get; set; }

    /// <summary>
    /// The only size setting for documents. Like DummyEmailMaxAttachmentSize it has no matching
    /// minimum.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsMaxSize", "Configuration.DummyPlatformAdvanced_DummyDocumentsMaxSize_Description")]
    [SettingsSection("Source")]
    public int? DummyDocumentsMaxSize { get; set; }

    /// <summary>
    /// A range for the number of document folders. The email folder settings have no such count.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMinItems", "Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMinItems_Description")]
    [SettingsSection("Source")]
    public int? DummyDocumentsFoldersMinItems { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMaxItems", "Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMaxItems_Description")]
    [SettingsSection("Source")]
    public int? DummyDocumentsFoldersMaxItems { get; set; }

    /// <summary>
    /// The document folder switch, independent of DummyEmailGenerateFolders above.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsGenerateFolders", "Configuration.DummyPlatformAdvanced_DummyDocumentsGenerateFolders_Description")]
    [SettingsSection("Source")]
    public bool? DummyDocumentsGenerateFolders { get; set; }

    /// <summary>
    /// Document folders have only a maximum width here and a maximum depth below, with no minimum
    /// counterparts.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMaxFolderWidth", "Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMaxFolderWidth_Description")]
    [SettingsSection("Source")]
    public int? DummyDocumentsFoldersMaxFolderWidth { get; set; }

    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMaxFolderDepth", "Configuration.DummyPlatformAdvanced_DummyDocumentsFoldersMaxFolderDepth_Description")]
    [SettingsSection("Source")]
    public int? DummyDocumentsFoldersMaxFolderDepth { get; set; }

    /// <summary>
    /// The only collection in the class. It is declared non-nullable but has no initializer, so it
    /// is null until assigned, and readers must allow for that.
    /// </summary>
    [Localization("Configuration.DummyPlatformAdvanced_DummyDocumentsAclUsers", "Configuration.DummyPlatformAdvanced_DummyDocumentsAclUsers_Description")]
    [SettingsSection("Source")]
    public List<NameValueStringPair> DummyDocumentsAclUsers { get; set; }
}
