namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which shared drive items get their file permissions migrated.
    /// </summary>
    public enum GoogleSharedDriveFilePermissionsModel
    {
        Files,
        Folders
    }
}
