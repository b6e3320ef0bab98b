/*
 * Converts the stored Google Apps destination-side advanced domain model into the settings DTO
 * returned by the web API. It is the counterpart of
 * GoogleAppsImportAdvancedSettingsDtoToGoogleAppsImportAdvancedMapper and lists the same
 * properties in the same order. Each property read out here therefore has a matching assignment in
 * the other direction. Every property is copied by name with no conversion, defaulting or checks.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    /// <summary>
    /// Implements IMappingService from domain model to DTO. It keeps no fields, so calls are
    /// independent and one instance can be reused.
    /// </summary>
    public class GoogleAppsImportAdvancedToSettingsDtoMapper : IMappingService<GoogleAppsImportAdvanced, GoogleAppsImportAdvancedSettingsDto>
    {
        /// <summary>
        /// source must not be null. A null argument throws NullReferenceException at the first
        /// property read inside the initializer, and nothing is returned.
        /// </summary>
        public GoogleAppsImportAdvancedSettingsDto Map(GoogleAppsImportAdvanced source)
        {
            // The DTO is created and then filled by the object initializer, so any DTO property
            // not listed keeps the value its constructor gives. Counts and limits such as Timeout,
            // RetryCount, MaximumEmailBatchCount and GoogleEmailImportThreadCount are passed
            // through unchecked; a zero stored in the model shows up as zero in the DTO. A
            // property added to the domain type must be listed both here and in the reverse
            // mapper, or the two directions no longer match.
            return new GoogleAppsImportAdvancedSettingsDto ()
            {
                Timeout = source.Timeout,
                MaximumBatchCount = source.MaximumBatchCount,
                RetryCount = source.RetryCount,
                LockRetryCount = source.LockRetryCount,
                ForceAppointmentAcceptance = source.ForceAppointmentAcceptance,
                ForceBusyStatus = source.ForceBusyStatus,
                AppointmentPrivacy = source.AppointmentPrivacy,
                MaximumAttendees = source.MaximumAttendees,
                DefaultCalendarTimezone = source.DefaultCalendarTimezone,
                MigrateToMyContacts = source.MigrateToMyContacts,
                CollectionNamingScheme = source.CollectionNamingScheme,
                CollectionLabel = source.CollectionLabel,
                PreserveModifiedDate = source.PreserveModifiedDate,
                AllowNonAccountSharing = source.AllowNonAccountSharing,
                ImportGoogleAllowAlternateUser = source.ImportGoogleAllowAlternateUser,
                MaximumResultsPerRequest = source.MaximumResultsPerRequest,
                GoogleBatchPermissions = source.GoogleBatchPermissions,
                GoogleDriveTrashDuplicateItems = source.GoogleDriveTrashDuplicateItems,
                ConvertText = source.ConvertText,
                ConvertSpreadsheets = source.ConvertSpreadsheets,
                ConvertPresentations = source.ConvertPresentations,
                ConvertDrawings = source.ConvertDrawings,
                ConvertOcr = source.ConvertOcr,
                ArchiveInboxEmail = source.ArchiveInboxEmail,
                ApplyInboxLabelToSubFolders = source.ApplyInboxLabelToSubFolders,
                ModifySentAddress = source.ModifySentAddress,
                MaximumEmailBatchCount = source.MaximumEmailBatchCount,
                ExplodeMessageLabels = source.ExplodeMessageLabels,
                CreateSubLabels = source.CreateSubLabels,
                DocumentsUserListLockUsers = source.DocumentsUserListLockUsers,
                CheckResourcesExist = source.CheckResourcesExist,
                CheckServicesEnabled = source.CheckServicesEnabled,
                CreateResourcesGroups = source.CreateResourcesGroups,
                ChangePasswordOnLogin = source.ChangePasswordOnLogin,
                UseAlternateCalendarImport = source.UseAlternateCalendarImport,
                GoogleColoredCategories = source.GoogleColoredCategories,
                GoogleEmailMigrationDelay = source.GoogleEmailMigrationDelay,
                GoogleEmailImportThreadCount = source.GoogleEmailImportThreadCount,
                TeamDriveFilePermissions = source.TeamDriveFilePermissions,
                TeamDriveFolderPermissions = source.TeamDriveFolderPermissions,
                TeamDriveDomainMigrationOperation = source.TeamDriveDomainMigrationOperation,
                TeamDriveDefaultOrganizers = source.TeamDriveDefaultOrganizers,
                RemoveTeamDriveDefaultOrganizers = source.RemoveTeamDriveDefaultOrganizers,
                RePatchSharedDrivePermissions = source.RePatchSharedDrivePermissions,
                MigrateLibraryPermissionsToSharedDriveRoot = source.MigrateLibraryPermissionsToSharedDriveRoot,
                NotifySharingLinkMembers = source.NotifySharingLinkMembers,
                MigrateGoogleApointmentAttachments = source.MigrateGoogleApointmentAttachments,
                MigrateGoogleAppointmentAttachmentsFolder = source.MigrateGoogleAppointmentAttachmentsFolder,
                GoogleApointmentAttachmentSharing = source.GoogleApointmentAttachmentSharing,
                UseCachedItemMappings = source.UseCachedItemMappings,
                SkipPostProcessingOfExistingItems = source.SkipPostProcessingOfExistingItems,
                MigrateTeamDriveMembers = source.MigrateTeamDriveMembers,
                MigrateExternalSharedDriveMembers = source.MigrateExternalSharedDriveMembers,
                ExcludeAppointmentAttachmentExtensions = source.ExcludeAppointmentAttachmentExtensions,
                GoogleImportReplaceCommentMentionsWithDisplayName = source.GoogleImportReplaceCommentMentionsWithDisplayName,
                GoogleImportIgnoreFailedFolderMoves = source.GoogleImportIgnoreFailedFolderMoves,
                GoogleSpacesFinalizeImportModeMigration = source.GoogleSpacesFinalizeImportModeMigration,
                GoogleDomainWideTransferImport = source.GoogleDomainWideTransferImport
            };
        }
    }
}
