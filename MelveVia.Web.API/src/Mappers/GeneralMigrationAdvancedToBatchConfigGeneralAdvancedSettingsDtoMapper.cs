/*
 * Builds the web API's general advanced settings DTO from the domain's GeneralMigrationAdvanced
 * model, the reverse of GeneralAdvancedSettingsDtoToGeneralMigrationAdvancedMapper. Settings are
 * taken across one by one, mostly to a property of the same name. They cover folder and attachment
 * filters, document migration rules, address replacement, per-item-type switches, reporting,
 * tracing, proxy, resource checks and run history. The two mappers carry the same settings in the
 * same order. A domain object mapped to a DTO and back therefore keeps the listed values, provided
 * the proxy type casts in both directions pair up.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Has no fields, so the produced DTO depends only on the source passed to Map.
/// </summary>
public class GeneralMigrationAdvancedToBatchConfigGeneralAdvancedSettingsDtoMapper : IMappingService<GeneralMigrationAdvanced,GeneralAdvancedSettingsDto>
{
    /// <summary>
    /// Reads the source without a null check, so a null argument throws NullReferenceException. No
    /// value is range-checked: a RunHistoryRetentionCount of 0 or a negative
    /// MemoryUsageMinimumAvailableMemoryInMBytes is handed to the DTO as is.
    /// </summary>
    public GeneralAdvancedSettingsDto Map(GeneralMigrationAdvanced source)
    {
        // CentralisedLogging becomes CentralizedLoggingEnabled here, matching the opposite rename
        // in the DTO-to-domain mapper, so both lines must move together when either property is
        // renamed. ProxyType is read through .Value only after a null test, since Value on an
        // empty nullable throws InvalidOperationException; null passes through as null. When both
        // types are enums, the cast to ProxyTypeDto keeps the underlying number and ignores member
        // names. A domain value worth 1 becomes the ProxyTypeDto member worth 1, or an unnamed
        // value if ProxyTypeDto has no such member.
        GeneralAdvancedSettingsDto generalMigrationAdvanced = new()
        {
            IncludedFolders = source.IncludedFolders,
            ExcludedFolders = source.ExcludedFolders,
            MigrateAttachments = source.MigrateAttachments,
            ExcludeAttachmentsExtension = source.ExcludeAttachmentsExtension,
            MigrationFolders = source.MigrationFolders,
            ModifyInvalidMessages = source.ModifyInvalidMessages,
            LabelModifiedMessages = source.LabelModifiedMessages,
            ModifiedMessagesLabel = source.ModifiedMessagesLabel,
            MessageLabels = source.MessageLabels,
            MigrateHeadersOnly = source.MigrateHeadersOnly,
            ArchiveFolderStructure = source.ArchiveFolderStructure,
            ArchiveFolderStructureName = source.ArchiveFolderStructureName,
            MigrateDeletedItemsToLitigationHold = source.MigrateDeletedItemsToLitigationHold,
            PrivateChatTopLevelFolderName = source.PrivateChatTopLevelFolderName,
            ExcludeEmailHeaderRegex = source.ExcludeEmailHeaderRegex,
            AllCalendars = source.AllCalendars,
            SharedCalendarInformation = source.SharedCalendarInformation,
            AppointmentSubjectTag = source.AppointmentSubjectTag,
            PrefixCommonId = source.PrefixCommonId,
            CommonIdPrefixValue = source.CommonIdPrefixValue,
            SendCalendarSharingNotifications = source.SendCalendarSharingNotifications,
            AddressBookGroups = source.AddressBookGroups,
            DocumentsFolderExtensions = source.DocumentsFolderExtensions,
            DocumentsFolderExtensionsExclude = source.DocumentsFolderExtensionsExclude,
            DocumentNameIncludePatterns = source.DocumentNameIncludePatterns,
            DocumentNameExcludePatterns = source.DocumentNameExcludePatterns,
            DocumentsEnableDeltaDriveMigration = source.DocumentsEnableDeltaDriveMigration,
            DocumentsForceRemigrationOver = source.DocumentsForceRemigrationOver,
            SharePointTopLevelFolder = source.SharePointTopLevelFolder,
            DocumentFilterDate = source.DocumentFilterDate,
            DocumentsMigrationType = source.DocumentsMigrationType,
            DocumentEmailSharingType = source.DocumentEmailSharingType,
            DocumentsEmailExtensions = source.DocumentsEmailExtensions,
            DocumentsModifyMessages = source.DocumentsModifyMessages,
            DocumentsDropAttachments = source.DocumentsDropAttachments,
            DocumentsAttachmentsOverSize = source.DocumentsAttachmentsOverSize,
            OversizedAttachmentsFolder = source.OversizedAttachmentsFolder,
            DocumentsStripAllWhenOversized = source.DocumentsStripAllWhenOversized,
            AddressReplacements = source.AddressReplacements,
            NonMatchedAddressReplacementBehaviour = source.NonMatchedAddressReplacementBehaviour,
            ReplaceDomainAddresses = source.ReplaceDomainAddresses,
            DomainReplacementsFromCsvOnly = source.DomainReplacementsFromCsvOnly,
            Email = source.Email,
            Appointments = source.Appointments,
            Contacts = source.Contacts,
            Users = source.Users,
            Tasks = source.Tasks,
            Sites = source.Sites,
            CreateMigrationReport = source.CreateMigrationReport,
            ImagePath = source.ImagePath,
            ReportTitle = source.ReportTitle,
            ProduceInProgressCsvReports = source.ProduceInProgressCsvReports,
            RecordSuccesses = source.RecordSuccesses,
            ErrorReasonModifications = source.ErrorReasonModifications,
            RecordDocumentMappings = source.RecordDocumentMappings,
            IncludeDocumentMappingsInReport = source.IncludeDocumentMappingsInReport,
            TraceLevel = source.TraceLevel,
            TraceGoogleWebRequests = source.TraceGoogleWebRequests,
            TraceMicrosoftGraphWebRequests = source.TraceMicrosoftGraphWebRequests,
            CentralizedLoggingEnabled = source.CentralisedLogging,
            ProxyType = source.ProxyType is not null ? (ProxyTypeDto)source.ProxyType.Value : null,
            Address = source.Address,
            Username = source.Username,
            Password = source.Password,
            ParallelTypesMigration = source.ParallelTypesMigration,
            EnableCpuUsageMetrics = source.EnableCpuUsageMetrics,
            CollectCpuUsageInterval = source.CollectCpuUsageInterval,
            MigrationHistoryInterval = source.MigrationHistoryInterval,
            MigrationPerformanceStatsInterval = source.MigrationPerformanceStatsInterval,
            MemoryUsageCheck = source.MemoryUsageCheck,
            MemoryUsageMinimumAvailableMemoryInMBytes = source.MemoryUsageMinimumAvailableMemoryInMBytes,
            ValidateSslCertificates = source.ValidateSslCertificates,
            LimitSimultaneousMigrationsForConfig = source.LimitSimultaneousMigrationsForConfig,
            AutoCancelPeriod = source.AutoCancelPeriod,
            ItemExportDelay = source.ItemExportDelay,
            CacheUsersAndGroups = source.CacheUsersAndGroups,
            DocumentsThreadCount = source.DocumentsThreadCount,
            IsMultipleSourceAllowed = source.IsMultipleSourceAllowed,
            AutoRestartCrashedUsers = source.AutoRestartCrashedUsers,
            DistributedLockType = source.DistributedLockType,
            RunHistoryRetentionCount = source.RunHistoryRetentionCount
        };
        // Each call yields a new DTO, while reference-typed values are shared with the domain
        // object by plain assignment, so editing inside one of them after mapping affects both. A
        // property missing from this list keeps the DTO's default and is lost when mapped back.
        return generalMigrationAdvanced;
    }
}
