/*
 * Defines the JSON shape of the general advanced migration settings, with one nullable property
 * per setting. The class-level DomainSettingsMap names GeneralMigrationAdvanced, and each
 * property's DomainSettingsMap names a member of that type through nameof. Because every property
 * is nullable, a JSON body can leave out any setting, and it then deserializes to null rather than
 * to false, zero or an empty list. Enum-typed settings carry JsonStringEnumConverter, so they are
 * written as member names instead of numbers. A few members also carry Range or RegularExpression,
 * which apply when the object goes through data-annotation validation; a null value passes each of
 * them.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using ObbeNo.Common.Enums;
using ObbeNo.Domain.CloudMigratorApi.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using ObbeNo.Domain.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings;

/// <summary>
/// The typeof argument ties this DTO to GeneralMigrationAdvanced. Each property's nameof argument
/// is checked against that type at compile time, so removing a domain member breaks the build here
/// instead of silently dropping the mapping.
/// </summary>
[DomainSettingsMap(typeof(GeneralMigrationAdvanced))]
public class GeneralAdvancedSettingsDto
{
    // From General Advanced Settings
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.IncludedFolders))]
    public List<string>? IncludedFolders { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ExcludedFolders))]
    public List<string>? ExcludedFolders { get; set; }

    /// <summary>
    /// A nullable bool has three JSON states: true, false, and missing or null. Only the first two
    /// carry a value the caller chose.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MigrateAttachments))]
    public bool? MigrateAttachments { get; set; }

    /// <summary>
    /// An omitted property and an explicit [] are different results. Omitting it leaves null, while
    /// [] yields an empty list.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ExcludeAttachmentsExtension))]
    public List<string>? ExcludeAttachmentsExtension { get; set; }

    /// <summary>
    /// With JsonStringEnumConverter, the value is written as its member name, for example
    /// "Inbox"-style text rather than 0. On input the converter also accepts integer values by
    /// default.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MigrationFolders))]
    public MigrationFolders? MigrationFolders { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ModifyInvalidMessages))]
    public bool? ModifyInvalidMessages { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.LabelModifiedMessages))]
    public bool? LabelModifiedMessages { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ModifiedMessagesLabel))]
    public string? ModifiedMessagesLabel { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MessageLabels))]
    public string? MessageLabels { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MigrateHeadersOnly))]
    public bool? MigrateHeadersOnly { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ArchiveFolderStructure))]
    public bool? ArchiveFolderStructure { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ArchiveFolderStructureName))]
    public string? ArchiveFolderStructureName { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MigrateDeletedItemsToLitigationHold))]
    public bool? MigrateDeletedItemsToLitigationHold { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.PrivateChatTopLevelFolderName))]
    public string? PrivateChatTopLevelFolderName { get; set; }

    // From Messages
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ExcludeEmailHeaderRegex))]
    public List<NameValueStringPair>? ExcludeEmailHeaderRegex { get; set; }

    // From Calendars
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.AllCalendars))]
    public bool? AllCalendars { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.SharedCalendarInformation))]
    public bool? SharedCalendarInformation { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.AppointmentSubjectTag))]
    public string? AppointmentSubjectTag { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.PrefixCommonId))]
    public bool? PrefixCommonId { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.CommonIdPrefixValue))]
    public string? CommonIdPrefixValue { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.SendCalendarSharingNotifications))]
    public bool? SendCalendarSharingNotifications { get; set; }

    // From Address Book
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.AddressBookGroups))]
    public bool? AddressBookGroups { get; set; }

    // From Documents
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsFolderExtensions))]
    public List<string>? DocumentsFolderExtensions { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsFolderExtensionsExclude))]
    public List<string>? DocumentsFolderExtensionsExclude { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentNameIncludePatterns))]
    public List<string>? DocumentNameIncludePatterns { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentNameExcludePatterns))]
    public List<string>? DocumentNameExcludePatterns { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsEnableDeltaDriveMigration))]
    public bool? DocumentsEnableDeltaDriveMigration { get; set; }

    /// <summary>
    /// This setting is a long rather than an int, so values above int.MaxValue (2,147,483,647) fit
    /// without overflow.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsForceRemigrationOver))]
    public long? DocumentsForceRemigrationOver { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.SharePointTopLevelFolder))]
    public string? SharePointTopLevelFolder { get; set; }

    /// <summary>
    /// This is serialized by name like the other enum settings. The same pattern repeats for every
    /// enum property below that carries JsonStringEnumConverter.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentFilterDate))]
    public DocumentFilterDateType? DocumentFilterDate { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsMigrationType))]
    public DocumentMigrationType? DocumentsMigrationType { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentEmailSharingType))]
    public DocumentEmailSharingType? DocumentEmailSharingType { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsEmailExtensions))]
    public List<string>? DocumentsEmailExtensions { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsModifyMessages))]
    public bool? DocumentsModifyMessages { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsDropAttachments))]
    public bool? DocumentsDropAttachments { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsAttachmentsOverSize))]
    public int? DocumentsAttachmentsOverSize { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.OversizedAttachmentsFolder))]
    public string? OversizedAttachmentsFolder { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsStripAllWhenOversized))]
    public bool? DocumentsStripAllWhenOversized { get; set; }

    // From Domain
    [File(nameof(DomainSettings.DomainReplacementsFile), SettingsType.Text, "Configuration.GeneralMigrationAdvanced_AddressReplacements_Description_API", false)]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.AddressReplacements))]
    public string? AddressReplacements { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.NonMatchedAddressReplacementBehaviour))]
    public NonMatchedAddressReplacementBehaviour? NonMatchedAddressReplacementBehaviour { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ReplaceDomainAddresses))]
    public bool? ReplaceDomainAddresses { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DomainReplacementsFromCsvOnly))]
    public bool? DomainReplacementsFromCsvOnly { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Email))]
    public bool? Email { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Appointments))]
    public bool? Appointments { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Contacts))]
    public bool? Contacts { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Users))]
    public bool? Users { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Tasks))]
    public bool? Tasks { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Sites))]
    public bool? Sites { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.CreateMigrationReport))]
    public bool? CreateMigrationReport { get; set; }

    /// <summary>
    /// Like AddressReplacements above, this property carries a File attribute as well as the
    /// mapping. Here the attribute names DomainSettings.CustomImagePath with SettingsType.Image,
    /// where AddressReplacements uses DomainSettings.DomainReplacementsFile with SettingsType.Text.
    /// </summary>
    [File(nameof(DomainSettings.CustomImagePath), SettingsType.Image, "Configuration.GeneralMigrationAdvanced_ImagePath_Description_API", false)]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ImagePath))]
    public string? ImagePath { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ReportTitle))]
    public string? ReportTitle { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ProduceInProgressCsvReports))]
    public bool? ProduceInProgressCsvReports { get; set; }

    // From Debug
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.RecordSuccesses))]
    public bool? RecordSuccesses { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ErrorReasonModifications))]
    public List<NameValueStringPair>? ErrorReasonModifications { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.RecordDocumentMappings))]
    public bool? RecordDocumentMappings { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.IncludeDocumentMappingsInReport))]
    public bool? IncludeDocumentMappingsInReport { get; set; }
    
    /// <summary>
    /// The property name TraceLevel differs from its enum type DebugLevel. The JSON property name
    /// follows TraceLevel, and the mapping follows the nameof argument.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.TraceLevel))]
    public DebugLevel? TraceLevel { get; set; }   
    
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.TraceGoogleWebRequests))]
    public bool? TraceGoogleWebRequests { get; set; }   
    
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.TraceMicrosoftGraphWebRequests))]
    public bool? TraceMicrosoftGraphWebRequests { get; set; }
    
    /// <summary>
    /// The DTO property is spelled CentralizedLoggingEnabled, but it maps to
    /// GeneralMigrationAdvanced.CentralisedLogging. The mapping comes from the nameof argument, not
    /// from the property's own name, so the two names can differ.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.CentralisedLogging))]
    public bool? CentralizedLoggingEnabled { get; set; }

    // From Proxy
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ProxyType))]
    public ProxyTypeDto? ProxyType { get; set; }

    [RegularExpression(@"([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[a-zA-Z0-9\-\.]+)(?::[0-9]+)")]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Address))]
    public string? Address { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Username))]
    public string? Username { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.Password))]
    public string? Password { get; set; }

    // Advanced
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ParallelTypesMigration))]
    public bool? ParallelTypesMigration { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.EnableCpuUsageMetrics))]
    public bool? EnableCpuUsageMetrics { get; set; }

    /// <summary>
    /// The bounds are inclusive. A value of 4 or 601 fails validation, 5 and 600 pass, and a null
    /// value passes.
    /// </summary>
    [Range(5, 600)]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.CollectCpuUsageInterval))]
    public int? CollectCpuUsageInterval { get; set; }

    /// <summary>
    /// No Range applies to this setting or to MigrationPerformanceStatsInterval below, so any int,
    /// including zero or a negative value, passes annotation validation.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MigrationHistoryInterval))]
    public int? MigrationHistoryInterval { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MigrationPerformanceStatsInterval))]
    public int? MigrationPerformanceStatsInterval { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MemoryUsageCheck))]
    public bool? MemoryUsageCheck { get; set; }

    /// <summary>
    /// The upper bound int.MaxValue means only negative values are rejected. For example, -1 fails,
    /// while 0 passes.
    /// </summary>
    [Range(0, int.MaxValue)]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.MemoryUsageMinimumAvailableMemoryInMBytes))]
    public int? MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }

    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ValidateSslCertificates))]
    public bool? ValidateSslCertificates { get; set; }

    /// <summary>
    /// This is a plain nullable int with no annotation bounds. Whatever limit it expresses is
    /// enforced outside this DTO, if anywhere.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.LimitSimultaneousMigrationsForConfig))]
    public int? LimitSimultaneousMigrationsForConfig { get; set; }

    /// <summary>
    /// TimePeriod is exchanged as an enum member name rather than as a number of time units.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.AutoCancelPeriod))]
    public TimePeriod? AutoCancelPeriod { get; set; }

    // Other
    [Range(0, int.MaxValue)]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.ItemExportDelay))]
    public int? ItemExportDelay { get; set; }   
    
    /// <summary>
    /// The tri-state bool pattern applies here as well. Leaving the property out is not the same as
    /// sending false.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.CacheUsersAndGroups))]
    public bool? CacheUsersAndGroups { get; set; }    
    
    /// <summary>
    /// No Range applies to this setting. A request may carry zero or a negative count, and it will
    /// pass data-annotation validation.
    /// </summary>
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DocumentsThreadCount))]
    public int? DocumentsThreadCount { get; set; }   
    
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.IsMultipleSourceAllowed))]
    public bool? IsMultipleSourceAllowed { get; set; }
    
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.AutoRestartCrashedUsers))]
    public bool? AutoRestartCrashedUsers { get; set; }

    /// <summary>
    /// DistributedLockType is both the property name and its enum type. Within this class the bare
    /// name is resolved by C#'s same-name rule, and JSON carries the member name.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.DistributedLockType))]
    public DistributedLockType? DistributedLockType { get; set; }

    /// <summary>
    /// Both ends are inclusive. A value of 0 or 100 passes, 101 or -1 fails, and null skips the
    /// check.
    /// </summary>
    [Range(0, 100)]
    [DomainSettingsMap(nameof(GeneralMigrationAdvanced.RunHistoryRetentionCount))]
    public int? RunHistoryRetentionCount { get; set; }
}
