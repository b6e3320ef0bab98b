namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// Where a folder sits; anything that is not a standard folder is Other.
    /// </summary>
    public enum FolderLocation
    {
        Inbox,
        Sent,
        Drafts,
        Deleted,
        Other
    }
}
