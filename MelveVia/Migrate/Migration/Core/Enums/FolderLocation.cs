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
        Other,

        // Other spellings that callers use for the values above.
        SentItems = Sent,
        Generic = Other,
        View = Other,
        MailBox = Other,
        Mailbox = Other,
        TopLevelFolder = Other,
        Public = Other,
        Private = Other,
    }
}
