/*
 * Kinds of Exchange folder content, with implicit values running from Email 0 to Other 5.
 */
namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    public enum ExchangeFolderClass
    {
        Email,
        Calendar,
        Task,
        Contact,
        StickyNote,
        Other
    }
}
