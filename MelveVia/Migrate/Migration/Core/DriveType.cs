namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The cloud drive or storage that migrated attachments are uploaded to, named in the link that replaces them.
    /// </summary>
    public enum DriveType
    {
        GoogleDrive,
        OneDrive,
        Azure,
        GoogleStorage,
        Amazon,
        ONE_DRIVE = OneDrive
    }
}
