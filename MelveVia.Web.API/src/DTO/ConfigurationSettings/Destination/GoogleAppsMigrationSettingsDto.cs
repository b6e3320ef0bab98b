/*
 * Defines three classes that carry advanced import settings for Google destinations between the
 * API's JSON and the domain settings types. System.Text.Json reads and writes these classes
 * directly. Each class and each property carries a DomainSettingsMap attribute that names its
 * counterpart in the domain model: the class by type, the property by nameof. Code that reads
 * these attributes can therefore pair each DTO value with a domain property. The classes hold no
 * logic and share no state. Every property is nullable, so a JSON body that leaves out a key
 * leaves that property null rather than 0, false or an enum's first member, which keeps "not
 * given" apart from a chosen value.
 */
using System.Text.Json.Serialization;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.Common;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Destination;

/// <summary>
/// Google Apps Import Advanced Settings.
/// Maps to ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.
/// </summary>
[DomainSettingsMap(typeof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced))]
public class GoogleAppsImportAdvancedSettingsDto
{
    /// <summary>
    /// nameof is checked by the compiler, so renaming or removing this member on the domain type
    /// stops the build instead of leaving a mapping that points at nothing; the same holds for
    /// every property below. This class targets the type in the nested Domain namespace, while the
    /// two classes after it target types placed directly under ConfigurationModels.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.Timeout))]
    public int? Timeout { get; set; }

    /// <summary>
    /// Deserialization accepts any int here, including 0 and negatives. This class does not limit
    /// the range, so a body with -1 arrives as -1.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MaximumBatchCount))]
    public int? MaximumBatchCount { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.RetryCount))]
    public int? RetryCount { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.LockRetryCount))]
    public int? LockRetryCount { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ForceBusyStatus))]
    public bool? ForceBusyStatus { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ForceAppointmentAcceptance))]
    public bool? ForceAppointmentAcceptance { get; set; }

    /// <summary>
    /// JsonStringEnumConverter writes the enum as its member name instead of its number. Built with
    /// no arguments, as here, it also accepts a number when reading. A name that matches no member
    /// makes deserialization of the whole body throw, not just this property.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.AppointmentPrivacy))]
    public AppointmentPrivacy? AppointmentPrivacy { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MaximumAttendees))]
    public int? MaximumAttendees { get; set; }

    /// <summary>
    /// In JSON the time zone is a plain string. The DropdownOptions attribute only tags it with the
    /// GoogleTimeZone options type, and this class does not restrict the text itself.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.DefaultCalendarTimezone))]
    [DropdownOptions(DropdownOptionsType.GoogleTimeZone)]
    public string? DefaultCalendarTimezone { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MigrateToMyContacts))]
    public bool? MigrateToMyContacts { get; set; }

    /// <summary>
    /// The same string-enum rules as AppointmentPrivacy apply. A null here means the key was absent
    /// or sent as null.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.CollectionNamingScheme))]
    public DocumentCollectionType? CollectionNamingScheme { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.CollectionLabel))]
    public string? CollectionLabel { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.PreserveModifiedDate))]
    public bool? PreserveModifiedDate { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.AllowNonAccountSharing))]
    public bool? AllowNonAccountSharing { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ImportGoogleAllowAlternateUser))]
    public bool? ImportGoogleAllowAlternateUser { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MaximumResultsPerRequest))]
    public int? MaximumResultsPerRequest { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleBatchPermissions))]
    public bool? GoogleBatchPermissions { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleDriveTrashDuplicateItems))]
    public bool? GoogleDriveTrashDuplicateItems { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ConvertText))]
    public bool? ConvertText { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ConvertSpreadsheets))]
    public bool? ConvertSpreadsheets { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ConvertPresentations))]
    public bool? ConvertPresentations { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ConvertDrawings))]
    public bool? ConvertDrawings { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ConvertOcr))]
    public bool? ConvertOcr { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ArchiveInboxEmail))]
    public bool? ArchiveInboxEmail { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ApplyInboxLabelToSubFolders))]
    public bool? ApplyInboxLabelToSubFolders { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ModifySentAddress))]
    public bool? ModifySentAddress { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MaximumEmailBatchCount))]
    public int? MaximumEmailBatchCount { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ExplodeMessageLabels))]
    public bool? ExplodeMessageLabels { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.CreateSubLabels))]
    public bool? CreateSubLabels { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.DocumentsUserListLockUsers))]
    public bool? DocumentsUserListLockUsers { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.CheckResourcesExist))]
    public bool? CheckResourcesExist { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.CheckServicesEnabled))]
    public bool? CheckServicesEnabled { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.CreateResourcesGroups))]
    public bool? CreateResourcesGroups { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ChangePasswordOnLogin))]
    public bool? ChangePasswordOnLogin { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.UseAlternateCalendarImport))]
    public bool? UseAlternateCalendarImport { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleColoredCategories))]
    public bool? GoogleColoredCategories { get; set; }

    /// <summary>
    /// This delay, like the other int settings, carries no unit or bounds in this class, so the
    /// number passes on exactly as the client sent it.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleEmailMigrationDelay))]
    public int? GoogleEmailMigrationDelay { get; set; }

    /// <summary>
    /// The DTO property name and the nameof target share the same spelling. Renaming the DTO
    /// property changes the JSON key clients must send, and renaming only the domain member breaks
    /// the nameof.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MigrateGoogleApointmentAttachments))]
    public bool? MigrateGoogleApointmentAttachments { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MigrateGoogleAppointmentAttachmentsFolder))]
    public string? MigrateGoogleAppointmentAttachmentsFolder { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleApointmentAttachmentSharing))]
    public bool? GoogleApointmentAttachmentSharing { get; set; }

    /// <summary>
    /// The thread count is an ordinary nullable int. A body with 0 arrives as 0 rather than null,
    /// so only an absent key or an explicit null reads as unset.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleEmailImportThreadCount))]
    public int? GoogleEmailImportThreadCount { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.UseCachedItemMappings))]
    public bool? UseCachedItemMappings { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.SkipPostProcessingOfExistingItems))]
    public bool? SkipPostProcessingOfExistingItems { get; set; }

    /// <summary>
    /// The converter here governs only this property's JSON form. TeamDriveFolderPermissions below
    /// has no converter attribute, so each of the two is serialized by its own type's default rules
    /// and their JSON shapes can differ.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.TeamDriveFilePermissions))]
    public GoogleSharedDriveFilePermissionsModel? TeamDriveFilePermissions { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.TeamDriveFolderPermissions))]
    public GoogleSharedDriveFolderPermissionsModel? TeamDriveFolderPermissions { get; set; }

    /// <summary>
    /// Null and empty are distinct: a missing key or null gives null, while [] gives an empty list.
    /// Entries keep the order and duplicates of the JSON array, for example ["a","a"] stays two
    /// items.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.TeamDriveDefaultOrganizers))]
    public List<string>? TeamDriveDefaultOrganizers { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.RemoveTeamDriveDefaultOrganizers))]
    public bool? RemoveTeamDriveDefaultOrganizers { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.RePatchSharedDrivePermissions))]
    public bool? RePatchSharedDrivePermissions { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MigrateLibraryPermissionsToSharedDriveRoot))]
    public bool? MigrateLibraryPermissionsToSharedDriveRoot { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.NotifySharingLinkMembers))]
    public bool? NotifySharingLinkMembers { get; set; }

    /// <summary>
    /// The same string-enum rules as the other enum settings apply. An unknown member name fails
    /// the whole request body.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.TeamDriveDomainMigrationOperation))]
    public GoogleSharedDriveDomainMigrationOperation? TeamDriveDomainMigrationOperation { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MigrateTeamDriveMembers))]
    public bool? MigrateTeamDriveMembers { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.MigrateExternalSharedDriveMembers))]
    public bool? MigrateExternalSharedDriveMembers { get; set; }

    /// <summary>
    /// As with TeamDriveDefaultOrganizers, null and [] stay distinct. Entries are stored exactly as
    /// sent, with no trimming, dot handling or case change in this class, so ".PDF" and "pdf" stay
    /// different strings.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.ExcludeAppointmentAttachmentExtensions))]
    public List<string>? ExcludeAppointmentAttachmentExtensions { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleImportReplaceCommentMentionsWithDisplayName))]
    public bool? GoogleImportReplaceCommentMentionsWithDisplayName { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleImportIgnoreFailedFolderMoves))]
    public bool? GoogleImportIgnoreFailedFolderMoves { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleSpacesFinalizeImportModeMigration))]
    public bool? GoogleSpacesFinalizeImportModeMigration { get; set; }

    /// <summary>
    /// This is the last Google Apps setting. Adding a new one means adding a property with its own
    /// DomainSettingsMap nameof that points at an existing member of the same domain type named on
    /// the class.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleAppsImportAdvanced.GoogleDomainWideTransferImport))]
    public bool? GoogleDomainWideTransferImport { get; set; }
}

/// <summary>
/// Google Cloud Storage Import Advanced Settings.
/// Maps to ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced.
/// </summary>
[DomainSettingsMap(typeof(ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced))]
public class GoogleCloudStorageImportAdvancedSettingsDto
{
    /// <summary>
    /// Unlike the int settings, this one is long, so values above 2,147,483,647 fit. For example,
    /// 5000000000 deserializes here, but it would throw for an int? property.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced.MaxFileSize))]
    public long? MaxFileSize { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced.CompressObjects))]
    public bool? CompressObjects { get; set; }

    /// <summary>
    /// Both key settings are plain nullable strings kept exactly as given. An empty string stays
    /// empty rather than turning into null, and this class checks neither the key name's format nor
    /// whether the path exists.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced.KMSKeyFullName))]
    public string? KMSKeyFullName { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleCloudStorageImportAdvanced.EncryptionKeyFilePath))]
    public string? EncryptionKeyFilePath { get; set; }
}

/// <summary>
/// Google Vault Import Advanced Settings.
/// Maps to ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced.
/// </summary>
[DomainSettingsMap(typeof(ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced))]
public class GoogleVaultImportAdvancedSettingsDto
{
    /// <summary>
    /// These four names match the first four properties of GoogleAppsImportAdvancedSettingsDto but
    /// map to the Vault domain type. They live on a separate object, so setting Timeout on one
    /// class never changes the other.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced.Timeout))]
    public int? Timeout { get; set; }

    /// <summary>
    /// As in the Google Apps class, the batch count takes any int with no range check here. Leaving
    /// the key out keeps it null, which is not the same as sending 0.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced.MaximumBatchCount))]
    public int? MaximumBatchCount { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced.RetryCount))]
    public int? RetryCount { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.GoogleVaultImportAdvanced.LockRetryCount))]
    public int? LockRetryCount { get; set; }
}
