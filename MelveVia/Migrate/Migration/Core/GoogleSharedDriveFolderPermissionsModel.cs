namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which shared drive folders get their permissions migrated.
    /// </summary>
    public enum GoogleSharedDriveFolderPermissionsModel
    {
        AllFolders,
        RootOnly,
        NoPermissions
    }
}
