/*
 * Roles a mailbox folder can have; values run implicitly from Inbox 0 to Other 11, so the default
 * value is Inbox.
 */
namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    public enum ExchangeFolderType
    {
        Inbox,
        SubFolderOfInbox,
        Archive,
        DeletedItems,
        SubFolderOfDeletedItems,
        Junk,
        Root,
        Drafts,
        SentItems,
        SubFolderOfSentItems,
        PublicFolder,
        Other
    }
}
