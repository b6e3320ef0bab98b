namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which sharing of a migrated document is carried over (attachments, file system, Box, Dropbox, Google, SharePoint).
    /// </summary>
    public enum DocumentEmailSharingType
    {
        None,
        NoSharing,
        IgnoreAll,
        GrantPermissionsNo,
        NoIndividualsAndGroups,
        SharingRightsNotMigrated,
        Off = None
    }
}
