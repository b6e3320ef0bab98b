/*
 * Builds the Google Apps destination-side advanced domain model from the settings DTO sent to the
 * web API. This is the reverse direction of GoogleAppsImportAdvancedToSettingsDtoMapper, which
 * lists the same properties in the same order. The target is created empty and then filled one
 * property at a time by plain assignment, with no conversion, defaulting or checks. Each call
 * returns a new object.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    /// <summary>
    /// Implements IMappingService from DTO to domain model. It has no fields, so one instance can
    /// be reused for any number of calls without them affecting each other.
    /// </summary>
    public class GoogleAppsImportAdvancedSettingsDtoToGoogleAppsImportAdvancedMapper : IMappingService<GoogleAppsImportAdvancedSettingsDto, GoogleAppsImportAdvanced>
    {
        /// <summary>
        /// source must not be null. The target is constructed first, then the first property read
        /// throws NullReferenceException and the partly filled object is discarded.
        /// </summary>
        public GoogleAppsImportAdvanced Map(GoogleAppsImportAdvancedSettingsDto source)
        {
            // A domain property not assigned below keeps whatever value the
            // GoogleAppsImportAdvanced constructor gives it. A property missing from this list is
            // therefore left at that value rather than taken from the request.
            GoogleAppsImportAdvanced googleAppsImportAdvanced = new GoogleAppsImportAdvanced();
            // Timeout, batch and retry counts are copied as sent. No range check happens here, so
            // a zero or negative value from the request arrives in the model unchanged.
            googleAppsImportAdvanced.Timeout = source.Timeout;
            googleAppsImportAdvanced.MaximumBatchCount = source.MaximumBatchCount;
            googleAppsImportAdvanced.RetryCount = source.RetryCount;
            googleAppsImportAdvanced.LockRetryCount = source.LockRetryCount;
            // Calendar options pass through unchanged: forced acceptance, busy status, privacy,
            // attendee limit and default timezone. The timezone value is not validated here.
            googleAppsImportAdvanced.ForceAppointmentAcceptance = source.ForceAppointmentAcceptance;
            googleAppsImportAdvanced.ForceBusyStatus = source.ForceBusyStatus;
            googleAppsImportAdvanced.AppointmentPrivacy = source.AppointmentPrivacy;
            googleAppsImportAdvanced.MaximumAttendees = source.MaximumAttendees;
            googleAppsImportAdvanced.DefaultCalendarTimezone = source.DefaultCalendarTimezone;
            googleAppsImportAdvanced.MigrateToMyContacts = source.MigrateToMyContacts;
            googleAppsImportAdvanced.CollectionNamingScheme = source.CollectionNamingScheme;
            googleAppsImportAdvanced.CollectionLabel = source.CollectionLabel;
            googleAppsImportAdvanced.PreserveModifiedDate = source.PreserveModifiedDate;
            googleAppsImportAdvanced.AllowNonAccountSharing = source.AllowNonAccountSharing;
            googleAppsImportAdvanced.ImportGoogleAllowAlternateUser = source.ImportGoogleAllowAlternateUser;
            googleAppsImportAdvanced.MaximumResultsPerRequest = source.MaximumResultsPerRequest;
            googleAppsImportAdvanced.GoogleBatchPermissions = source.GoogleBatchPermissions;
            googleAppsImportAdvanced.GoogleDriveTrashDuplicateItems = source.GoogleDriveTrashDuplicateItems;
            // The Convert flags are copied one by one, and each is independent of the others in
            // this mapper.
            googleAppsImportAdvanced.ConvertText = source.ConvertText;
            googleAppsImportAdvanced.ConvertSpreadsheets = source.ConvertSpreadsheets;
            googleAppsImportAdvanced.ConvertPresentations = source.ConvertPresentations;
            googleAppsImportAdvanced.ConvertDrawings = source.ConvertDrawings;
            googleAppsImportAdvanced.ConvertOcr = source.ConvertOcr;
            // Mail label options and MaximumEmailBatchCount are copied with no cross-checks
            // between them. For example, ExplodeMessageLabels and CreateSubLabels can both arrive
            // set.
            googleAppsImportAdvanced.ArchiveInboxEmail = source.ArchiveInboxEmail;
            googleAppsImportAdvanced.ApplyInboxLabelToSubFolders = source.ApplyInboxLabelToSubFolders;
            googleAppsImportAdvanced.ModifySentAddress = source.ModifySentAddress;
            googleAppsImportAdvanced.MaximumEmailBatchCount = source.MaximumEmailBatchCount;
            googleAppsImportAdvanced.ExplodeMessageLabels = source.ExplodeMessageLabels;
            googleAppsImportAdvanced.CreateSubLabels = source.CreateSubLabels;
            googleAppsImportAdvanced.DocumentsUserListLockUsers = source.DocumentsUserListLockUsers;
            // Account and resource provisioning flags pass straight through from the request.
            googleAppsImportAdvanced.CheckResourcesExist = source.CheckResourcesExist;
            googleAppsImportAdvanced.CheckServicesEnabled = source.CheckServicesEnabled;
            googleAppsImportAdvanced.CreateResourcesGroups = source.CreateResourcesGroups;
            googleAppsImportAdvanced.ChangePasswordOnLogin = source.ChangePasswordOnLogin;
            googleAppsImportAdvanced.UseAlternateCalendarImport = source.UseAlternateCalendarImport;
            googleAppsImportAdvanced.GoogleColoredCategories = source.GoogleColoredCategories;
            // GoogleEmailMigrationDelay and GoogleEmailImportThreadCount are copied with no
            // bounds. A thread count of zero from the request is not replaced by a default here.
            googleAppsImportAdvanced.GoogleEmailMigrationDelay = source.GoogleEmailMigrationDelay;
            googleAppsImportAdvanced.GoogleEmailImportThreadCount = source.GoogleEmailImportThreadCount;
            // Shared drive permission, organizer and membership settings are copied individually.
            // TeamDriveDefaultOrganizers and RemoveTeamDriveDefaultOrganizers are separate
            // properties, and neither overrides the other in this mapper.
            googleAppsImportAdvanced.TeamDriveFilePermissions = source.TeamDriveFilePermissions;
            googleAppsImportAdvanced.TeamDriveFolderPermissions = source.TeamDriveFolderPermissions;
            googleAppsImportAdvanced.TeamDriveDomainMigrationOperation = source.TeamDriveDomainMigrationOperation;
            googleAppsImportAdvanced.TeamDriveDefaultOrganizers = source.TeamDriveDefaultOrganizers;
            googleAppsImportAdvanced.RemoveTeamDriveDefaultOrganizers = source.RemoveTeamDriveDefaultOrganizers;
            googleAppsImportAdvanced.RePatchSharedDrivePermissions = source.RePatchSharedDrivePermissions;
            googleAppsImportAdvanced.MigrateLibraryPermissionsToSharedDriveRoot = source.MigrateLibraryPermissionsToSharedDriveRoot;
            googleAppsImportAdvanced.NotifySharingLinkMembers = source.NotifySharingLinkMembers;
            // Attachment migration, folder and sharing settings are copied as sent. The
            // excluded-extension setting that follows is not parsed here either.
            googleAppsImportAdvanced.MigrateGoogleApointmentAttachments = source.MigrateGoogleApointmentAttachments;
            googleAppsImportAdvanced.MigrateGoogleAppointmentAttachmentsFolder = source.MigrateGoogleAppointmentAttachmentsFolder;
            googleAppsImportAdvanced.GoogleApointmentAttachmentSharing = source.GoogleApointmentAttachmentSharing;
            // UseCachedItemMappings and SkipPostProcessingOfExistingItems are copied
            // independently; this mapper does not relate them.
            googleAppsImportAdvanced.UseCachedItemMappings = source.UseCachedItemMappings;
            googleAppsImportAdvanced.SkipPostProcessingOfExistingItems = source.SkipPostProcessingOfExistingItems;
            googleAppsImportAdvanced.MigrateTeamDriveMembers = source.MigrateTeamDriveMembers;
            googleAppsImportAdvanced.MigrateExternalSharedDriveMembers = source.MigrateExternalSharedDriveMembers;
            googleAppsImportAdvanced.ExcludeAppointmentAttachmentExtensions = source.ExcludeAppointmentAttachmentExtensions;
            // A new DTO property needs its own assignment here and a matching entry in the reverse
            // mapper, or the two directions stop matching.
            googleAppsImportAdvanced.GoogleImportReplaceCommentMentionsWithDisplayName = source.GoogleImportReplaceCommentMentionsWithDisplayName;
            googleAppsImportAdvanced.GoogleImportIgnoreFailedFolderMoves = source.GoogleImportIgnoreFailedFolderMoves;
            googleAppsImportAdvanced.GoogleSpacesFinalizeImportModeMigration = source.GoogleSpacesFinalizeImportModeMigration;
            googleAppsImportAdvanced.GoogleDomainWideTransferImport = source.GoogleDomainWideTransferImport;
            // Returns the newly built object. The DTO is only read and is left untouched.
            return googleAppsImportAdvanced;
        }
    }
}
