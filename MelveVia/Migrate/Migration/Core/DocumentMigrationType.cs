namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// What happens to email attachments: left as they are, or moved to the user's drive.
    /// </summary>
    public enum DocumentMigrationType
    {
        None,
        Drive,
        AttachmentsToDrive,
        Supplemental,
        DOCUMENTS = Drive,
        ONE_DRIVE = Drive
    }
}
