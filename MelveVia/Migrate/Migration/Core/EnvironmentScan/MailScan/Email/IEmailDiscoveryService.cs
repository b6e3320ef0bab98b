/*
 * Mail discovery for email scan items, which also reports mailbox type, whether an archive exists,
 * and attachment size.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email
{
    public interface IEmailDiscoveryService : IMailItemDiscoveryService<EmailScanItem>
    {
        string GetMailboxType();
        bool HasArchiveMailbox();
        long GetAttachmentSize(string itemId);
    }
}
