/*
 * Defines the string keys that name each setting's readiness text, one constant per setting.
 * Because every value is produced by nameof, the compiler fixes each string to match its
 * identifier exactly, so renaming a constant changes its key string as well; the identifier itself
 * is therefore the key.
 */
namespace MelveVia.Migrate.SDK.Platform.Interfaces;

/// <summary>
/// The keys of the settings' readiness texts. Each key is its own name, as the keys the other
/// Configuration pieces write out as strings are.
/// </summary>
public static class ConfigResourceKey
{
    /// <summary>
    /// The constants stand in ordinal order of their names, where capitals sort before small
    /// letters, as RePatch coming before RemoveTeamDrive shows.
    /// </summary>
    public const string Settings_Cache_Users_Groups = nameof(Settings_Cache_Users_Groups);
    public const string Settings_DocumentsStripAllWhenOversized = nameof(Settings_DocumentsStripAllWhenOversized);
    public const string Settings_DocumentsThreadCount = nameof(Settings_DocumentsThreadCount);
    public const string Settings_DocumentsUserListLockUsers = nameof(Settings_DocumentsUserListLockUsers);
    public const string Settings_ExcludeEmailHeaderRegex = nameof(Settings_ExcludeEmailHeaderRegex);
    public const string Settings_GoogleApointmentAttachmentSharing = nameof(Settings_GoogleApointmentAttachmentSharing);
    public const string Settings_GoogleImportIgnoreFailedFolderMoves = nameof(Settings_GoogleImportIgnoreFailedFolderMoves);
    public const string Settings_ItemExportDelay = nameof(Settings_ItemExportDelay);
    public const string Settings_MigrateExternalSharedDriveMembers = nameof(Settings_MigrateExternalSharedDriveMembers);
    public const string Settings_MigrateLibraryPermissionsToSharedDriveRoot = nameof(Settings_MigrateLibraryPermissionsToSharedDriveRoot);
    public const string Settings_MigrateTeamDriveMembers = nameof(Settings_MigrateTeamDriveMembers);
    public const string Settings_MigrationHistoryInterval = nameof(Settings_MigrationHistoryInterval);
    public const string Settings_MigrationPerformanceStatsInterval = nameof(Settings_MigrationPerformanceStatsInterval);
    /// <summary>
    /// The ten Settings_Prefix_ keys, Calendar through Transfer, follow the same rule.
    /// Settings_Prefix_Email and Settings_Prefix_Email_Attachments_To_Drive stay distinct keys,
    /// because nameof yields each full identifier, underscores included.
    /// </summary>
    public const string Settings_Prefix_Calendar = nameof(Settings_Prefix_Calendar);
    public const string Settings_Prefix_Contact = nameof(Settings_Prefix_Contact);
    public const string Settings_Prefix_Document = nameof(Settings_Prefix_Document);
    public const string Settings_Prefix_Email = nameof(Settings_Prefix_Email);
    public const string Settings_Prefix_Email_Attachments_To_Drive = nameof(Settings_Prefix_Email_Attachments_To_Drive);
    public const string Settings_Prefix_Other = nameof(Settings_Prefix_Other);
    public const string Settings_Prefix_Shared_Drive = nameof(Settings_Prefix_Shared_Drive);
    public const string Settings_Prefix_System = nameof(Settings_Prefix_System);
    public const string Settings_Prefix_Task = nameof(Settings_Prefix_Task);
    public const string Settings_Prefix_Transfer = nameof(Settings_Prefix_Transfer);
    public const string Settings_RePatchSharedDrivePermissions = nameof(Settings_RePatchSharedDrivePermissions);
    public const string Settings_RemoveTeamDriveDefaultOrganizers = nameof(Settings_RemoveTeamDriveDefaultOrganizers);
    public const string Settings_TeamDriveDefaultOrganizers = nameof(Settings_TeamDriveDefaultOrganizers);
    public const string Settings_TeamDriveDomainMigrationOperation = nameof(Settings_TeamDriveDomainMigrationOperation);
    public const string Settings_TeamDriveFilePermissions = nameof(Settings_TeamDriveFilePermissions);
    public const string Settings_TeamDriveFolderPermissions = nameof(Settings_TeamDriveFolderPermissions);
    /// <summary>
    /// The nine Settings_Zimbra keys close the list. Each value is the bare constant name, without
    /// ConfigResourceKey in front, so Settings_ZimbraCategories is simply the text
    /// "Settings_ZimbraCategories".
    /// </summary>
    public const string Settings_ZimbraCategories = nameof(Settings_ZimbraCategories);
    public const string Settings_ZimbraDirectMailboxConnection = nameof(Settings_ZimbraDirectMailboxConnection);
    public const string Settings_ZimbraExportAllGroupMembers = nameof(Settings_ZimbraExportAllGroupMembers);
    public const string Settings_ZimbraIncomingAppointmentFolders = nameof(Settings_ZimbraIncomingAppointmentFolders);
    public const string Settings_ZimbraIncomingContactFolders = nameof(Settings_ZimbraIncomingContactFolders);
    public const string Settings_ZimbraIncomingMailFolders = nameof(Settings_ZimbraIncomingMailFolders);
    public const string Settings_ZimbraIncomingTaskFolders = nameof(Settings_ZimbraIncomingTaskFolders);
    /// <summary>
    /// Its value is "Settings_ZimbraUnavailableWait". The configuration value ZimbraUnavailableWait
    /// is what ZimbraSoap.SendRequest sleeps for before it retries a failed request whose error
    /// code is not a token error.
    /// </summary>
    public const string Settings_ZimbraUnavailableWait = nameof(Settings_ZimbraUnavailableWait);
    public const string Settings_ZimbraUseSoapDate = nameof(Settings_ZimbraUseSoapDate);
}
