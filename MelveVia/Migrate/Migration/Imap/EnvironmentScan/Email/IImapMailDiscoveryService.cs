using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.Imap.EnvironmentScan.Email
{
    /// <summary>
    /// Discovers the mail items of an IMAP account for the environment scan.
    /// </summary>
    public interface IImapMailDiscoveryService : IEmailDiscoveryService
    {
    }
}
