/*
 * Holds a batch's general migration settings as a flat set of nullable properties with no methods,
 * so the class keeps no state beyond its values and needs no call order. Every property except
 * MaxCpu carries two Localization keys: the label key is Configuration.GeneralMigrationAdvanced_
 * followed by the property name, and the description key adds _Description. Each also carries a
 * SettingsSection tag that groups it on the page, running through GeneralAdvancedSettings,
 * Messages, Calendars, AddressBook, Documents, Domain, Debug and Proxy in that order. A
 * ConfigurationProperty name is added where the engine key differs from the C# name. A few
 * DataAnnotations attributes add value checks.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Localization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The general settings of a batch that its settings page shows (GeneralAdvancedSettings); each
/// property reads and writes the Configuration property of its name, or the one
/// ConfigurationPropertyAttribute names.
/// </summary>
public class GeneralMigrationAdvanced
{
    /// <summary>
    /// Properties that share a SettingsSection value are shown together, so moving one to another
    /// section changes only where it appears, not what it writes. IncludedFolders has no
    /// ConfigurationProperty, so its C# name is the Configuration key. Renaming it would therefore
    /// change the key it binds to; to rename it safely, add ConfigurationProperty with the old
    /// name.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_IncludedFolders", "Configuration.GeneralMigrationAdvanced_IncludedFolders_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public List<string>? IncludedFolders { get; set; }

    /// <summary>
    /// Both folder lists are nullable, so an unset list (null) and an empty list are different
    /// values when they reach Configuration.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ExcludedFolders", "Configuration.GeneralMigrationAdvanced_ExcludedFolders_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public List<string>? ExcludedFolders { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_MigrateAttachments", "Configuration.GeneralMigrationAdvanced_MigrateAttachments_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public bool? MigrateAttachments { get; set; }

    /// <summary>
    /// Here the two names split. The Localization keys follow the C# name
    /// ExcludeAttachmentsExtension, while the stored value goes to ExcludedAttachmentExtensions. A
    /// rename therefore has to keep the resource keys and the attribute in step.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension", "Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    [ConfigurationProperty("ExcludedAttachmentExtensions")]
    public List<string>? ExcludeAttachmentsExtension { get; set; }

    /// <summary>
    /// The property and its type share the name MigrationFolders. C# allows this; the type comes
    /// from one of the imported MelveVia namespaces.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_MigrationFolders", "Configuration.GeneralMigrationAdvanced_MigrationFolders_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public MigrationFolders? MigrationFolders { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages", "Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public bool? ModifyInvalidMessages { get; set; }

    /// <summary>
    /// The flag and ModifiedMessagesLabel below are separate properties that nothing in this class
    /// links. Either can be set without the other, so any rule that the label needs the flag must
    /// be enforced outside this class.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_LabelModifiedMessages", "Configuration.GeneralMigrationAdvanced_LabelModifiedMessages_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public bool? LabelModifiedMessages { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_ModifiedMessagesLabel", "Configuration.GeneralMigrationAdvanced_ModifiedMessagesLabel_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public string? ModifiedMessagesLabel { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_MessageLabels", "Configuration.GeneralMigrationAdvanced_MessageLabels_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public string? MessageLabels { get; set; }

    /// <summary>
    /// Binds to MessageHeadersOnly, so the page name and the engine key differ.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly", "Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    [ConfigurationProperty("MessageHeadersOnly")]
    public bool? MigrateHeadersOnly { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure", "Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public bool? ArchiveFolderStructure { get; set; }

    /// <summary>
    /// Like the label pair above, this name is stored independently of the ArchiveFolderStructure
    /// flag.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName", "Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public string? ArchiveFolderStructureName { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_MigrateDeletedItemsToLitigationHold", "Configuration.GeneralMigrationAdvanced_MigrateDeletedItemsToLitigationHold_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public bool? MigrateDeletedItemsToLitigationHold { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_PrivateChatTopLevelFolderName", "Configuration.GeneralMigrationAdvanced_PrivateChatTopLevelFolderName_Description")]
    [SettingsSection("GeneralAdvancedSettings")]
    public string? PrivateChatTopLevelFolderName { get; set; }

    /// <summary>
    /// Opens the Messages section, which holds only this list. The pairs are NameValueStringPair
    /// values, and this class applies no check to their contents.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ExcludeEmailHeaderRegex", "Configuration.GeneralMigrationAdvanced_ExcludeEmailHeaderRegex_Description")]
    [SettingsSection("Messages")]
    public List<NameValueStringPair>? ExcludeEmailHeaderRegex { get; set; }

    /// <summary>
    /// Opens the Calendars section. Two of its flags are renamed on the way to the engine:
    /// AllCalendars binds to MigrateAllCalendars and SharedCalendarInformation binds to
    /// MigrateSharedCalendars.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_AllCalendars", "Configuration.GeneralMigrationAdvanced_AllCalendars_Description")]
    [SettingsSection("Calendars")]
    [ConfigurationProperty("MigrateAllCalendars")]
    public bool? AllCalendars { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_SharedCalendarInformation", "Configuration.GeneralMigrationAdvanced_SharedCalendarInformation_Description")]
    [SettingsSection("Calendars")]
    [ConfigurationProperty("MigrateSharedCalendars")]
    public bool? SharedCalendarInformation { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag", "Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag_Description")]
    [SettingsSection("Calendars")]
    public string? AppointmentSubjectTag { get; set; }

    /// <summary>
    /// This flag and CommonIdPrefixValue below form a pair that both bind under the
    /// AppointmentCommonUid names. The flag writes AppointmentCommonUidPrefix and the string writes
    /// AppointmentCommonUidPrefixValue.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_PrefixCommonId", "Configuration.GeneralMigrationAdvanced_PrefixCommonId_Description")]
    [SettingsSection("Calendars")]
    [ConfigurationProperty("AppointmentCommonUidPrefix")]
    public bool? PrefixCommonId { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue", "Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue_Description")]
    [SettingsSection("Calendars")]
    [ConfigurationProperty("AppointmentCommonUidPrefixValue")]
    public string? CommonIdPrefixValue { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications", "Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications_Description")]
    [SettingsSection("Calendars")]
    public bool? SendCalendarSharingNotifications { get; set; }

    /// <summary>
    /// The AddressBook section holds this one flag, stored as CreateAddressBookGroups.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_AddressBookGroups", "Configuration.GeneralMigrationAdvanced_AddressBookGroups_Description")]
    [SettingsSection("AddressBook")]
    [ConfigurationProperty("CreateAddressBookGroups")]
    public bool? AddressBookGroups { get; set; }

    /// <summary>
    /// Opens the Documents section. Every property in it binds by its own C# name because none has
    /// a ConfigurationProperty, so each rename here changes an engine key.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions", "Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions_Description")]
    [SettingsSection("Documents")]
    public List<string>? DocumentsFolderExtensions { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude", "Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude_Description")]
    [SettingsSection("Documents")]
    public List<string>? DocumentsFolderExtensionsExclude { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns", "Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns_Description")]
    [SettingsSection("Documents")]
    public List<string>? DocumentNameIncludePatterns { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns", "Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns_Description")]
    [SettingsSection("Documents")]
    public List<string>? DocumentNameExcludePatterns { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration", "Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration_Description")]
    [SettingsSection("Documents")]
    public bool? DocumentsEnableDeltaDriveMigration { get; set; }

    /// <summary>
    /// This is the only long in the class. Every other numeric setting is an int, so a value above
    /// int.MaxValue is accepted here and nowhere else.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver", "Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver_Description")]
    [SettingsSection("Documents")]
    public long? DocumentsForceRemigrationOver { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_SharePointTopLevelFolder", "Configuration.GeneralMigrationAdvanced_SharePointTopLevelFolder_Description")]
    [SettingsSection("Documents")]
    public string? SharePointTopLevelFolder { get; set; }

    /// <summary>
    /// DocumentFilterDate, DocumentsMigrationType and DocumentEmailSharingType are nullable enums,
    /// so null means no member has been chosen. DocumentEmailSharingType shares its name with its
    /// enum type.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_DocumentFilterDate", "Configuration.GeneralMigrationAdvanced_DocumentFilterDate_Description")]
    [SettingsSection("Documents")]
    public DocumentFilterDateType? DocumentFilterDate { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsMigrationType", "Configuration.GeneralMigrationAdvanced_DocumentsMigrationType_Description")]
    [SettingsSection("Documents")]
    public DocumentMigrationType? DocumentsMigrationType { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType", "Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType_Description")]
    [SettingsSection("Documents")]
    public DocumentEmailSharingType? DocumentEmailSharingType { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions", "Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions_Description")]
    [SettingsSection("Documents")]
    public List<string>? DocumentsEmailExtensions { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages", "Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages_Description")]
    [SettingsSection("Documents")]
    public bool? DocumentsModifyMessages { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments", "Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments_Description")]
    [SettingsSection("Documents")]
    public bool? DocumentsDropAttachments { get; set; }

    /// <summary>
    /// Has no Range attribute, so validation through these attributes accepts any int, negatives
    /// included.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize", "Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize_Description")]
    [SettingsSection("Documents")]
    public int? DocumentsAttachmentsOverSize { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder", "Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder_Description")]
    [SettingsSection("Documents")]
    public string? OversizedAttachmentsFolder { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized", "Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized_Description")]
    [SettingsSection("Documents")]
    public bool? DocumentsStripAllWhenOversized { get; set; }

    /// <summary>
    /// Opens the Domain section. This string is stored as DomainReplacementsFile, which the C# name
    /// does not show.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_AddressReplacements", "Configuration.GeneralMigrationAdvanced_AddressReplacements_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("DomainReplacementsFile")]
    public string? AddressReplacements { get; set; }

    /// <summary>
    /// NonMatchedAddressReplacementBehaviour is both the property name and its enum type, and it
    /// binds by that same name.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacementBehaviour", "Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacementBehaviour_Description")]
    [SettingsSection("Domain")]
    public NonMatchedAddressReplacementBehaviour? NonMatchedAddressReplacementBehaviour { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses", "Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses_Description")]
    [SettingsSection("Domain")]
    public bool? ReplaceDomainAddresses { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly", "Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly_Description")]
    [SettingsSection("Domain")]
    public bool? DomainReplacementsFromCsvOnly { get; set; }

    /// <summary>
    /// This flag and the five after it each bind to DomainReplacement followed by a singular noun.
    /// Email writes DomainReplacementEmail, Appointments writes DomainReplacementAppointment, and
    /// Tasks writes DomainReplacementTask. Renaming the C# property does not move the stored key.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_Email", "Configuration.GeneralMigrationAdvanced_Email_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("DomainReplacementEmail")]
    public bool? Email { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_Appointments", "Configuration.GeneralMigrationAdvanced_Appointments_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("DomainReplacementAppointment")]
    public bool? Appointments { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_Contacts", "Configuration.GeneralMigrationAdvanced_Contacts_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("DomainReplacementContact")]
    public bool? Contacts { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_Users", "Configuration.GeneralMigrationAdvanced_Users_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("DomainReplacementUser")]
    public bool? Users { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_Tasks", "Configuration.GeneralMigrationAdvanced_Tasks_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("DomainReplacementTask")]
    public bool? Tasks { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_Sites", "Configuration.GeneralMigrationAdvanced_Sites_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("DomainReplacementSite")]
    public bool? Sites { get; set; }

    /// <summary>
    /// The report settings stay in the Domain section. CreateMigrationReport, ImagePath and
    /// ReportTitle bind to ProduceReports, CustomImagePath and CustomReportTitle respectively.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_CreateMigrationReport", "Configuration.GeneralMigrationAdvanced_CreateMigrationReport_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("ProduceReports")]
    public bool? CreateMigrationReport { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_ImagePath", "Configuration.GeneralMigrationAdvanced_ImagePath_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("CustomImagePath")]
    public string? ImagePath { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_ReportTitle", "Configuration.GeneralMigrationAdvanced_ReportTitle_Description")]
    [SettingsSection("Domain")]
    [ConfigurationProperty("CustomReportTitle")]
    public string? ReportTitle { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports", "Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports_Description")]
    [SettingsSection("Domain")]
    public bool? ProduceInProgressCsvReports { get; set; }

    /// <summary>
    /// Opens the Debug section, which runs through CentralisedLogging. Here only
    /// ErrorReasonModifications is renamed.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_RecordSuccesses", "Configuration.GeneralMigrationAdvanced_RecordSuccesses_Description")]
    [SettingsSection("Debug")]
    public bool? RecordSuccesses { get; set; }

    /// <summary>
    /// Stored as ResultReplacements, as a list of name/value pairs in the same shape as
    /// ExcludeEmailHeaderRegex.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ErrorReasonModifications", "Configuration.GeneralMigrationAdvanced_ErrorReasonModifications_Description")]
    [SettingsSection("Debug")]
    [ConfigurationProperty("ResultReplacements")]
    public List<NameValueStringPair>? ErrorReasonModifications { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_RecordDocumentMappings", "Configuration.GeneralMigrationAdvanced_RecordDocumentMappings_Description")]
    [SettingsSection("Debug")]
    public bool? RecordDocumentMappings { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_IncludeDocumentMappingsInReport", "Configuration.GeneralMigrationAdvanced_IncludeDocumentMappingsInReport_Description")]
    [SettingsSection("Debug")]
    public bool? IncludeDocumentMappingsInReport { get; set; }

    /// <summary>
    /// A nullable DebugLevel, so null leaves the level unset.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_TraceLevel", "Configuration.GeneralMigrationAdvanced_TraceLevel_Description")]
    [SettingsSection("Debug")]
    public DebugLevel? TraceLevel { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_TraceGoogleWebRequests", "Configuration.GeneralMigrationAdvanced_TraceGoogleWebRequests_Description")]
    [SettingsSection("Debug")]
    public bool? TraceGoogleWebRequests { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_TraceMicrosoftGraphWebRequests", "Configuration.GeneralMigrationAdvanced_TraceMicrosoftGraphWebRequests_Description")]
    [SettingsSection("Debug")]
    public bool? TraceMicrosoftGraphWebRequests { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_CentralisedLogging", "Configuration.GeneralMigrationAdvanced_CentralisedLogging_Description")]
    [SettingsSection("Debug")]
    public bool? CentralisedLogging { get; set; }

    /// <summary>
    /// Opens the Proxy section, and this property is stored as DefaultProxy. The proxy fields below
    /// bind to ProxyAddress, ProxyUserName and ProxyPassword.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ProxyType", "Configuration.GeneralMigrationAdvanced_ProxyType_Description")]
    [SettingsSection("Proxy")]
    [ConfigurationProperty("DefaultProxy")]
    public ProxyType? ProxyType { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_Address", "Configuration.GeneralMigrationAdvanced_Address_Description")]
    [SettingsSection("Proxy")]
    [ConfigurationProperty("ProxyAddress")]
    [RegularExpression(@"([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[a-zA-Z0-9\-\.]+)(?::[0-9]+)")]
    public string? Address { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_Username", "Configuration.GeneralMigrationAdvanced_Username_Description")]
    [SettingsSection("Proxy")]
    [ConfigurationProperty("ProxyUserName")]
    public string? Username { get; set; }

    /// <summary>
    /// Stored as ProxyPassword and marked WriteOnlySecret in addition to its section and key
    /// attributes.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_Password", "Configuration.GeneralMigrationAdvanced_Password_Description")]
    [SettingsSection("Proxy")]
    [ConfigurationProperty("ProxyPassword")]
    [WriteOnlySecret]
    public string? Password { get; set; }

    /// <summary>
    /// This property and all the ones after it still carry SettingsSection("Proxy"), so they appear
    /// in the same page group as the proxy fields.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ParallelTypesMigration", "Configuration.GeneralMigrationAdvanced_ParallelTypesMigration_Description")]
    [SettingsSection("Proxy")]
    public bool? ParallelTypesMigration { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_EnableCpuUsageMetrics", "Configuration.GeneralMigrationAdvanced_EnableCpuUsageMetrics_Description")]
    [SettingsSection("Proxy")]
    public bool? EnableCpuUsageMetrics { get; set; }

    /// <summary>
    /// RangeAttribute bounds are inclusive and a null value passes. So 5 and 600 are accepted,
    /// while 4 or 601 fail when the model is validated through DataAnnotations.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_CollectCpuUsageInterval", "Configuration.GeneralMigrationAdvanced_CollectCpuUsageInterval_Description")]
    [SettingsSection("Proxy")]
    [Range(5, 600)]
    public int? CollectCpuUsageInterval { get; set; }

    /// <summary>
    /// The CPU limit that the batch settings hide unless the customer has a tested Exchange
    /// connection; the engine's Configuration has no setting of this name, so it is not stored.
    /// </summary>
    public int? MaxCpu { get; set; }

    /// <summary>
    /// Neither this interval nor MigrationPerformanceStatsInterval has a Range attribute, unlike
    /// CollectCpuUsageInterval above.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval", "Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval_Description")]
    [SettingsSection("Proxy")]
    public int? MigrationHistoryInterval { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval", "Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval_Description")]
    [SettingsSection("Proxy")]
    public int? MigrationPerformanceStatsInterval { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_MemoryUsageCheck", "Configuration.GeneralMigrationAdvanced_MemoryUsageCheck_Description")]
    [SettingsSection("Proxy")]
    public bool? MemoryUsageCheck { get; set; }

    /// <summary>
    /// A range of 0 to int.MaxValue only rejects negatives. For example, -1 fails and 0 passes.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes", "Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes_Description")]
    [SettingsSection("Proxy")]
    [Range(0, int.MaxValue)]
    public int? MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }

    /// <summary>
    /// Differs from its engine key ValidateSSLCertificates only in letter case. The attribute is
    /// what keeps the binding; without it the C# name would be used as the key.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ValidateSslCertificates", "Configuration.GeneralMigrationAdvanced_ValidateSslCertificates_Description")]
    [SettingsSection("Proxy")]
    [ConfigurationProperty("ValidateSSLCertificates")]
    public bool? ValidateSslCertificates { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_LimitSimultaneousMigrationsForConfig", "Configuration.GeneralMigrationAdvanced_LimitSimultaneousMigrationsForConfig_Description")]
    [SettingsSection("Proxy")]
    public int? LimitSimultaneousMigrationsForConfig { get; set; }

    /// <summary>
    /// A nullable TimePeriod, a type from the imported namespaces, bound by its own name.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_AutoCancelPeriod", "Configuration.GeneralMigrationAdvanced_AutoCancelPeriod_Description")]
    [SettingsSection("Proxy")]
    public TimePeriod? AutoCancelPeriod { get; set; }

    /// <summary>
    /// Uses the same non-negative range as the memory threshold, so 0 is the smallest value
    /// accepted.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_ItemExportDelay", "Configuration.GeneralMigrationAdvanced_ItemExportDelay_Description")]
    [SettingsSection("Proxy")]
    [Range(0, int.MaxValue)]
    public int? ItemExportDelay { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_CacheUsersAndGroups", "Configuration.GeneralMigrationAdvanced_CacheUsersAndGroups_Description")]
    [SettingsSection("Proxy")]
    public bool? CacheUsersAndGroups { get; set; }

    /// <summary>
    /// DocumentsThreadCount has no Range attribute, so any int passes these attributes.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_DocumentsThreadCount", "Configuration.GeneralMigrationAdvanced_DocumentsThreadCount_Description")]
    [SettingsSection("Proxy")]
    public int? DocumentsThreadCount { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed", "Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed_Description")]
    [SettingsSection("Proxy")]
    public bool? IsMultipleSourceAllowed { get; set; }

    [Localization("Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers", "Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers_Description")]
    [SettingsSection("Proxy")]
    public bool? AutoRestartCrashedUsers { get; set; }

    /// <summary>
    /// A nullable DistributedLockType enum that binds by the property's own name.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_DistributedLockType", "Configuration.GeneralMigrationAdvanced_DistributedLockType_Description")]
    [SettingsSection("Proxy")]
    public DistributedLockType? DistributedLockType { get; set; }

    /// <summary>
    /// Accepts 0 through 100 inclusive. For example, 100 passes and 101 fails, while null is
    /// accepted.
    /// </summary>
    [Localization("Configuration.GeneralMigrationAdvanced_RunHistoryRetentionCount", "Configuration.GeneralMigrationAdvanced_RunHistoryRetentionCount_Description")]
    [SettingsSection("Proxy")]
    [Range(0, 100)]
    public int? RunHistoryRetentionCount { get; set; }
}
