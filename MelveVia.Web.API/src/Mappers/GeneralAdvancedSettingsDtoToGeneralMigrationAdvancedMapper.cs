/*
 * Converts the web API's general advanced settings DTO into the domain's GeneralMigrationAdvanced
 * model. It covers folder filters, attachment and document rules, address replacement,
 * per-item-type switches, reporting, tracing, proxy, resource checks, locking and run history.
 * Almost every value passes by plain assignment to a property of the same name. The exceptions are
 * a renamed logging flag and the proxy type, which changes type.
 * GeneralMigrationAdvancedToBatchConfigGeneralAdvancedSettingsDtoMapper walks the same list in the
 * opposite direction.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// Has no fields, so each call reads only its argument, and nothing here inspects a value before
/// storing it.
/// </summary>
public class GeneralAdvancedSettingsDtoToGeneralMigrationAdvancedMapper : IMappingService<GeneralAdvancedSettingsDto, GeneralMigrationAdvanced>
{
    /// <summary>
    /// A null source throws NullReferenceException at the first property read. Values are neither
    /// validated nor clamped: a DocumentsThreadCount of 0 or a negative AutoCancelPeriod reaches
    /// the domain model unchanged, so any checks have to happen outside this call.
    /// </summary>
    public GeneralMigrationAdvanced Map(GeneralAdvancedSettingsDto source)
    {
        // CentralizedLoggingEnabled on the DTO lands in CentralisedLogging, the one name change in
        // this list, so renaming either property means editing this line and the matching line in
        // the reverse mapper. ProxyType is tested for null before .Value is read, because Value on
        // an empty nullable throws InvalidOperationException; a null proxy type stays null. When
        // both proxy types are enums, the cast keeps the underlying number and ignores member
        // names. A DTO value worth 2 becomes whichever MelveVia.Migrate.Common.ProxyType member is
        // worth 2.
        GeneralMigrationAdvanced generalMigrationAdvanced = new()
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
            CentralisedLogging = source.CentralizedLoggingEnabled,
            ProxyType = source.ProxyType is not null ? (MelveVia.Migrate.Common.ProxyType)source.ProxyType.Value: null,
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
        // Each call returns a new object, but reference-typed values are the same instances the
        // DTO holds, so later changes inside them show through both. A setting missing here or in
        // the reverse mapper reverts to its default on a round trip.
        return generalMigrationAdvanced;
    }
}
